/*
 * Drives an enemy that looks around, then walks towards Keen and rechecks his side every 45
 * updates. The look is frame 0 for 20 updates, frame 1 for 90, then frame 0 for 20 again. When a
 * walk check finds Keen unmoved, riding something, or off the ground, it goes back to looking.
 * That happens only after the walk has run for 90 updates; otherwise it re-aims at Keen.
 * _LastCheckKeenPos carries his position from one check to the next. Touching it kills Keen unless
 * it is stunned, a Keen shot stuns it for 240, and afterwards it walks straight away.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Xna = Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    /// <summary>
    /// Enemy that slowly moves towards Keen when he is on the ground.
    /// </summary>
    class FleexEntity : GameEnemy
    {
        private const string ANIMATION_WALK = "Walk";
        private const string ANIMATION_LOOK = "Look";
        private const int LOOK_ADJUST_TIME = 20;
        private const int LOOK_TIME = 90;
        private const int WALK_SPEED = 64;
        private const int WALK_DIRECTION_CHECK_FREQUENCY = 45;
        private const int MINIMUM_TIME_BETWEEN_LOOKS = 90;
        private const int REVIVE_TIME = 240;

        /// <summary>
        /// Keen's position at the previous walk check, used to tell whether he has moved since.
        /// </summary>
        private Xna.Point _LastCheckKeenPos;

        public override Xna.Point? StunStarsOffset => new Xna.Point(256, -1792);

        public FleexEntity(ViewManager viewManager, BaseView view)
            : base(viewManager, view, @"data/sprites/fleex.txt")
        {
            Behavior = CreateLookBehavior();
        }

        private IdleBehavior CreateLookBehavior()
        {
            IdleBehavior behavior;

            behavior = new IdleBehavior(this, ANIMATION_LOOK);
            behavior.SetFrameIndex(0);
            behavior.TimerDuration = LOOK_ADJUST_TIME;
            // The three look handlers chain by swapping OnTimer on the same behavior rather than
            // creating new ones.
            behavior.OnTimer = HandleLookTimer1;

            return behavior;
        }

        private BehaviorEventResult HandleLookTimer1()
        {
            IdleBehavior behavior;

            behavior = (IdleBehavior)Behavior;
            behavior.SetFrameIndex(1);
            behavior.TimerDuration = LOOK_TIME;
            behavior.OnTimer = HandleLookTimer2;
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleLookTimer2()
        {
            IdleBehavior behavior;

            behavior = (IdleBehavior)Behavior;
            behavior.SetFrameIndex(0);
            behavior.TimerDuration = LOOK_ADJUST_TIME;
            behavior.OnTimer = HandleLookTimer3;
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleLookTimer3()
        {
            // Seeds the snapshot, so the first walk check compares against where Keen was when
            // looking ended.
            _LastCheckKeenPos = Keen.InternalPosition;
            Behavior = CreateWalkBehavior();
            return BehaviorEventResult.Terminate;
        }

        private WalkBehavior CreateWalkBehavior()
        {
            WalkBehavior behavior;
            int direction;

            behavior = new WalkBehavior(this, ANIMATION_WALK);
            // A Keen at exactly the same X sends it right.
            direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;
            behavior.Momentum = WALK_SPEED * direction;
            behavior.TimerDuration = WALK_DIRECTION_CHECK_FREQUENCY;
            behavior.OnTimer = HandleWalkTimer;

            return behavior;
        }

        private BehaviorEventResult HandleWalkTimer()
        {
            WalkBehavior behavior;
            int direction;

            behavior = (WalkBehavior)Behavior;
            // Any one of these (Keen unmoved, riding, or not standing on something) makes it
            // consider looking around instead of re-aiming.
            if (Keen.InternalPosition == _LastCheckKeenPos ||
                Keen.GetRidingBaseEntity() != null ||
                !Keen.IsObstructed(EntityHitboxEdge.Bottom, true, true))
            {
                // Checks come every 45 updates. If UpdatesRun counts from the start of the walk,
                // the earliest check that passes is the second one, at 90.
                if (behavior.UpdatesRun >= MINIMUM_TIME_BETWEEN_LOOKS)
                {
                    Behavior = CreateLookBehavior();
                    return BehaviorEventResult.Terminate;
                }
            }
            else
            {
                direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;
                behavior.Momentum = WALK_SPEED * direction;
            }
            // Updated at every check that doesn't switch to looking, so "unmoved" always means
            // unmoved since the previous check.
            _LastCheckKeenPos = Keen.InternalPosition;
            behavior.TimerDuration = WALK_DIRECTION_CHECK_FREQUENCY;
            return BehaviorEventResult.Continue;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Touch is tested before shots, so in one update Keen can die and the Fleex can still
            // be stunned.
            if (IsCollidingWith(Keen) && !Stunned)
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
            // After a stun it walks straight towards Keen without the look sequence.
            return CreateWalkBehavior();
        }
    }

}
