/*
 * A platform that moves along a path through its PathEntity base, carries the player when the
 * player stands on it, and keeps decoration sprites in step with its direction. The constructor
 * loads a sprite file chosen by kind and builds the decorations once in MakeChildren. Each
 * DoUpdate then moves the platform, shifts Keen by the same distance when Keen rests on top and is
 * not rising, and calls SetChildProperties to show or hide decorations. The _Decorations array
 * links those two methods through the DECORATION_INDEX constants. Only Grey and Yellow fill it, so
 * other kinds leave every slot null and skip both switches.
 */
namespace GalaxyReimagined.Entities.Game;

using Behaviors;
using Microsoft.Xna.Framework;
using System;
using Views;

/// <summary>
/// Enemy class that functions as platform which can be moved in four directions.
/// </summary>
/// <seealso cref="PathEntity" />
internal class GoplatEntity : PathEntity
{
    #region Fields

    private const int GOPLAT_SPEED = 48 ;

    private const string GOPLAT_ANIMATION = "Goplat" ;
    private const string GOPLAT_GREY_LIGHT_STATIC_ANIMATION = "StaticLight" ;
    private const string GOPLAT_GREY_HEAVY_STATIC_ANIMATION = "StaticHeavy" ;
    private const string GOPLAT_GREY_FLAME_ANIMATION = "Flame" ;
    private const string GOPLAT_YELLOW_PILOT_ANIMATION = "Move" ;

    /// <summary>
    /// Slots 0 to 5 of _Decorations hold the grey decorations, one left and one right for each of
    /// the three animations.
    /// </summary>
    private const int DECORATION_INDEX_LEFT_STATIC_LIGHT = 0 ;
    private const int DECORATION_INDEX_RIGHT_STATIC_LIGHT = 1 ;
    private const int DECORATION_INDEX_LEFT_STATIC_HEAVY = 2 ;
    private const int DECORATION_INDEX_RIGHT_STATIC_HEAVY = 3 ;
    private const int DECORATION_INDEX_LEFT_FLAME = 4 ;
    private const int DECORATION_INDEX_RIGHT_FLAME = 5 ;

    /// <summary>
    /// The yellow pilot reuses slot 0. This cannot clash with the grey entries because one platform
    /// has a single Kind.
    /// </summary>
    private const int DECORATION_INDEX_PILOT = 0 ;

    /// <summary>
    /// These offsets become the children's positions after SetParent, so they are measured from the
    /// platform. The light and heavy statics share one pair of offsets.
    /// </summary>
    private static readonly Point GREY_LEFT_STATIC_OFFSET = new(-20, 0) ;
    private static readonly Point GREY_RIGHT_STATIC_OFFSET = new(26, 0) ;
    private static readonly Point GREY_LEFT_FLAME_OFFSET = new(-24, -4) ;
    private static readonly Point GREY_RIGHT_FLAME_OFFSET = new(26, -4) ;

    private static readonly Point PILOT_OFFSET = new(0, 9) ;

    /// <summary>
    /// The type of Goplat that this instance is.
    /// </summary>
    public readonly GoplatKind Kind ;

    /// <summary>
    /// The six slots match the grey set. Yellow uses only slot 0, and Red and Pink leave the array
    /// all null.
    /// </summary>
    private readonly DecorationEntity[] _Decorations = new DecorationEntity[6] ;

    #endregion

    #region Properties

    public override bool SuspendWhenOutsideView => false ;
    
    protected override string MoveAnimation => GOPLAT_ANIMATION ;

    protected override int MoveSpeed => GOPLAT_SPEED ;

    #endregion

    public override Color? MinimapColor => MinimapView.GOPLAT_COLOR ;

    public GoplatEntity(ViewManager viewManager, BaseView view, GoplatKind kind, Point internalPosition)
        : base(viewManager, view, GetSpriteFile(kind), internalPosition)
    {
        Kind = kind ;
        MakeChildren() ;
    }
    
    #region Inherited Methods

