/*
 * A bird enemy that switches among three behaviors: a timed idle grace period, walking toward
 * Keen, and flying toward Keen. Each handler replaces Behavior with the next one and returns
 * Terminate. Walking turns to flying on a gap, on missing ground or on a failed height check.
 * Flying turns to walking on landing, and the grace period turns to walking when its timer runs
 * out. _GracePeriod is shared by the idle timer, the per-update countdown and the collision check,
 * which kills Keen only once it is zero. A shot stuns the bird, and it resumes by walking.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK4 {
    class BlueBirdEntity : GameEnemy {
        /// <summary>
        /// Length of the harmless period after a grace spawn, in updates; it also becomes the idle
        /// timer length.
        /// </summary>
        private const int GRACE_PERIOD = 120;

        private const int WALK_SPEED_X = 72;
        private const int WALK_CHECK_DURATION = 21;
        /// <summary>
        /// Compared with the absolute vertical gap to Keen in internal units. A gap this size or
        /// larger, with Keen standing on something, makes the bird take off.
        /// </summary>
        private const int WALK_CHECK_HEIGHT_DIFFERENCE_TOLERANCE = 1024;

        private const int FLY_SPEED_CAP_EASY = 56;
        private const int FLY_SPEED_CAP = 64;
        private const int FLY_ACCELERATION = 2;

        private const int REVIVE_TIME = 420;

        public override Point? StunStarsOffset => new Point(0, -22 * Globals.TileSize);
        public override bool WideVerticalCollisionDetection => (Behavior != null && Behavior.BaseAnimationName == ANIMATION_FLY);

        private int _GracePeriod;

        private const string ANIMATION_WALK = "Walk";
        private const string ANIMATION_FLY = "Fly";

        public BlueBirdEntity(ViewManager viewManager, BaseView view, Point internalPosition, bool gracePeriod = false) : base(viewManager, view, "data/sprites/bird.txt") {
            InternalPosition = internalPosition;
            if (gracePeriod) {
                // Set before the behavior is built, because CreateGracePeriodBehavior copies
                // _GracePeriod into the idle timer.
                _GracePeriod = GRACE_PERIOD;
                Behavior = CreateGracePeriodBehavior();
            }
            else if (IsObstructed(EntityHitboxEdge.Bottom, true, true)) {
                Behavior = CreateWalkBehavior();
            }
            else {
                Behavior = CreateFlyBehavior();
            }
        }

        protected override void DoUpdate() {
            // Counts down once per update and stops at zero, the value CheckCollisions waits for.
            if (_GracePeriod > 0) {
                _GracePeriod--;
            }

            base.DoUpdate();
        }

        #region Fly
        private MomentumBehavior CreateFlyBehavior() {
            // Taking off ends any remaining grace, so a bird that leaves the ground during its
            // grace can kill Keen at once.
            _GracePeriod = 0;
            var result = new MomentumBehavior(this, ANIMATION_FLY);

            var speedCap = (Difficulty == GameDifficulty.Easy ? FLY_SPEED_CAP_EASY : FLY_SPEED_CAP);
            // Starts at full upward speed. For example, on Easy the momentum is (0, -56), with
            // both axes clamped to -56..56.
            result.Momentum = new Point(0, -speedCap);
            result.MinMomentumX = -speedCap;
            result.MaxMomentumX = speedCap;
            result.MinMomentumY = -speedCap;
            result.MaxMomentumY = speedCap;

            result.OnHitFloor = HandleFlyHitFloor;
            result.OnUpdate = HandleFlyUpdate;

            result.PlatformHandling = true;

            return result;
        }

        private BehaviorEventResult HandleFlyHitFloor() {
            Behavior = CreateWalkBehavior();
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleFlyUpdate() {
            var behavior = (MomentumBehavior)Behavior;
            // Each axis accelerates by 2 toward Keen, or by 0 when the bird is aligned with Keen
            // on that axis.
            behavior.Acceleration.X = FLY_ACCELERATION * Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            behavior.Acceleration.Y = FLY_ACCELERATION * Math.Sign(Keen.InternalPosition.Y - InternalPosition.Y);

            return BehaviorEventResult.Continue;
        }
        #endregion

        #region Grace period
        private IdleBehavior CreateGracePeriodBehavior() {
            // Plays the walk animation as an idle for the grace duration. If the ground vanishes
            // underneath, the bird flies, which also ends the grace.
            var result = new IdleBehavior(this, ANIMATION_WALK, 2) {
                TimerDuration = _GracePeriod,
                OnTimer = () => {
                    Behavior = CreateWalkBehavior();
                    return BehaviorEventResult.Terminate;
                },
                OnNoGround = HandleWalkEncounterGap
            };
            result.SetFrameIndex(0);
            return result;
        }
        #endregion

        #region Walk
        private WalkBehavior CreateWalkBehavior() {
            // Faces Keen when created. It defaults to rightward when there is no Keen, or when
            // Keen is level with the bird or to its right. The 21-update timer drives
            // HandleWalkTimer.
            return new WalkBehavior(this, ANIMATION_WALK, true) {
                Momentum = (Keen == null || Keen.InternalPosition.X >= InternalPosition.X ? WALK_SPEED_X : -WALK_SPEED_X),
                TimerDuration = WALK_CHECK_DURATION,

                OnEncounterGap = (height) => HandleWalkEncounterGap(),
                OnNoGround = HandleWalkEncounterGap,
                OnTimer = HandleWalkTimer
            };
        }

        private BehaviorEventResult HandleWalkEncounterGap() {
            Behavior = CreateFlyBehavior();
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleWalkTimer() {
            // Walking continues when Keen is less than 1024 units away vertically, or is airborne
            // (neither standing on ground nor riding an entity). For example, Keen standing on a
            // ledge 2000 units above fails both tests, and the bird flies.
            if (Math.Abs(Keen.InternalPosition.Y - InternalPosition.Y) < WALK_CHECK_HEIGHT_DIFFERENCE_TOLERANCE || (!Keen.IsObstructed(EntityHitboxEdge.Bottom, true, true) && Keen.GetRidingBaseEntity() == null)) {
                // Re-arms the timer so the check repeats, then turns the bird to face Keen again.
                Behavior.TimerDuration = WALK_CHECK_DURATION;

                if (Keen.InternalPosition.X < InternalPosition.X) {
                    ((WalkBehavior)Behavior).Momentum = -WALK_SPEED_X;
                }
                else {
                    ((WalkBehavior)Behavior).Momentum = WALK_SPEED_X;
                }

                return BehaviorEventResult.Continue;
            }

            Behavior = CreateFlyBehavior();
            return BehaviorEventResult.Terminate;
        }
        #endregion

        #region Collisions
        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
            if (!Stunned) {
                // Contact kills Keen only after the grace period has reached zero, and only while
                // Keen is not already dying.
                if (IsCollidingWith(Keen) && !Keen.IsDying && _GracePeriod == 0) {
                    Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
                }

                // A shot stuns the bird for 420 updates and ends this check before the base
                // collision handling runs.
                if (DestroyAllCollidingKeenShots(true)) {
                    Stun(REVIVE_TIME);
                    return BehaviorEventResult.Terminate;
                }
            }

            return base.CheckCollisions(isFinalCheck);
        }
        #endregion

        #region Stunned
        protected override BaseBehavior GetPostStunBehavior() => CreateWalkBehavior();
        #endregion
    }
}
