/*
 * A hook thrown by the player that flies under gravity, locks onto a HookPointEntity, and then
 * grows a pole downward. The throw behavior ends in one of two ways. Touching a hook point
 * switches to the unravel behavior. Touching a water boundary, ceiling, floor or wall calls
 * Disappear, which flickers the hook and then marks it for removal when its timer fires. Locking
 * on also makes every other hook under the same parent disappear. ExtendedLength is the shared
 * state: HandleUnravelUpdate grows it, while CollisionRectangle and CustomRender read it.
 */
namespace GalaxyReimagined.Entities.Game;

using Behaviors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using System.Linq;
using Views;

/// <summary>
/// The entity that represents a grappling hook that is thrown by the player.
/// </summary>
/// <seealso cref="BaseEntity" />
internal class GrapplingHookEntity : BaseEntity
{
    #region Fields

    /// <summary>
    /// This is half the flicker period. The hook is hidden for this many updates, then shown for
    /// the same number.
    /// </summary>
    private const int DISAPPEAR_FLICKER_FREQUENCY = 4 ;

    private const int DISAPPEAR_TIME = 60 ;
    /// <summary>
    /// Caps ExtendedLength, which is added directly to the collision height.
    /// </summary>
    private const int MAXIMUM_LENGTH = 160 ;

    /// <summary>
    /// The number of one-unit growth attempts per update in HandleUnravelUpdate.
    /// </summary>
    private const int EXTENSION_SPEED = 4 ;

    private const string ANIMATION_THROW = "Throw" ;
    private const string ANIMATION_HOOKED = "Hooked" ;
    private const string ANIMATION_POLE_MID = "PoleMid" ;
    private const string ANIMATION_POLE_END = "PoleEnd" ;

    // Determines the total extension of the grappling hook's pole.
    public int ExtendedLength = 0 ;
    
    /// <summary>
    /// These cache the texture and source rectangle of the first frame of each pole animation, so
    /// CustomRender does not have to search the animations.
    /// </summary>
    private readonly Texture2D PoleMidTexture ;
    private readonly Texture2D PoleEndTexture ;

    private readonly Rectangle PoleMidSource ;
    private readonly Rectangle PoleEndSource ;

    /// <summary>
    /// Guards Disappear so that repeated calls do not replace the disappear behavior that is
    /// already running.
    /// </summary>
    private bool _Disappearing = false ;

    #endregion

    public GrapplingHookEntity(ViewManager viewManager, BaseView view, Point momentum)
        : base(viewManager, view, "data/sprites/grappling_hook.txt")
    {
        Behavior = CreateThrowBehavior(momentum) ;

        // Names are matched without regard to case. First throws if the sprite file lacks either
        // pole animation.
        AnimationInfo poleMidAnimation = Sprite.Animations.First(anim => string.Compare(anim.Name, ANIMATION_POLE_MID, true) == 0) ;
        AnimationInfo poleEndAnimation = Sprite.Animations.First(anim => string.Compare(anim.Name, ANIMATION_POLE_END, true) == 0) ;

        PoleMidTexture = Sprite.Spritesheets[poleMidAnimation.Frames[0].SheetIndex] ;
        PoleEndTexture = Sprite.Spritesheets[poleEndAnimation.Frames[0].SheetIndex] ;
        PoleMidSource = poleMidAnimation.Frames[0].SourceRectangle ;
        PoleEndSource = poleEndAnimation.Frames[0].SourceRectangle ;
    }

    #region Properties

    public override bool SuspendWhenOutsideView => false ;
    public override Rectangle CollisionRectangle
    {
        get
        {
            var cRect = base.CollisionRectangle ;
            // Only Height grows, so the rectangle extends below the hook and covers the pole.
            cRect.Height += ExtendedLength ;
            return cRect ;
        }
    }

    protected override int RenderPriority => base.RenderPriority - 2 ;

    #endregion

    #region Inherited Methods

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // Collisions are checked only during flight. Once the hook is latched or disappearing,
        // only the base checks run.
        if (Behavior is MomentumBehavior)
        {
            // Water boundaries are tested before hook points. A hook touching both in the same
            // check therefore disappears instead of latching.
            foreach (WaterBoundaryEntity waterBoundary in Parent.Children.Where(e => e is WaterBoundaryEntity).Cast<WaterBoundaryEntity>())
            {
                if (IsCollidingWith(waterBoundary))
                {
                    Disappear() ;
                    return BehaviorEventResult.Terminate ;
                }
            }

            foreach (HookPointEntity hookPoint in Parent.Children.Where(e => e is HookPointEntity).Cast<HookPointEntity>())
            {
                if (IsCollidingWith(hookPoint))
                {
                    // This walk also finds this hook, which is skipped so that it does not cancel
                    // its own latch.
                    foreach (GrapplingHookEntity otherHook in Parent.Children.Where(e => e is GrapplingHookEntity).Cast<GrapplingHookEntity>())
                    {
                        if (otherHook != this)
                            otherHook.Disappear() ;
                    }

                    // The hook snaps to the hook point's exact position before the pole starts
                    // growing from it.
                    InternalPosition = hookPoint.InternalPosition ;
                    Behavior = CreateUnravelBehavior() ;
                    PlaySound("data/sound/click.ogg") ;
                    return BehaviorEventResult.Terminate ;
                }
            }
        }