    protected override void DoUpdate()
    {
        // Changes in Goplat's position during its update are applied to the player's internal position, so the player doesn't phase into a block when landing on a Goplat that is directly below a block.
        if (Keen.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Intersects(GetEdgeCheckRectangle(EntityHitboxEdge.Top)) &&
            (Keen.Behavior is not MomentumBehavior momentum || momentum.Momentum.Y >= 0))
        {
            // Keen counts as riding when his bottom point touches the platform's top edge and he
            // is not moving upward (his Y momentum is zero or more, or he has no
            // MomentumBehavior). Only in that case is the position taken before the move, so the
            // move can be measured.
            var oldPosition = Position ;
            base.DoUpdate() ;

            // Position and Keen.InternalPosition use different scales, so the pixel delta is
            // multiplied by POSITION_FACTOR. For example, a move of (1, 0) adds (POSITION_FACTOR,
            // 0) to Keen.
            var deltaPosition = new Point((Position.X - oldPosition.X) * POSITION_FACTOR, (Position.Y - oldPosition.Y) * POSITION_FACTOR) ;
            Keen.InternalPosition = new Point(Keen.InternalPosition.X + deltaPosition.X, Keen.InternalPosition.Y + deltaPosition.Y) ;
        }
        else
        {
            // A player who is jumping upward or standing away from the top edge is not carried.
            base.DoUpdate() ;
        }

        // This runs after the move, so the decorations follow the direction the behavior has after
        // this update.
        SetChildProperties() ;
    }

    #endregion

    /// <summary>
    /// An unlisted kind throws. Because the constructor calls this in its base initializer, the
    /// platform fails to construct before Kind is assigned.
    /// </summary>
    public static string GetSpriteFile(GoplatKind kind) => kind switch
    {
        GoplatKind.Grey => "data/sprites/goplat_grey.txt",
        GoplatKind.Red => "data/sprites/goplat_red.txt",
        GoplatKind.Pink => "data/sprites/goplat_pink.txt",
        GoplatKind.Yellow => "data/sprites/goplat_yellow.txt",
        _ => throw new NotImplementedException()
    } ;

    /// <summary>
    /// Each decoration is parented to the platform, so it follows the platform at a fixed
    /// pixel offset; only grey and yellow get decorations.
    /// </summary>
    private void MakeChildren()
    {
        // All six grey pieces load the same flames sprite file and differ only in animation name
        // and offset. Every left piece gets render priority -1 and every right piece gets 1. Each
        // piece starts hidden until SetChildProperties decides what to show.
        switch (Kind)
        {
            case GoplatKind.Grey:
                var flameL = new DecorationEntity(ViewManager, View, "data/sprites/goplat_grey_flames.txt") ;
                flameL.Behavior = new IdleBehavior(flameL, GOPLAT_GREY_FLAME_ANIMATION, 0) ;
                flameL.Hidden = true ;
                flameL.Position = GREY_LEFT_FLAME_OFFSET ;
                flameL.SetRenderPriority(-1) ;
                // SetParent makes the preset Position act as an offset from this platform.
                flameL.SetParent(this) ;

                var flameR = new DecorationEntity(ViewManager, View, "data/sprites/goplat_grey_flames.txt") ;
                flameR.Behavior = new IdleBehavior(flameR, GOPLAT_GREY_FLAME_ANIMATION, 0) ;
                flameR.Hidden = true ;
                flameR.Position = GREY_RIGHT_FLAME_OFFSET ;
                flameR.SetRenderPriority(1) ;
                flameR.SetParent(this) ;

                var lightStaticL = new DecorationEntity(ViewManager, View, "data/sprites/goplat_grey_flames.txt") ;
                lightStaticL.Behavior = new IdleBehavior(lightStaticL, GOPLAT_GREY_LIGHT_STATIC_ANIMATION, 0) ;
                lightStaticL.Hidden = true ;
                lightStaticL.Position = GREY_LEFT_STATIC_OFFSET ;
                lightStaticL.SetRenderPriority(-1) ;
                lightStaticL.SetParent(this) ;

                var lightStaticR = new DecorationEntity(ViewManager, View, "data/sprites/goplat_grey_flames.txt") ;
                lightStaticR.Behavior = new IdleBehavior(lightStaticR, GOPLAT_GREY_LIGHT_STATIC_ANIMATION, 0) ;
                lightStaticR.Hidden = true ;
                lightStaticR.Position = GREY_RIGHT_STATIC_OFFSET ;
                lightStaticR.SetRenderPriority(1) ;
                lightStaticR.SetParent(this) ;

                var heavyStaticL = new DecorationEntity(ViewManager, View, "data/sprites/goplat_grey_flames.txt") ;
                heavyStaticL.Behavior = new IdleBehavior(heavyStaticL, GOPLAT_GREY_HEAVY_STATIC_ANIMATION, 0) ;
                heavyStaticL.Hidden = true ;
                heavyStaticL.Position = GREY_LEFT_STATIC_OFFSET ;
                heavyStaticL.SetRenderPriority(-1) ;
                heavyStaticL.SetParent(this) ;

                var heavyStaticR = new DecorationEntity(ViewManager, View, "data/sprites/goplat_grey_flames.txt") ;
                heavyStaticR.Behavior = new IdleBehavior(heavyStaticR, GOPLAT_GREY_HEAVY_STATIC_ANIMATION, 0) ;
                heavyStaticR.Hidden = true ;
                heavyStaticR.Position = GREY_RIGHT_STATIC_OFFSET ;
                heavyStaticR.SetRenderPriority(1) ;
                heavyStaticR.SetParent(this) ;

                // The pieces are stored under the index constants, which SetChildProperties uses
                // to find them again.
                _Decorations[DECORATION_INDEX_LEFT_FLAME] = flameL ;
                _Decorations[DECORATION_INDEX_RIGHT_FLAME] = flameR ;

                _Decorations[DECORATION_INDEX_LEFT_STATIC_LIGHT] = lightStaticL ;
                _Decorations[DECORATION_INDEX_RIGHT_STATIC_LIGHT] = lightStaticR ;
                _Decorations[DECORATION_INDEX_LEFT_STATIC_HEAVY] = heavyStaticL ;
                _Decorations[DECORATION_INDEX_RIGHT_STATIC_HEAVY] = heavyStaticR ;
                break ;
            case GoplatKind.Yellow:
                var pilot = new DecorationEntity(ViewManager, View, "data/sprites/goplat_yellow_pilot.txt") ;
                // The pilot has no Hidden flag set, so it stays visible from the start. Its
                // direction is updated every frame in SetChildProperties.
                pilot.Behavior = new IdleBehavior(pilot, GOPLAT_YELLOW_PILOT_ANIMATION, 8) ;
                pilot.Position = PILOT_OFFSET ;
                pilot.SetRenderPriority(-1) ;
                pilot.SetParent(this) ;

                _Decorations[DECORATION_INDEX_PILOT] = pilot ;
                break ;
        }
    }

