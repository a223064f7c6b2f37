/*
 * Drives an enemy that walks back and forth and slams the ground to stun Keen when he is on the
 * same row and within range. The states form a cycle. The walk behavior's update and timer
 * callbacks can switch to a slam-prepare idle. Its timer switches to the slam, and the slam's
 * animation end returns to a fresh walk. Each switch assigns Behavior and returns Terminate so the
 * replaced behavior stops handling the event. A Keen shot stuns it for REVIVE_TIME, and
 * GetPostStunBehavior then restarts the walk.
 */
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Entities.Game;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    internal class BlooguardEntity : GameEnemy
    {
        /// <summary>
        /// Magnitude of the walk momentum; the sign carries the direction, so momentum is always
        /// +32 or -32.
        /// </summary>
        private const int WALK_SPEED = 32;

        /// <summary>
        /// Bounds handed to Randomizer.GetRandomValue for the walk timer, so each walk waits a
        /// random time in this range before its timer callback re-aims at Keen.
        /// </summary>
        private const int MINIMUM_DIRECTION_CHANGE_TIME = 120;
        private const int MAXIMUM_DIRECTION_CHANGE_TIME = 450;

        /// <summary>
        /// X of the one-in-X chance rolled on each walk update while Keen is in slam range.
        /// </summary>
        private const int SLAM_CHANCE = 120;
        private const int SLAM_WARNING_TIME = 20;
        /// <summary>
        /// Largest horizontal gap, in internal units, between Keen and the Blooguard for a slam to
        /// start or to stun him.
        /// </summary>
        private const int SLAM_EFFECT_DISTANCE = 10240;

        /// <summary>
        /// Passed to Keen.Stun when a slam connects.
        /// </summary>
        private const int SLAM_SCROLL_IMPACT = 3200;

        /// <summary>
        /// Stun duration after being hit by a Keen shot; GetPostStunBehavior resumes walking
        /// afterwards.
        /// </summary>
        private const int REVIVE_TIME = 420;

        private const string ANIMATION_WALK = "Walk";
        private const string ANIMATION_SLAM_PREPARE = "SlamPrepare";
        private const string ANIMATION_SLAM = "Slam";

        /// <summary>
        /// Clipping is turned off only while either slam animation plays.
        /// </summary>
        public override bool ApplyClipping
        {
            get => Behavior.BaseAnimationName != ANIMATION_SLAM_PREPARE && Behavior.BaseAnimationName != ANIMATION_SLAM;
        }

        public override Point? StunStarsOffset => new Point(-256, -2304);

        /// <summary>
        /// The sprite path comes from the template with the given color; -1 is passed through
        /// unchanged when no color is supplied.
        /// </summary>
        public BlooguardEntity(ViewManager viewManager, BaseView view, int color = -1) : base(viewManager, view, BloogEntity.GetColoredSpriteFilename("data/sprites/blooguard_#COLOR#.txt", color))
        {
            Behavior = CreateWalkBehavior();
        }

        /// <summary>
        /// Each call rolls a new random facing and timer, so after a slam or a stun the Blooguard
        /// may set off either way.
        /// </summary>
        private WalkBehavior CreateWalkBehavior()
        {
            return new WalkBehavior(this, ANIMATION_WALK, true)
            {
                Momentum = Randomizer.GetRandomSign() * WALK_SPEED,
                TimerDuration = Randomizer.GetRandomValue(MINIMUM_DIRECTION_CHANGE_TIME, MAXIMUM_DIRECTION_CHANGE_TIME),
                OnTimer = HandleWalkTimer,
                OnUpdate = HandleWalkUpdate
            };
        }

        private BehaviorEventResult HandleWalkUpdate()
        {
            // All three tests must pass: equal Position.Y, a horizontal gap of at most 10240
            // internal units, then the random roll. For example, Keen 8000 units away on the same
            // row is eligible, but at 12000 units he is not.
            if (Keen.Position.Y == Position.Y && Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= SLAM_EFFECT_DISTANCE && Randomizer.GetOneInXChance(SLAM_CHANCE))
            {
                Behavior = CreateSlamPrepareBehavior();
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleWalkTimer()
        {
            // Sign of Keen's horizontal offset: +1 if he is to the right, -1 if left, 0 if exactly
            // aligned, in which case nothing changes.
            int direction = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            if (direction != 0)
            {
                // The cast holds because this handler is only attached to the walk behavior. If it
                // is walking away (e.g. momentum -32 with Keen to the right), it turns to +32. If
                // it already faces him and he is within range, it slams; this path does not
                // compare vertical positions.
                if (direction != Math.Sign(((WalkBehavior)Behavior).Momentum))
                {
                    ((WalkBehavior)Behavior).Momentum = direction * WALK_SPEED;
                }
                else if (Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= SLAM_EFFECT_DISTANCE)
                {
                    Behavior = CreateSlamPrepareBehavior();
                    return BehaviorEventResult.Terminate;
                }
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateSlamPrepareBehavior()
        {
            IdleBehavior behavior = new IdleBehavior(this, ANIMATION_SLAM_PREPARE, 2);
            // Keeps the walk's facing so the slam plays toward the same side.
            behavior.SetAnimationDirection(Behavior.AnimationDirection);
            behavior.TimerDuration = SLAM_WARNING_TIME;
            behavior.OnTimer = () =>
            {
                Behavior = CreateSlamBehavior();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private IdleBehavior CreateSlamBehavior()
        {
            IdleBehavior behavior = new IdleBehavior(this, ANIMATION_SLAM, 2);
            behavior.SetAnimationDirection(Behavior.AnimationDirection);

            // A new flag is captured for each slam, so the hit lands once per slam even if frame 1
            // stays shown for several updates.
            bool appliedHit = false;
            behavior.OnPostUpdate = () => HandleSlamPostUpdate(ref appliedHit);
            behavior.OnAnimationEnd = () =>
            {
                Behavior = CreateWalkBehavior();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private BehaviorEventResult HandleSlamPostUpdate(ref bool appliedHit)
        {
            // Frame 1 of the Slam animation is the impact: the sound always plays there, but Keen
            // is stunned only if he is on the same row and within range.
            if (SpriteInstance.FrameIndex == 1 && !appliedHit)
            {
                appliedHit = true;
                PlaySound("data/sound/blooguard_hit.ogg");
                if (Keen.Position.Y == Position.Y && Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= SLAM_EFFECT_DISTANCE)
                {
                    Keen.Stun(SLAM_SCROLL_IMPACT);
                }
            }

            return BehaviorEventResult.Continue;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // While not stunned, touching the Blooguard kills Keen, and any colliding shot is
            // destroyed. A destroyed shot stuns the Blooguard and ends this check before the base
            // collision handling.
            if (!Stunned)
            {
                if (IsCollidingWith(Keen))
                {
                    Keen.Die();
                }

                if (DestroyAllCollidingKeenShots(true))
                {
                    Stun(REVIVE_TIME);
                    return BehaviorEventResult.Terminate;
                }
            }

            return base.CheckCollisions(isFinalCheck);
        }

        protected override BaseBehavior GetPostStunBehavior()
        {
            return CreateWalkBehavior();
        }
    }
}
