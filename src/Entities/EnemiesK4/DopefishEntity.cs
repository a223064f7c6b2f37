/*
 * A large fish enemy that cycles through swim, bite, close mouth, look, burp and back to swim,
 * with each handler installing the next behavior. While swimming it chases Keen if Keen is
 * swimming and wanders randomly otherwise. It bites Keen, or the first schoolfish found, inside a
 * shrunken area at its facing edge. The bite follows its target each update and falls back to
 * swimming if the target slips out of reach; reaching the target confirms Keen's death or removes
 * the fish. _BiteDirection is set when a bite starts and selects the L or R animations and the
 * target offset.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK4 {
    class DopefishEntity : GameEnemy {
        private const string ANIMATION_SWIM = "Swim";
        private const string ANIMATION_BITE = "Bite";
        private const string ANIMATION_LOOK = "Look";
        private const string ANIMATION_BURP = "Burp";

        private const string BUBBLE_ANIMATION = "Large";

        private const int SPEED_CAP_NO_PURSUIT = 24;
        private const int SPEED_CAP_EASY = 32;
        private const int SPEED_CAP = 48;
        private const int ACCELERATION = 1;

        private const int DIRECTION_CHANGE_ODDS = 128;

        private const int BITE_PURSUIT_TOLERANCE = 8;
        /// <summary>
        /// A negative inflate shrinks the start area by 4 on each side, so a bite starts only on a
        /// firm overlap. The pursuit check instead grows its area by 8, so a bite in progress
        /// tolerates some drift.
        /// </summary>
        private const int BITE_INITIATE_TOLERANCE = -4;
        private const int BITE_SPEED = 144;

        private static readonly Point BURP_BUBBLE_OFFSET = new Point(16 * Globals.TileSize, -16 * Globals.TileSize);

        private const int CLOSE_MOUTH_TIME = 15;
        private const int LOOK_TIME = 90;
        private const int BURP_TIME = 90;

        /// <summary>
        /// The bubble drifts right at one eighth of its rising speed.
        /// </summary>
        private const int BUBBLE_MOMENTUM_X = 1 * Globals.TileSize / 8;
        private const int BUBBLE_MOMENTUM_Y = 1 * Globals.TileSize;

        public override bool WideVerticalCollisionDetection => true;

        private int _BiteDirection;

        protected override int RenderPriority => 21;

        /// <summary>
        /// Returns false while any animation whose name starts with Bite plays, which covers both
        /// BiteL and BiteR.
        /// </summary>
        public override bool ApplyClipping => (!Behavior.BaseAnimationName.StartsWith(ANIMATION_BITE));

        public DopefishEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/dopefish.txt") {
            Behavior = CreateSwimBehavior();
        }

        #region Swim
        private MomentumBehavior CreateSwimBehavior() {
            var result = new MomentumBehavior(this, ANIMATION_SWIM, 2) {
                OnUpdate = HandleUpdate,
                OnHitWall = HandleHorizontalImpact,
                OnHitCeiling = HandleVerticalImpact,
                OnHitFloor = HandleVerticalImpact,
            };

            // These are the initial caps only; HandleUpdate sets them again on every update,
            // depending on whether Keen is swimming.
            var speedCap = (Difficulty == GameDifficulty.Easy ? SPEED_CAP_EASY : SPEED_CAP);
            result.MinMomentumX = -speedCap;
            result.MaxMomentumX = speedCap;
            result.MinMomentumY = -speedCap;
            result.MaxMomentumY = speedCap;
            return result;
        }

        private BehaviorEventResult HandleHorizontalImpact(int direction) {
            var behavior = (MomentumBehavior)Behavior;
            // When wandering, flipping the acceleration sends the fish back from the wall. While
            // chasing, HandleUpdate points the acceleration at Keen again on the next update, so
            // only the momentum is cleared.
            if (!Keen.IsSwimming) {
                behavior.Acceleration.X = -behavior.Acceleration.X;
            }
            behavior.Momentum.X = 0;
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleVerticalImpact() {
            var behavior = (MomentumBehavior)Behavior;
            if (!Keen.IsSwimming) {
                behavior.Acceleration.Y = -behavior.Acceleration.Y;
            }
            behavior.Momentum.Y = 0;
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleUpdate() {
            var behavior = (MomentumBehavior)Behavior;

            // Find bite candidates
            var checkArea = GetEdgeCheckRectangle(behavior.AnimationDirection.X < 0 ? EntityHitboxEdge.Left : EntityHitboxEdge.Right);
            checkArea.Inflate(BITE_INITIATE_TOLERANCE, BITE_INITIATE_TOLERANCE);

            // Keen is checked before schoolfish, so Keen is eaten first when both are in reach.
            if (checkArea.Intersects(Keen.AbsoluteCollisionRectangle) && !Keen.IsDying) {
                EatKeen();
                return BehaviorEventResult.Terminate;
            }

            // Takes only the first schoolfish among the parent's children whose box meets the
            // area.
            var candidate = Parent.Children.FirstOrDefault(e => e is SchoolfishEntity && checkArea.Intersects(e.AbsoluteCollisionRectangle)) as SchoolfishEntity;
            if (candidate != null) {
                Eat(candidate);
                return BehaviorEventResult.Terminate;
            }

            // Move
            if (Keen.IsSwimming) {
                // Acceleration is ±1 or 0 per axis toward Keen. The caps are applied on every
                // update, so switching between chasing and wandering takes effect at once.
                behavior.Acceleration = new Point(Math.Sign(Keen.InternalPosition.X - InternalPosition.X), Math.Sign(Keen.InternalPosition.Y - InternalPosition.Y));

                var speedCap = (Difficulty == GameDifficulty.Easy ? SPEED_CAP_EASY : SPEED_CAP);
                behavior.MinMomentumX = -speedCap;
                behavior.MaxMomentumX = speedCap;
                behavior.MinMomentumY = -speedCap;
                behavior.MaxMomentumY = speedCap;
            }
            else {
                // Picks a new direction with a 1-in-128 chance per update, or whenever the
                // acceleration is (0, 0).
                if (Randomizer.GetOneInXChance(DIRECTION_CHANGE_ODDS) || (behavior.Acceleration.X == 0 && behavior.Acceleration.Y == 0)) {
                    behavior.Acceleration.X = Randomizer.GetRandomValue(-1, 1);
                    behavior.Acceleration.Y = Randomizer.GetRandomValue(-1, 1);

                    // The Dopefish must visibly move
                    if (behavior.Acceleration.X == 0 && behavior.Acceleration.Y == 0) {
                        // A roll of zero on both axes is replaced by a random ±1 on one randomly
                        // chosen axis.
                        if (Randomizer.GetHalfChance()) {
                            behavior.Acceleration.X = (Randomizer.GetHalfChance() ? -1 : 1);
                        }
                        else {
                            behavior.Acceleration.Y = (Randomizer.GetHalfChance() ? -1 : 1);
                        }
                    }
                }

                behavior.MinMomentumX = -(SPEED_CAP_NO_PURSUIT);
                behavior.MaxMomentumX = SPEED_CAP_NO_PURSUIT;
                behavior.MinMomentumY = -(SPEED_CAP_NO_PURSUIT);
                behavior.MaxMomentumY = SPEED_CAP_NO_PURSUIT;
            }

            return BehaviorEventResult.Continue;
        }

        private void EatKeen() {
            // Keen is killed outright first, and then the bite targets Keen.
            Keen.Die(KeenDeathForceLevel.InstantKill, false, KeenDeath.Dopefish);
            Behavior = CreateBiteBehavior(Keen);
        }

        private void Eat(BaseEntity target) {
            Behavior = CreateBiteBehavior(target);
        }
        #endregion

        #region Bite
        private TargetBehavior CreateBiteBehavior(BaseEntity target) {
            // Must be set before the initializer below, since both the animation suffix and
            // GetAdjustedTargetPosition read it.
            _BiteDirection = (target.InternalPosition.X < InternalPosition.X ? -1 : 1);

            return new TargetBehavior(this, ANIMATION_BITE + (_BiteDirection < 0 ? "L" : "R")) {
                Target = GetAdjustedTargetPosition(target.InternalPosition),
                Speed = BITE_SPEED,

                OnUpdate = () => HandleBiteUpdate(target),
                OnReachTarget = () => HandleBiteReachTarget(target)
            };
        }

        private BehaviorEventResult HandleBiteUpdate(BaseEntity target) {
            var biteVerificationArea = GetEdgeCheckRectangle(_BiteDirection < 0 ? EntityHitboxEdge.Left : EntityHitboxEdge.Right);
            biteVerificationArea.Inflate(BITE_PURSUIT_TOLERANCE, BITE_PURSUIT_TOLERANCE);

            // Lost contact ends the bite: Keen's death is still confirmed, and the fish goes back
            // to swimming.
            if (!biteVerificationArea.Intersects(target.AbsoluteCollisionRectangle)) {
                if (target == Keen) {
                    Keen.ConfirmDopefishDeath();
                }
                Behavior = CreateSwimBehavior();
                return BehaviorEventResult.Terminate;
            }

            ((TargetBehavior)Behavior).Target = GetAdjustedTargetPosition(target.InternalPosition);
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleBiteReachTarget(BaseEntity target) {
            if (target == Keen) {
                Keen.ConfirmDopefishDeath();
            }
            else {
                // A target other than Keen is flagged for removal.
                target.Remove = true;
            }

            // Holds the directional swim animation for 15 updates, then switches to looking.
            Behavior = new IdleBehavior(this, ANIMATION_SWIM + (_BiteDirection < 0 ? "L" : "R")) {
                TimerDuration = CLOSE_MOUTH_TIME,
                OnTimer = () => {
                    Behavior = CreateLookBehavior();
                    return BehaviorEventResult.Terminate;
                }
            };

            return BehaviorEventResult.Terminate;
        }

        // Slightly raised to give the impression as the dopefish actually swallowing the target
        private Point GetAdjustedTargetPosition(Point absoluteTarget) {
            var result = new Point(0, 0);

            // For example, a width of 30 and a height of 40 with _BiteDirection -1 give a result
            // of (-10·TileSize, -10·TileSize). The returned target is then the target position
            // plus (10·TileSize, 10·TileSize); integer division drops any remainders.
            result.X = (CollisionRectangle.Width / 3) * _BiteDirection * Globals.TileSize;
            result.Y = -(CollisionRectangle.Height / 4) * Globals.TileSize;

            return absoluteTarget - result;
        }
        #endregion

        #region Look
        private IdleBehavior CreateLookBehavior() {
            return new IdleBehavior(this, ANIMATION_LOOK) {
                TimerDuration = LOOK_TIME,
                OnTimer = HandleLookTimer
            };
        }

        private BehaviorEventResult HandleLookTimer() {
            Behavior = CreateBurpBehavior();
            PlaySound("data/sound/dopefish_burp.ogg");

            var bubble = new DecorationEntity(ViewManager, View, "data/sprites/bubble.txt");
            // The bubble spawns 16 TileSize to the right of the fish and 16 TileSize above it, and
            // is drawn one priority level above the fish.
            bubble.InternalPosition = InternalPosition + BURP_BUBBLE_OFFSET;
            bubble.SetSuspendWhenOutsideView(false);
            bubble.SetRenderPriority(RenderPriority + 1);

            var behavior = new MomentumBehavior(bubble, BUBBLE_ANIMATION);
            behavior.Momentum.X = BUBBLE_MOMENTUM_X;
            behavior.Momentum.Y = -BUBBLE_MOMENTUM_Y;
            behavior.OnUpdate = () => {
                // The bubble is removed once its Y goes below 0, and the returned value ends its
                // behavior on that same update.
                if (bubble.InternalPosition.Y < 0) {
                    bubble.Remove = true;
                }

                return (!bubble.Remove ? BehaviorEventResult.Continue : BehaviorEventResult.Terminate);
            };
            // Clearing these callbacks leaves the bubble with no wall, ceiling or floor handler.
            behavior.OnHitCeiling = behavior.OnHitFloor = null; behavior.OnHitWall = null;
            bubble.Behavior = behavior;

            bubble.SetParent(Parent, true, false);

            return BehaviorEventResult.Terminate;
        }
        #endregion

        #region Burp
        private IdleBehavior CreateBurpBehavior() {
            return new IdleBehavior(this, ANIMATION_BURP) {
                TimerDuration = BURP_TIME,
                OnTimer = () => {
                    // The burp lasts 90 updates, after which swimming starts over with fresh speed
                    // caps.
                    Behavior = CreateSwimBehavior();
                    return BehaviorEventResult.Terminate;
                }
            };
        }
        #endregion
    }
}