        return base.CheckCollisions(isFinalCheck) ;
    }

    protected override void CustomRender(SpriteBatch spriteBatch, Rectangle viewArea)
    {
        if (ExtendedLength <= 0)
            return ;

        // The rectangle is moved into screen space by subtracting the view's origin.
        var cRect = AbsoluteCollisionRectangle ;
        cRect.Location -= viewArea.Location ;

        var poleTexture = PoleEndTexture ;
        var poleSource = PoleEndSource ;

        // Segments are drawn from the bottom up. The first segment uses the end texture and every
        // later one uses the mid texture. Each segment is at most one source height, and a short
        // top segment takes the lowest rows of the source. For example, a height of 40 with
        // 16-pixel sources draws end 16, mid 16, then mid 8. The loop covers the whole collision
        // rectangle, base height included.
        for (int endY = cRect.Bottom ; endY > cRect.Top ; )
        {
            var segmentHeight = System.Math.Min(poleSource.Height, endY - cRect.Top) ;
            spriteBatch.Draw(poleTexture, new Rectangle(cRect.X, endY - segmentHeight, cRect.Width, segmentHeight), new Rectangle(poleSource.X, poleSource.Bottom - segmentHeight, poleSource.Width, segmentHeight), Color.White) ;

            poleTexture = PoleMidTexture ;
            poleSource = PoleMidSource ;

            endY -= segmentHeight ;
        }
    }

    #endregion

    public void Disappear()
    {
        if (!_Disappearing)
        {
            Behavior = CreateDisappearBehavior() ;
            _Disappearing = true ;
        }
    }

    #region Behavior Generators

    private MomentumBehavior CreateThrowBehavior(Point momentum) => new(this, ANIMATION_THROW, 0)
    {
        Momentum = momentum,
        Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR),
        OnHitCeiling = () =>
        {
            Disappear() ;
            return BehaviorEventResult.Terminate ;
        },
        OnHitFloor = () =>
        {
            Disappear() ;
            return BehaviorEventResult.Terminate ;
        },
        OnHitWall = _ =>
        {
            Disappear() ;
            return BehaviorEventResult.Terminate ;
        }
    } ;

    private IdleBehavior CreateUnravelBehavior() => new(this, ANIMATION_HOOKED, 0)
    {
        OnUpdate = HandleUnravelUpdate
    } ;

    /// <summary>
    /// The disappear behavior reuses the current animation name and directions, so the hook keeps
    /// its look while it flickers.
    /// </summary>
    private IdleBehavior CreateDisappearBehavior() => new(this, Behavior.BaseAnimationName, Behavior.AnimationDirections)
    {
        OnUpdate = HandleUpdateDisappear,
        TimerDuration = DISAPPEAR_TIME,
        OnTimer = () =>
        {
            Remove = true ;
            return BehaviorEventResult.Terminate ;
        }
    } ;

    #endregion

    #region Behavior Implementations

    /// <summary>
    /// Handles the behavior that moves the pole extension up or down as the player uses the grappling hook.
    /// </summary>
    private BehaviorEventResult HandleUnravelUpdate()
    {
        // Execute the action below in multiple subdivided steps to cover larger distances.
        for (int i = 0 ; i < EXTENSION_SPEED ; ++i)
        {
            // Growth stops at the first blocked sub-step or at MAXIMUM_LENGTH, and clearing
            // OnUpdate ends further checks. For example, starting at 158, two sub-steps reach 160
            // and the third stops.
            if (IsObstructed(EntityHitboxEdge.Bottom, false, false) || ExtendedLength >= MAXIMUM_LENGTH)
            {
                Behavior.OnUpdate = null ;
                break ;
            }
            else
                ++ExtendedLength ;
        }

        return BehaviorEventResult.Continue ;
    }

    private BehaviorEventResult HandleUpdateDisappear()
    {
        // With a frequency of 4, updates 0 to 3 of each 8 are hidden and updates 4 to 7 are shown.
        Hidden = Behavior.UpdatesRun % (DISAPPEAR_FLICKER_FREQUENCY * 2) < DISAPPEAR_FLICKER_FREQUENCY ;
        return BehaviorEventResult.Continue ;
    }

    #endregion
}