    private void SetChildProperties()
    {
        switch (Kind)
        {
            case GoplatKind.Grey:
                var flameL = _Decorations[DECORATION_INDEX_LEFT_FLAME] ;
                var flameR = _Decorations[DECORATION_INDEX_RIGHT_FLAME] ;
                var lightStaticL = _Decorations[DECORATION_INDEX_LEFT_STATIC_LIGHT] ;
                var lightStaticR = _Decorations[DECORATION_INDEX_RIGHT_STATIC_LIGHT] ;
                var heavyStaticL = _Decorations[DECORATION_INDEX_LEFT_STATIC_HEAVY] ;
                var heavyStaticR = _Decorations[DECORATION_INDEX_RIGHT_STATIC_HEAVY] ;
                // Visibility changes only while the platform runs a TargetBehavior. Under any
                // other behavior the decorations keep their last state. The left flame shows when
                // X > 0 and the right flame when X < 0. The light statics show when Y > 0 and the
                // heavy statics when Y < 0. For example, direction (1, 0) shows only the left
                // flame, because Y = 0 hides both static pairs. Light and heavy can never show at
                // the same time.
                if (Behavior is TargetBehavior targetBehavior)
                {
                    flameL.Hidden = targetBehavior.AnimationDirection.X <= 0 ;
                    flameR.Hidden = targetBehavior.AnimationDirection.X >= 0 ;
                    lightStaticL.Hidden = targetBehavior.AnimationDirection.Y <= 0 ;
                    lightStaticR.Hidden = targetBehavior.AnimationDirection.Y <= 0 ;
                    heavyStaticL.Hidden = targetBehavior.AnimationDirection.Y >= 0 ;
                    heavyStaticR.Hidden = targetBehavior.AnimationDirection.Y >= 0 ;
                }
                break ;
            case GoplatKind.Yellow:
                // The cast relies on the IdleBehavior set in MakeChildren still being the pilot's
                // behavior. The pilot copies the platform's animation direction so it faces the
                // same way.
                var pilot = _Decorations[DECORATION_INDEX_PILOT] ;
                ((IdleBehavior) pilot.Behavior).SetAnimationDirection(Behavior.AnimationDirection) ;
                break ;
        }
    }
}
