/*
 * Drives a ceiling enemy that waits hidden until Keen passes under it, then licks down at him,
 * laughs and retracts. Its behaviors run in a fixed loop: hide, lick begin, lick, lick end,
 * emerge, laugh, retract, reset, then hide again. _RemainingMovement holds the distance left in
 * the current move, and _InitialY holds the resting height. Each moving step shifts at most its
 * speed per update and hands over once the remainder goes negative. It is shootable only while a
 * Laugh animation plays; otherwise, unless stunned, touching it kills Keen.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    internal class CeilickEntity : GameEnemy
    {
        /// <summary>
        /// Trigger area relative to Position: 8 wide centered on it, extending 32 downward.
        /// </summary>
        private static readonly Rectangle LICK_CHECK_RECTANGLE = new Rectangle(-4, 0, 8, 32);

        private const string ANIMATION_HIDE = "Hide";
        private const string ANIMATION_LICK = "Lick";
        private const string ANIMATION_LICK_HALFWAY = "LickHalfway";
        private const string ANIMATION_LAUGH = "Laugh";

        private const int TONGUE_DROP_DISTANCE = 1024;
        private const int TONGUE_DROP_SPEED = 128;
        private const int LICK_TIME = 45;
        private const int EMERGE_DISTANCE = 1024;
        private const int EMERGE_SPEED = 64;
        private const int EMERGE_TIME = 60;
        private const int RESET_SPEED = 128;

        /// <summary>
        /// Distance still to travel in the current move; the handler that starts each move sets it.
        /// </summary>
        private int _RemainingMovement;
        /// <summary>
        /// Resting height captured when an attack starts; restored at reset and when shot.
        /// </summary>
        private int _InitialY;

        public override bool ApplyClipping => false;

        public override Point? StunStarsOffset => new Point(-64, 1280);

        public CeilickEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/ceilick.txt")
        {
            Behavior = CreateHideBehavior();
        }

        private IdleBehavior CreateHideBehavior()
        {
            return new IdleBehavior(this, ANIMATION_HIDE, 0)
            {
                OnUpdate = HandleHideUpdate
            };
        }

        private BehaviorEventResult HandleHideUpdate()
        {
            Rectangle checkRectangle = LICK_CHECK_RECTANGLE;
            checkRectangle.Offset(Position);

            if (checkRectangle.Intersects(Keen.AbsoluteCollisionRectangle))
            {
                Behavior = CreateLickBeginBehavior();
                // The resting height must be saved before the position is shifted on the next
                // line.
                _InitialY = InternalPosition.Y;
                // Moves up 1024 so the drop that follows lands back at the resting height.
                InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - TONGUE_DROP_DISTANCE);
                _RemainingMovement = TONGUE_DROP_DISTANCE;
                PlaySound("data/sound/ceilick_attack.ogg");

                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateLickBeginBehavior()
        {
            return new IdleBehavior(this, ANIMATION_LICK_HALFWAY, 0)
            {
                OnUpdate = HandleLickBeginUpdate
            };
        }

        private BehaviorEventResult HandleLickBeginUpdate()
        {
            // Example: from 1024 at 128 per update, eight updates return to _InitialY with 0 left.
            // A ninth update moves 0 and leaves -128, which ends the drop, so the final step is
            // one idle update.
            InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + Math.Min(_RemainingMovement, TONGUE_DROP_SPEED));
            _RemainingMovement -= TONGUE_DROP_SPEED;

            if (_RemainingMovement < 0)
            {
                Behavior = CreateLickBehavior();
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateLickBehavior()
        {
            return new IdleBehavior(this, ANIMATION_LICK, 0)
            {
                TimerDuration = LICK_TIME,
                OnTimer = () =>
                {
                    Behavior = CreateLickEndBehavior();
                    // Lick end raises the Ceilick 1024 again, to _InitialY - 1024.
                    _RemainingMovement = TONGUE_DROP_DISTANCE;
                    return BehaviorEventResult.Terminate;
                }
            };
        }

        private IdleBehavior CreateLickEndBehavior()
        {
            return new IdleBehavior(this, ANIMATION_LICK_HALFWAY, 0)
            {
                OnUpdate = HandleLickEndUpdate
            };
        }

        private BehaviorEventResult HandleLickEndUpdate()
        {
            InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - Math.Min(_RemainingMovement, TONGUE_DROP_SPEED));
            _RemainingMovement -= TONGUE_DROP_SPEED;

            if (_RemainingMovement < 0)
            {
                Behavior = CreateEmergeBehavior();
                // Emerge then descends 1024 at 64 per update, back to _InitialY after 16 moving
                // updates plus one idle one.
                _RemainingMovement = EMERGE_DISTANCE;
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateEmergeBehavior()
        {
            IdleBehavior result = new IdleBehavior(this, ANIMATION_LAUGH, 0)
            {
                OnUpdate = HandleEmergeUpdate
            };

            // Restarts the Laugh animation at its first frame; the retract does the same.
            result.SetFrameIndex(0);

            return result;
        }

        private BehaviorEventResult HandleEmergeUpdate()
        {
            InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + Math.Min(_RemainingMovement, EMERGE_SPEED));
            _RemainingMovement -= EMERGE_SPEED;

            if (_RemainingMovement < 0)
            {
                Behavior = CreateLaughBehavior();
                PlaySound("data/sound/ceilick_laugh.ogg");
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateLaughBehavior()
        {
            return new IdleBehavior(this, ANIMATION_LAUGH, 0)
            {
                TimerDuration = EMERGE_TIME,
                OnTimer = () =>
                {
                    Behavior = CreateRetractBehavior();
                    // Retract raises the Ceilick 1024 once more; reset then lowers it 1024 at
                    // RESET_SPEED.
                    _RemainingMovement = EMERGE_DISTANCE;
                    return BehaviorEventResult.Terminate;
                }
            };
        }

        private IdleBehavior CreateRetractBehavior()
        {
            IdleBehavior result = new IdleBehavior(this, ANIMATION_LAUGH, 0)
            {
                OnUpdate = HandleRetractUpdate
            };

            result.SetFrameIndex(0);

            return result;
        }

        private BehaviorEventResult HandleRetractUpdate()
        {
            InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - Math.Min(_RemainingMovement, EMERGE_SPEED));
            _RemainingMovement -= EMERGE_SPEED;

            if (_RemainingMovement < 0)
            {
                Behavior = CreateResetBehavior();
                _RemainingMovement = EMERGE_DISTANCE;
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateResetBehavior()
        {
            return new IdleBehavior(this, ANIMATION_HIDE, 0)
            {
                OnUpdate = HandleResetUpdate
            };
        }

        private BehaviorEventResult HandleResetUpdate()
        {
            InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + Math.Min(_RemainingMovement, RESET_SPEED));
            _RemainingMovement -= RESET_SPEED;

            if (_RemainingMovement < 0)
            {
                Behavior = CreateHideBehavior();
                // The moves cancel out, so the position is already _InitialY; this assignment pins
                // it exactly for the next hide.
                InternalPosition = new Point(InternalPosition.X, _InitialY);
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Emerge, laugh and retract all use the Laugh animation, so shots count during all
            // three.
            if (Behavior.BaseAnimationName == ANIMATION_LAUGH)
            {
                if (DestroyAllCollidingKeenShots(true))
                {
                    // Snaps back to the resting height and switches to a bare stunned idle with no
                    // timer or callbacks, so no handler here moves it out of that state.
                    InternalPosition = new Point(InternalPosition.X, _InitialY);
                    Behavior = CreateStunnedBehavior();

                    if (StunStarsOffset.HasValue)
                    {
                        // The stars are parented to the Ceilick, so StunStarsOffset serves
                        // directly as their position.
                        new StunStarsEntity(ViewManager, View, false) { InternalPosition = StunStarsOffset.Value }.SetParent(this);
                    }

                    return BehaviorEventResult.Terminate;
                }
            }
            else if (Behavior.BaseAnimationName != ANIMATION_STUNNED)
            {
                if (IsCollidingWith(Keen))
                {
                    Keen.Die();
                }
            }

            return base.CheckCollisions(isFinalCheck);
        }

        private IdleBehavior CreateStunnedBehavior()
        {
            return new IdleBehavior(this, ANIMATION_STUNNED, 0);
        }
    }
}
