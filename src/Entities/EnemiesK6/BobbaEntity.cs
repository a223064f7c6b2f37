/*
 * Drives an enemy that stands briefly, hops, and periodically fires a fireball in the direction it
 * faces. The stand idle's timer calls HandleStandTimer, which chooses between firing and jumping
 * using _JumpCount, the difficulty and _Fired. Before a jump it simulates the jump in place, first
 * in its current facing and then reversed, and takes the first one that comes to rest less than
 * JUMP_Y_TOLERANCE below its start. The jump behavior hands back to a new stand behavior on
 * landing. Firing spawns a fireball, clears the jump count and lengthens that stand.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    internal class BobbaEntity : GameEnemy
    {
        /// <summary>
        /// Spawn offset of the fireball; X is mirrored by the facing direction in Fire.
        /// </summary>
        private static readonly Point FIRE_OFFSET = new Point(256, -2112);

        private const string ANIMATION_STAND = "Stand";
        private const string ANIMATION_JUMP = "Jump";

        private const int JUMP_MOMENTUM_X = 136;
        private const int JUMP_MOMENTUM_Y = 160;
        /// <summary>
        /// Largest downward drop a jump may end with. It is also the depth at which a simulation
        /// gives up.
        /// </summary>
        private const int JUMP_Y_TOLERANCE = 4096;

        private const int STAND_TIME = 24;
        private const int STAND_AFTER_FIRE_TIME = 60;

        private const int JUMPS_BEFORE_FIRE_EASY = 3;
        private const int JUMPS_BEFORE_FIRE_NORMAL = 2;

        /// <summary>
        /// Jumps or blocked stands since the last shot; compared against the per-difficulty
        /// thresholds.
        /// </summary>
        private int _JumpCount;
        /// <summary>
        /// Set after a shot. It blocks the Hard-only random shot on the following stand, so that
        /// branch never yields two shots in a row.
        /// </summary>
        private bool _Fired;

        public BobbaEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/bobba.txt")
        {
            Behavior = CreateStandBehavior();
        }

        private IdleBehavior CreateStandBehavior()
        {
            IdleBehavior result = new IdleBehavior(this, ANIMATION_STAND, 2);
            // In the constructor Behavior is still null, so the first stand faces a random way;
            // later stands keep the previous facing.
            if (Behavior != null)
            {
                result.SetAnimationDirection(Behavior.AnimationDirection);
            }
            else
            {
                result.SetAnimationDirection(new Point(Randomizer.GetRandomSign(), 0));
            }

            result.TimerDuration = STAND_TIME;
            result.OnTimer = HandleStandTimer;

            return result;
        }

        private BehaviorEventResult HandleStandTimer()
        {
            bool fire = false;
            // Example: on Normal with _JumpCount at 2 it fires, while Easy needs 3. On Hard, a
            // stand below the threshold may still fire on a half chance if the previous stand did
            // not fire.
            if (Difficulty == GameDifficulty.Easy && _JumpCount >= JUMPS_BEFORE_FIRE_EASY)
            {
                fire = true;
            }
            else if (Difficulty != GameDifficulty.Easy && _JumpCount >= JUMPS_BEFORE_FIRE_NORMAL)
            {
                fire = true;
            }
            else if (Difficulty == GameDifficulty.Hard && Randomizer.GetHalfChance() && !_Fired)
            {
                fire = true;
            }
            else
            {
                _Fired = false;
            }

            if (!fire)
            {
                // The count rises before the direction check, so a stand where neither jump is
                // usable still counts toward the next shot.
                _JumpCount++;

                switch (GetJumpDirectionAdjustment())
                {
                    case -1:
                        // -1 means only the reversed jump lands acceptably, so the Bobba turns
                        // around.
                        PlaySound("data/sound/bobba_jump.ogg");
                        Behavior = CreateJumpBehavior(true);
                        return BehaviorEventResult.Terminate;
                    case 0:
                        // Neither direction is usable, so it stays standing and re-arms the stand
                        // timer.
                        Behavior.TimerDuration = STAND_TIME;
                        break;
                    case 1:
                        PlaySound("data/sound/bobba_jump.ogg");
                        Behavior = CreateJumpBehavior(false);
                        return BehaviorEventResult.Terminate;
                }
            }
            else
            {
                _Fired = true;

                Fire();
            }

            return BehaviorEventResult.Terminate;
        }

        private int GetJumpDirectionAdjustment()
        {
            // The current facing is tried first, so the Bobba only turns when jumping forward
            // would land too low.
            if (SimulateJump(false) < JUMP_Y_TOLERANCE)
            {
                return 1;
            }
            else if (SimulateJump(true) < JUMP_Y_TOLERANCE)
            {
                return -1;
            }

            return 0;
        }

        private int SimulateJump(bool invertDirection)
        {
            // The simulation moves the real entity, so its position is saved here and restored
            // before returning.
            Point originalPos = InternalPosition;

            // This behavior is never assigned to Behavior, so the live stand behavior and its
            // facing are untouched.
            MomentumBehavior tempMP = CreateJumpBehavior(invertDirection);
            bool complete = false;
            // Replaces HandleJumpHitFloor so a simulated landing neither swaps behaviors nor plays
            // the landing sound.
            tempMP.OnHitFloor = () =>
            {
                tempMP.Momentum.Y = 0;
                complete = true;
                return BehaviorEventResult.Terminate;
            };

            while (!complete && InternalPosition.Y < originalPos.Y + JUMP_Y_TOLERANCE)
            {
                tempMP.Update();
            }

            // Net vertical displacement, positive downward. A landing on a higher ledge gives a
            // negative value and is accepted. A fall reaching 4096 ends the loop with a value of
            // at least 4096, which fails the caller's test.
            int result = InternalPosition.Y - originalPos.Y;
            InternalPosition = originalPos;

            return result;
        }

        private MomentumBehavior CreateJumpBehavior(bool forceTurnaround)
        {
            MomentumBehavior result = new MomentumBehavior(this, ANIMATION_JUMP, 8);
            result.HorizontalTolerance = AxisTolerance.Fallback;
            result.VerticalTolerance = AxisTolerance.Fallback;
            result.PlatformHandling = true;

            // Facing sign, negated when forceTurnaround is set. The jump starts at (±136, -160),
            // and the +8 gravity per update brings the rise to zero after 20 updates.
            int direction = Math.Sign(Behavior.AnimationDirection.X) * (forceTurnaround ? -1 : 1);
            result.Momentum = new Point(direction * JUMP_MOMENTUM_X, -JUMP_MOMENTUM_Y);
            result.Acceleration = new Point(0, 8);

            result.OnHitWall = (_) =>
            {
                // Walls reflect the jump horizontally and the jump continues.
                result.Momentum.X = -result.Momentum.X;
                return BehaviorEventResult.Continue;
            };

            result.OnHitFloor = HandleJumpHitFloor;

            return result;
        }

        private BehaviorEventResult HandleJumpHitFloor()
        {
            Behavior = CreateStandBehavior();
            PlaySound("data/sound/bobba_land.ogg");

            return BehaviorEventResult.Terminate;
        }

        private void Fire()
        {
            int direction = Math.Sign(Behavior.AnimationDirection.X);
            // For facing +1 the fireball appears at (+256, -2112) from the Bobba, and it shares
            // the Bobba's parent.
            new BobbaFireballEntity(ViewManager, View, direction) { InternalPosition = InternalPosition + new Point(FIRE_OFFSET.X * direction, FIRE_OFFSET.Y) }.SetParent(Parent);

            PlaySound("data/sound/bobba_shoot.ogg");

            _JumpCount = 0;
            // Behavior here is the stand idle whose timer just fired, so this stand lasts
            // STAND_AFTER_FIRE_TIME instead of STAND_TIME.
            Behavior.TimerDuration = STAND_AFTER_FIRE_TIME;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Shots are destroyed on contact but do not affect the Bobba.
            DestroyAllCollidingKeenShots(true);

            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            return base.CheckCollisions(isFinalCheck);
        }
    }
}
