/*
 * Runs an enemy that stays idle while Keen faces it, creeps toward him while he faces away, and
 * leaps once close. Idle becomes walk when Keen's Direction equals the sign of his horizontal
 * offset from this entity, enough idle updates have passed, and he is at least 32 px away. Walk
 * returns to idle if Keen turns or the walk animation ends, and becomes a jump within 56 px. The
 * jump bounces once on the floor before landing in idle.
 */
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK4
{
    class MimrockEntity : GameEnemy
    {
        private const string ANIMATION_IDLE = "Idle";
        private const string ANIMATION_WALK = "Walk";
        private const string ANIMATION_JUMP = "Jump";

        private const int MINIMUM_IDLE_TIME = 15;
        /// <summary>
        /// On Easy, the enemy must stay idle for more than 60 updates instead of 15 before it can
        /// walk.
        /// </summary>
        private const int MINIMUM_IDLE_TIME_EASY = 60;
        private const int MINIMUM_START_WALK_DISTANCE = 2048; // 32 px
        private const int WALK_SPEED = 32; // 0.5 px/cy

        private const int JUMP_TRIGGER_DISTANCE = 3584; // 56 px
        private const int JUMP_SPEED_X = 64; // 1 px/cy
        private const int JUMP_SPEED_Y = 224; // 3.5 px/cy
        private const int BOUNCE_SPEED_Y = 56; // 0.875 px/cy

        public override Point? StunStarsOffset => new(0, -1088);

        public MimrockEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/mimrock.txt")
        {
            Behavior = CreateIdleBehavior();
        }

        private IdleBehavior CreateIdleBehavior()
        {
            return new IdleBehavior(this, ANIMATION_IDLE, 0)
            {
                OnUpdate = HandleIdleUpdate
            };
        }

        private BehaviorEventResult HandleIdleUpdate()
        {
            // For example, with Keen to the right the offset sign is 1, so the condition holds
            // only while his Direction is 1, facing away from this enemy.
            if (Keen.Direction == Math.Sign(Keen.InternalPosition.X - InternalPosition.X))
            {
                if (Behavior.UpdatesRun > (Difficulty == UserData.GameDifficulty.Easy ? MINIMUM_IDLE_TIME_EASY : MINIMUM_IDLE_TIME) && Math.Abs(Keen.InternalPosition.X - InternalPosition.X) >= MINIMUM_START_WALK_DISTANCE)
                {
                    Behavior = CreateWalkBehavior();
                    return BehaviorEventResult.Terminate;
                }
            }

            return BehaviorEventResult.Continue;
        }

        private WalkBehavior CreateWalkBehavior()
        {
            return new WalkBehavior(this, ANIMATION_WALK, true)
            {
                Momentum = WALK_SPEED * Math.Sign(Keen.InternalPosition.X - InternalPosition.X),
                OnUpdate = HandleWalkUpdate,
                OnAnimationEnd = () =>
                {
                    Behavior = CreateIdleBehavior();
                    return BehaviorEventResult.Terminate;
                }
            };
        }

        private BehaviorEventResult HandleWalkUpdate()
        {
            // Keen turning to face the enemy stops the walk at once.
            if (Math.Sign(Keen.InternalPosition.X - InternalPosition.X) != Keen.Direction)
            {
                Behavior = CreateIdleBehavior();
                return BehaviorEventResult.Terminate;
            }

            // Checked only after the facing test, so the jump needs Keen to still face away when
            // within 56 px.
            if (Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= JUMP_TRIGGER_DISTANCE)
            {
                Behavior = CreateJumpBehavior();
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private MomentumBehavior CreateJumpBehavior()
        {
            return new MomentumBehavior(this, ANIMATION_JUMP, 8)
            {
                Momentum = new Point(Math.Sign(Behavior.AnimationDirection.X) * JUMP_SPEED_X, -JUMP_SPEED_Y),
                Acceleration = new Point(0, 8),
                PlatformHandling = true,
                OnHitFloor = HandleJumpBounce,
                HorizontalTolerance = AxisTolerance.Fallback,
                VerticalTolerance = AxisTolerance.Fallback
            };
        }

        private BehaviorEventResult HandleJumpBounce()
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;
            // The first floor hit becomes a small 0.875 px/cy bounce. Rewiring OnHitFloor makes
            // the next hit end the jump instead.
            behavior.Momentum.Y = -BOUNCE_SPEED_Y;
            behavior.OnHitFloor = HandleJumpEnd;

            PlaySound("data/sound/mimrock_hit.ogg");

            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleJumpEnd()
        {
            Behavior = CreateIdleBehavior();
            PlaySound("data/sound/mimrock_hit.ogg");
            return BehaviorEventResult.Terminate;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // While idle or stunned the enemy is harmless to Keen and can't be hit by shots.
            if (Behavior.BaseAnimationName != ANIMATION_IDLE && !Stunned)
            {
                if (IsCollidingWith(Keen))
                {
                    Keen.Die();
                }

                if (DestroyAllCollidingKeenShots())
                {
                    Stun();
                    return BehaviorEventResult.Terminate;
                }
            }

            return base.CheckCollisions(isFinalCheck);
        }
    }
}
