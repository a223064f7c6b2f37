/*
 * Runs a small walker that either drops into place carrying another behavior's momentum or starts
 * out standing, then switches between standing and walking on timers. Each create method builds
 * the next behavior, and each timer handler either re-arms the current one or swaps in the other,
 * returning Terminate whenever Behavior is replaced. Facing carries over between behaviors through
 * AnimationDirection. Keen landing on it switches it to a stunned idle.
 */
using Microsoft.Xna.Framework;
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK6;

class BipEntity : GameEnemy
{
    private const string ANIMATION_STAND = "Stand";
    private const string ANIMATION_WALK = "Walk";

    private const int STAND_DURATION = 30;
    private const int STAND_CONTINUE_CHANCE = 5;
    private const int WALK_SPEED = 24;
    private const int WALK_DURATION = 90;
    private const int WALK_CONTINUE_DURATION = 30;
    private const int WALK_END_CHANCE = 3;

    public BipEntity(ViewManager viewManager, BaseView view, MomentumBehavior momentumSource)
        : base(viewManager, view, "data/sprites/bip.txt")
    {
        // Copies the source's current momentum and adds gravity. On landing it becomes a standing
        // Bip that keeps the facing this falling behavior had.
        Behavior = new MomentumBehavior(this, ANIMATION_STAND, 0)
        {
            Momentum = momentumSource.Momentum,
            Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR),
            OnHitFloor = delegate
            {
                Behavior = CreateStandBehavior();
                return BehaviorEventResult.Terminate;
            }
        };
    }

    public BipEntity(ViewManager viewManager, BaseView view)
        : base(viewManager, view, "data/sprites/bip.txt")
    {
        Behavior = CreateStandBehavior();
    }

    private IdleBehavior CreateStandBehavior()
    {
        IdleBehavior result = new IdleBehavior(this, ANIMATION_STAND);

        // Behavior is still null only when this is called from the second constructor, so a fresh
        // Bip picks a random facing; otherwise the previous facing is kept.
        if (Behavior == null)
        {
            result.SetAnimationDirection(new Point(Randomizer.GetRandomSign(), 0));
        }
        else
        {
            result.SetAnimationDirection(Behavior.AnimationDirection);
        }

        result.TimerDuration = STAND_DURATION;
        result.OnTimer = HandleStandTimer;
        return result;
    }

    private BehaviorEventResult HandleStandTimer()
    {
        // A successful roll restarts the same stand timer for another STAND_DURATION instead of
        // starting to walk.
        if (Randomizer.GetOneInXChance(STAND_CONTINUE_CHANCE))
        {
            Behavior.TimerDuration = STAND_DURATION;
            return BehaviorEventResult.Continue;
        }

        Behavior = CreateWalkBehavior();
        return BehaviorEventResult.Terminate;
    }

    private WalkBehavior CreateWalkBehavior()
    {
        WalkBehavior result = new WalkBehavior(this, ANIMATION_WALK);

        int directionValue = Math.Sign(Behavior.AnimationDirection.X);

        // A facing of zero defaults to walking toward positive X, so the speed is always 24 or
        // -24, never 0.
        if (directionValue == 0)
        {
            directionValue = 1;
        }

        result.Momentum = WALK_SPEED * directionValue;
        result.TimerDuration = WALK_DURATION;
        result.OnTimer = HandleWalkTimer;

        return result;
    }

    private BehaviorEventResult HandleWalkTimer()
    {
        // The first roll comes after WALK_DURATION (90). Each failed roll re-arms the timer for
        // WALK_CONTINUE_DURATION (30) until one sends the Bip back to standing.
        if (Randomizer.GetOneInXChance(WALK_END_CHANCE))
        {
            Behavior = CreateStandBehavior();
            return BehaviorEventResult.Terminate;
        }
        else
        {
            Behavior.TimerDuration = WALK_CONTINUE_DURATION;
            return BehaviorEventResult.Continue;
        }
    }

    private IdleBehavior CreateSquishBehavior()
    {
        IdleBehavior result = new IdleBehavior(this, ANIMATION_STUNNED);
        Stunned = true;
        return result;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (!Stunned && !Keen.IsDying && IsCollidingWith(Keen))
        {
            // The squish needs the Bip on the ground and Keen's behavior to be a MomentumBehavior
            // with positive Y momentum. Setting Stunned in CreateSquishBehavior turns this check
            // off afterwards.
            if (IsObstructed(EntityHitboxEdge.Bottom, true, true))
            {
                if (Keen.Behavior is MomentumBehavior momentumBehavior && momentumBehavior.Momentum.Y > 0)
                {
                    Behavior = CreateSquishBehavior();
                    PlaySound("data/sound/skypest_squish.ogg");
                    return BehaviorEventResult.Terminate;
                }
            }
        }

        return base.CheckCollisions(isFinalCheck);
    }
}
