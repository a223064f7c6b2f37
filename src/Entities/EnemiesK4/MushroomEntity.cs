/*
 * Makes a bouncing enemy that jumps up at 192 from every floor hit under gravity 8. Every third
 * bounce is a high one that holds off gravity for 15 updates and plays the louder sound. It faces
 * Keen by writing his direction into the behavior's last nonzero momentum on each update. On the
 * final collision check only, contact kills Keen and colliding shots are destroyed without
 * stunning it.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK4
{
    class MushroomEntity : GameEnemy
    {
        private const string ANIMATION = "Bounce";
        private const int BOUNCE_SPEED = 192;
        private const int GRAVITY_IGNORE_PERIOD = 15;
        private const int HIGH_BOUNCE = 3;

        /// <summary>
        /// Counts bounces 1, 2, 3, resetting to 0 on the third, which is the high one.
        /// </summary>
        private int _BounceCount = 0;
        public override bool SuspendWhenOutsideView => false;

        public MushroomEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/mushroom.txt")
        {
            MomentumBehavior behavior = new(this, ANIMATION, 2);
            behavior.Acceleration.Y = 8;
            behavior.OnHitCeiling = HandleHitCeiling;
            behavior.OnHitWall = null;
            behavior.OnHitFloor = HandleHitFloor;
            behavior.OnUpdate = HandleUpdate;
            behavior.PlatformHandling = true;
            Behavior = behavior;
        }

        private BehaviorEventResult HandleHitCeiling()
        {
            ((MomentumBehavior)Behavior).AccelerationDelay.Y = 0;
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleHitFloor()
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;
            behavior.Momentum.Y = -BOUNCE_SPEED;

            _BounceCount++;
            if (_BounceCount >= HIGH_BOUNCE)
            {
                _BounceCount = 0;
                behavior.AccelerationDelay.Y = GRAVITY_IGNORE_PERIOD;
                PlaySound("data/sound/enemy_bounce.ogg");
            }
            else
            {
                PlaySound("data/sound/enemy_bounce_low.ogg");
            }
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleUpdate()
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;

            int direction = System.Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            // Left unchanged when Keen is directly above or below, so the last facing is kept.
            if (direction != 0)
                behavior.LastNonZeroMomentumIndividual.X = direction;

            return BehaviorEventResult.Continue;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Non-final checks are left to the base class.
            if (!isFinalCheck) return base.CheckCollisions(isFinalCheck);

            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }
            DestroyAllCollidingKeenShots();

            return BehaviorEventResult.Continue;
        }
    }
}
