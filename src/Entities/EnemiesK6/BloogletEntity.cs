/*
 * Walks a small colored enemy that turns toward Keen on its walk timer. Instead of harming Keen,
 * it pushes him out sideways while clipping applies. A Keen shot stuns it and, if it carries a gem
 * not yet collected at InitialPosition, drops that gem with an upward hop. Once it is stunned,
 * every collision check returns at once.
 */
using Microsoft.Xna.Framework;
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK6;

class BloogletEntity : GameEnemy
{
    public override Point? StunStarsOffset => new Point(0, -1088);

    /// <summary>
    /// -1 means no gem. The constructor color is used only when hasGem is set, so a gem requires an
    /// explicit color of 0 to 3.
    /// </summary>
    public readonly int GemColor;
    /// <summary>
    /// Checked against the collected positions and registered as the gem's position, so the gem is
    /// tied to the spawn point rather than to where the blooglet was shot.
    /// </summary>
    public Point InitialPosition;

    private const int WALK_SPEED = 128;
    private const int MINIMUM_DIRECTION_CHANGE_TIME = 60;
    private const int MAXIMUM_DIRECTION_CHANGE_TIME = 360;
    private const int GEM_SPAWN_MOMENTUM_Y = 64;
    private const int KEEN_PUSH_STEP = 64;
    private const string ANIMATION_WALK = "Walk";

    public BloogletEntity(ViewManager viewManager, BaseView view, int color = -1, bool hasGem = false) : base(viewManager, view, BloogEntity.GetColoredSpriteFilename("data/sprites/blooglet_#COLOR#.txt", color))
    {
        Behavior = CreateWalkBehavior();
        GemColor = hasGem ? color : -1;
    }

    private WalkBehavior CreateWalkBehavior()
    {
        WalkBehavior result = new WalkBehavior(this, ANIMATION_WALK)
        {
            Momentum = Randomizer.GetRandomSign() * WALK_SPEED,
            TimerDuration = Randomizer.GetRandomValue(MINIMUM_DIRECTION_CHANGE_TIME, MAXIMUM_DIRECTION_CHANGE_TIME),
            OnTimer = HandleWalkTimer
        };

        return result;
    }

    private BehaviorEventResult HandleWalkTimer()
    {
        int directionDifference = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);

        if (directionDifference != 0)
        {
            ((WalkBehavior)Behavior).Momentum = directionDifference * WALK_SPEED;
        }

        return BehaviorEventResult.Continue;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (Stunned)
        {
            return BehaviorEventResult.Continue;
        }

        if (Keen.ApplyClipping)
        {
            // Pushes only when the blooglet overlaps exactly one of Keen's side edges. Overlapping
            // both or neither leaves him in place.
            if (!AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left))
                || !AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right)))
            {
                // Each step moves Keen 64 away from the overlapped edge and stops once he is clear
                // or blocked on that side.
                while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left))
                    && !Keen.IsObstructed(EntityHitboxEdge.Right, true, true))
                {
                    Keen.InternalPosition = new Point(Keen.InternalPosition.X + KEEN_PUSH_STEP, Keen.InternalPosition.Y);
                }

                while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right))
                    && !Keen.IsObstructed(EntityHitboxEdge.Left, true, true))
                {
                    Keen.InternalPosition = new Point(Keen.InternalPosition.X - KEEN_PUSH_STEP, Keen.InternalPosition.Y);
                }
            }
        }

        if (DestroyAllCollidingKeenShots())
        {
            Stun();

            if (GemColor >= 0 && !((GameplayView)View).CheckIfPositionCollected(InitialPosition))
            {
                GemEntity gem = new GemEntity(ViewManager, View, GemColor);
                gem.InternalPosition = InternalPosition;
                gem.RegisterPositionOverride = InitialPosition;
                // The gem keeps its animation but gets a falling behavior that starts with -64 Y
                // momentum, so it hops up before landing.
                gem.Behavior = new MomentumBehavior(gem, gem.Behavior.AnimationName)
                {
                    Momentum = new Point(0, -GEM_SPAWN_MOMENTUM_Y),
                    Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR)
                };
                PlaySound("data/sound/blooglet_item.ogg");
                gem.SetParent(Parent);
            }

            // Terminate is returned after a hit whether or not a gem spawned, skipping the base
            // check.
            return BehaviorEventResult.Terminate;
        }

        return base.CheckCollisions(isFinalCheck);
    }
}
