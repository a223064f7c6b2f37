/*
 * Drives the projectile a Bobba spawns. It holds a charge animation for CHARGE_TIME, then flies
 * horizontally at SPEED in the direction given to the constructor. On hitting a wall it marks
 * itself for removal. Contact kills Keen in either phase.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    internal class BobbaFireballEntity : BaseEntity
    {
        private const int CHARGE_TIME = 15;

        private const int SPEED = 192;

        private const string ANIMATION_CHARGE = "Charge";
        private const string ANIMATION_FIRE = "Fireball";

        /// <summary>
        /// Drawn one priority above the default, and kept updating when off screen so it keeps
        /// flying.
        /// </summary>
        protected override int RenderPriority => base.RenderPriority + 1;
        public override bool SuspendWhenOutsideView => false;

        public BobbaFireballEntity(ViewManager viewManager, BaseView view, int direction) : base(viewManager, view, "data/sprites/bobba_fireball.txt")
        {
            Behavior = CreateChargeBehavior(direction);
        }

        private IdleBehavior CreateChargeBehavior(int direction)
        {
            // The charge idle carries only the facing; the direction is stored nowhere else.
            IdleBehavior result = new IdleBehavior(this, ANIMATION_CHARGE, 0);
            result.SetAnimationDirection(new Point(direction, 0));
            result.TimerDuration = CHARGE_TIME;
            // The timer switches to the flight behavior once the charge time has elapsed.
            result.OnTimer = () =>
            {
                Behavior = CreateFireBehavior();
                return BehaviorEventResult.Terminate;
            };

            return result;
        }

        private MomentumBehavior CreateFireBehavior()
        {
            return new MomentumBehavior(this, ANIMATION_FIRE, 0)
            {
                Momentum = new Point(SPEED * Math.Sign(Behavior.AnimationDirection.X), 0),
                OnHitWall = (_) =>
                {
                    // Setting Remove is the only way the fireball ends in this code.
                    Remove = true;
                    return BehaviorEventResult.Terminate;
                },
                OnHitCeiling = null,
                OnHitFloor = null,
                SlopeHandling = false
            };
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            return base.CheckCollisions(isFinalCheck);
        }
    }
}
