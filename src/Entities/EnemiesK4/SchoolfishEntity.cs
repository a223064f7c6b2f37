/*
 * Moves a swimming enemy by steering the acceleration of a momentum behavior capped at 24 on each
 * axis. While Keen swims, it accelerates by 2 toward him on both axes. Otherwise it wanders,
 * picking a new random direction with 1-in-128 odds per update or whenever its acceleration is
 * zero. Any impact zeroes momentum on that axis.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK4
{
    class SchoolfishEntity : GameEnemy
    {
        private const string ANIMATION = "Swim";
        private const int SPEED_CAP = 24;
        private const int ACCELERATION = 2;
        private const int DIRECTION_CHANGE_ODDS = 128;

        public SchoolfishEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/schoolfish.txt")
        {
            MomentumBehavior behavior = new(this, ANIMATION, ACCELERATION);
            behavior.OnUpdate = HandleUpdate;
            behavior.OnHitWall = HandleHorizontalImpact;
            behavior.OnHitCeiling = HandleVerticalImpact;
            behavior.OnHitFloor = HandleVerticalImpact;
            behavior.MinMomentumX = -SPEED_CAP;
            behavior.MaxMomentumX = SPEED_CAP;
            behavior.MinMomentumY = -SPEED_CAP;
            behavior.MaxMomentumY = SPEED_CAP;
            Behavior = behavior;
        }

        private BehaviorEventResult HandleHorizontalImpact(int direction)
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;
            if (!Keen.IsSwimming)
            {
                // The wall axis is reversed only while wandering; while chasing, HandleUpdate
                // recomputes acceleration on every update anyway.
                behavior.Acceleration.X = -behavior.Acceleration.X;
            }
            behavior.Momentum.X = 0;
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleVerticalImpact()
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;
            if (!Keen.IsSwimming)
            {
                behavior.Acceleration.Y = -behavior.Acceleration.Y;
            }
            behavior.Momentum.Y = 0;
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleUpdate()
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;

            if (Keen.IsSwimming)
            {
                // Each axis gets -2, 0 or 2 from the sign of Keen's offset, so an axis where they
                // are aligned stops accelerating.
                behavior.Acceleration = new(System.Math.Sign(Keen.InternalPosition.X - InternalPosition.X) * ACCELERATION,
                    System.Math.Sign(Keen.InternalPosition.Y - InternalPosition.Y) * ACCELERATION);
            }
            else
            {
                // Zero acceleration, either from the initial state or left after a chase, forces a
                // new pick at once.
                if (Randomizer.GetOneInXChance(DIRECTION_CHANGE_ODDS) || (behavior.Acceleration.X == 0 && behavior.Acceleration.Y == 0))
                {
                    behavior.Acceleration.X = Randomizer.GetRandomValue(-1, 1) * ACCELERATION;
                    behavior.Acceleration.Y = Randomizer.GetRandomValue(-1, 1) * ACCELERATION;

                    // If both draws are zero, one random axis gets ±2, so the wander always has a
                    // direction.
                    if (behavior.Acceleration.X == 0 && behavior.Acceleration.Y == 0)
                    {
                        if (Randomizer.GetHalfChance())
                            behavior.Acceleration.X = Randomizer.GetHalfChance() ? -ACCELERATION : ACCELERATION;
                        else
                            behavior.Acceleration.Y = Randomizer.GetHalfChance() ? -ACCELERATION : ACCELERATION;
                    }
                }
            }

            return BehaviorEventResult.Continue;
        }
    }
}
