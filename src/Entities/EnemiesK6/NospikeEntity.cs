/*
 * Runs a sitting, walking and running enemy with random choices, plus a fall sequence. Sitting
 * repeats 1 time in 3; otherwise it walks for 30 to 150 updates. A walk timer that finds Keen on
 * the same row, ahead and within 9216 starts a run at 160; otherwise it keeps walking half the
 * time or sits. A run ignores gaps, and after 10 consecutive updates without ground it falls.
 * Falling shows a question mark while sitting in place for 60 updates, cancels if ground returns,
 * then drops. Landing after a drop of 7168 or more stuns it.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    /// <summary>
    /// Enemy who runs after Keen when he spots him, but can fall off edges.
    /// </summary>
    class NospikeEntity : GameEnemy
    {
        #region Constants

        /// <summary>
        /// Used as the question mark child's InternalPosition once it is attached to this entity.
        /// </summary>
        private static readonly Point QUESTIONMARK_OFFSET = new Point(64, -2432);

        private const string ANIMATION_SIT = "Sit";
        private const string ANIMATION_RUN = "Run";
        private const string ANIMATION_WALK = "Walk";
        private const int SIT_TIMER = 20;
        private const int SIT_CONTINUE_CHANCE = 3; // 1 in X.
        private const int IGNORE_KEEN_DIRECTION_CHANCE = 4; // 1 in X.
        private const int WALK_SPEED = 48;
        private const int WALK_MINIMUM_DURATION = 30;
        private const int WALK_MAXIMUM_DURATION = 150;
        private const int CONTINUE_WALK_CHANCE = 2; // 1 in X.
        private const int RUN_SPEED = 160;
        private const int RUN_MAXIMUM_TRIGGER_DISTANCE = 9216;
        private const int RUN_OFF_EDGE_TIME = 10;
        private const int RUN_CONTINUE_CHECK_TIME = 30;
        private const int END_RUN_CHANCE = 5; // 1 in X.
        private const int PREFALL_TIME = 60;
        private const int FALL_STUN_DISTANCE = 7168;
        private const int REVIVE_TIME = 360;
        private const int REVIVE_WARNING_TIME = 60;
        private const int REVIVE_FLASH_TIME = 5;

        #endregion

        /// <summary>
        /// Counts consecutive run updates with no ground underneath, reset to 0 whenever ground is
        /// found.
        /// </summary>
        private int _NoGroundTimer;
        /// <summary>
        /// Internal Y at the moment the drop begins, compared on landing to measure the fall.
        /// </summary>
        private int _FallStartY;

        public override Point? StunStarsOffset => new Point(0, -2240);

        public NospikeEntity(ViewManager viewManager, BaseView view)
            : base(viewManager, view, @"data/sprites/nospike.txt")
        {
            Behavior = CreateSitBehavior();
        }

        private IdleBehavior CreateSitBehavior()
        {
            IdleBehavior behavior;

            behavior = new IdleBehavior(this, ANIMATION_SIT);
            // Keeps the facing of the previous behavior. At construction Behavior is still null,
            // so nothing is copied.
            if (Behavior != null)
                behavior.SetAnimationDirection(Behavior.AnimationDirection);
            behavior.TimerDuration = SIT_TIMER;
            behavior.OnTimer = HandleSitTimer;
            // Losing the ground while sitting starts the fall sequence.
            behavior.OnNoGround = () =>
            {
                Fall();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private BehaviorEventResult HandleSitTimer()
        {
            if (Randomizer.GetOneInXChance(SIT_CONTINUE_CHANCE))
            {
                Behavior.TimerDuration = SIT_TIMER;
                return BehaviorEventResult.Continue;
            }
            Behavior = CreateWalkBehavior();
            return BehaviorEventResult.Terminate;
        }

        private WalkBehavior CreateWalkBehavior()
        {
            WalkBehavior behavior;
            int direction;

            behavior = new WalkBehavior(this, ANIMATION_WALK);
            // Whole-unit Y must match exactly to count as the same row. One time in 4 it ignores
            // Keen and keeps its previous facing.
            if (Keen.Position.Y == Position.Y && !Randomizer.GetOneInXChance(IGNORE_KEEN_DIRECTION_CHANCE))
                direction = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            else
                direction = Math.Sign(Behavior.AnimationDirection.X);
            // A Keen at the same X, or a previous facing of 0, defaults to walking right.
            if (direction == 0)
                direction = 1;
            behavior.Momentum = WALK_SPEED * direction;
            behavior.TimerDuration = Randomizer.GetRandomValue(WALK_MINIMUM_DURATION, WALK_MAXIMUM_DURATION);
            behavior.OnTimer = HandleWalkTimer;
            behavior.OnNoGround = () =>
            {
                Fall();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private BehaviorEventResult HandleWalkTimer()
        {
            // Running needs Keen on the same row, in the direction it is already walking, and at
            // most 9216 internal units away.
            if (Keen.Position.Y == Position.Y && Math.Sign(Behavior.AnimationDirection.X) == Math.Sign(Keen.InternalPosition.X - InternalPosition.X) &&
                Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= RUN_MAXIMUM_TRIGGER_DISTANCE)
            {
                Behavior = CreateRunBehavior();
                return BehaviorEventResult.Terminate;
            }
            if (Randomizer.GetOneInXChance(CONTINUE_WALK_CHANCE))
            {
                // A continued walk can be as short as 1 update, unlike the 30-update minimum of a
                // new walk.
                Behavior.TimerDuration = Randomizer.GetRandomValue(1, WALK_MAXIMUM_DURATION);
                return BehaviorEventResult.Continue;
            }
            Behavior = CreateSitBehavior();
            return BehaviorEventResult.Terminate;
        }

        private WalkBehavior CreateRunBehavior()
        {
            WalkBehavior behavior;
            int direction;

            behavior = new WalkBehavior(this, ANIMATION_RUN);
            direction = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            if (direction == 0)
                direction = 1;
            behavior.Momentum = direction * RUN_SPEED;
            behavior.OnPostUpdate = HandleRunPostUpdate;
            behavior.OnEncounterWall = HandleRunEncounterWall;
            // Clearing the gap handler lets a run carry it over edges. Falling is then decided by
            // the no-ground counter in HandleRunPostUpdate.
            behavior.OnEncounterGap = null;
            behavior.TimerDuration = RUN_CONTINUE_CHECK_TIME;
            behavior.OnTimer = HandleRunTimer;

            return behavior;
        }

        private BehaviorEventResult HandleRunPostUpdate()
        {
            if (IsObstructed(EntityHitboxEdge.Bottom, true, true))
                _NoGroundTimer = 0;
            else
                _NoGroundTimer++;
            // Example: 10 airborne updates in a row reach RUN_OFF_EDGE_TIME and start the fall.
            // One grounded update resets the count.
            if (_NoGroundTimer >= RUN_OFF_EDGE_TIME)
            {
                Fall();
                return BehaviorEventResult.Terminate;
            }
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleRunEncounterWall(int _)
        {
            // A wall on the ground drops it back to a walk, whose direction CreateWalkBehavior
            // chooses again. A wall in mid-air starts a fall.
            if (IsObstructed(EntityHitboxEdge.Bottom, true, true))
                Behavior = CreateWalkBehavior();
            else
                Fall();
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleRunTimer()
        {
            // Occasionally give up chasing Keen if he is behind or too far away.
            if (Randomizer.GetOneInXChance(END_RUN_CHANCE) && IsObstructed(EntityHitboxEdge.Bottom, true, true))
            {
                // Keen counts as behind when its facing sign equals the opposite of Keen's side.
                if (Math.Sign(Behavior.AnimationDirection.X) == -Math.Sign(Keen.InternalPosition.X - InternalPosition.X) ||
                    Math.Abs(Keen.InternalPosition.X - InternalPosition.X) > RUN_MAXIMUM_TRIGGER_DISTANCE)
                {
                    Behavior = CreateWalkBehavior();
                    return BehaviorEventResult.Terminate;
                }
            }
            Behavior.TimerDuration = RUN_CONTINUE_CHECK_TIME;
            return BehaviorEventResult.Continue;
        }

        private void Fall()
        {
            Behavior = CreatePreFallBehavior();
            // The question mark is attached as a child, and every exit from the pre-fall state
            // clears all children to remove it.
            new DecorationEntity(ViewManager, View, @"data/sprites/nospike_questionmark.txt") { InternalPosition = QUESTIONMARK_OFFSET }.SetParent(this, true, false);
        }

        private IdleBehavior CreatePreFallBehavior()
        {
            return new IdleBehavior(this, ANIMATION_SIT)
            {
                TimerDuration = PREFALL_TIME,
                OnUpdate = HandlePreFallUpdate,
                OnTimer = () =>
                {
                    Behavior = CreateFallBehavior();
                    // Recorded when the drop actually starts, after the 60-update pause.
                    _FallStartY = InternalPosition.Y;
                    Children.RemoveAll(_ => true);
                    return BehaviorEventResult.Terminate;
                }
            };
        }

        private BehaviorEventResult HandlePreFallUpdate()
        {
            // Ground returning during the pause cancels the fall and goes back to sitting.
            if (IsObstructed(EntityHitboxEdge.Bottom, true, true))
            {
                Children.RemoveAll(_ => true);
                Behavior = CreateSitBehavior();
                return BehaviorEventResult.Terminate;
            }
            return BehaviorEventResult.Continue;
        }

        private MomentumBehavior CreateFallBehavior()
        {
            MomentumBehavior behavior;

            behavior = new MomentumBehavior(this, ANIMATION_SIT);
            // Positive Y acceleration pulls it down, so Y grows as it falls.
            behavior.Acceleration.Y = 8;
            behavior.OnHitFloor = HandleFallHitFloor;

            return behavior;
        }

        private BehaviorEventResult HandleFallHitFloor()
        {
            // Example: 7168 internal units is 112 whole units. A drop at least that long plays a
            // hit sound and stuns for 360; a shorter one just sits.
            if (InternalPosition.Y - _FallStartY >= FALL_STUN_DISTANCE)
            {
                PlaySound(@"data/sound/shot_hit.ogg");
                Stun(REVIVE_TIME);
            }
            else
                Behavior = CreateSitBehavior();
            return BehaviorEventResult.Terminate;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // No kill while in a MomentumBehavior, meaning during the drop.
            if (IsCollidingWith(Keen) && !Stunned && !(Behavior is MomentumBehavior))
                Keen.Die(forceLevel: KeenDeathForceLevel.None);

            if (!Stunned && DestroyAllCollidingKeenShots(true))
            {
                Stun(REVIVE_TIME);
                return BehaviorEventResult.Terminate;
            }

            return base.CheckCollisions(isFinalCheck);
        }

        protected override BaseBehavior GetPostStunBehavior()
        {
            // After a stun it resumes by sitting, keeping the facing it had.
            return CreateSitBehavior();
        }
    }

}
