/*
 * Runs an enemy with three states: walking, jumping and sliding. A walk that has lasted 15 updates
 * jumps (with a sound) when Keen is ahead within a set distance window. The jump keeps the walk's
 * facing, rises at 144 and falls with 8 per update of gravity, then becomes a slide at the same
 * horizontal speed on landing. Hitting a wall during a jump or slide returns it to walking. While
 * walking it is harmless and rideable: DoUpdate moves Keen by the same amount when he stands on
 * its top and is not rising. Keen's shots are destroyed without stunning it.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using System;
using Xna = Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    /// <summary>
    /// Enemy that jumps and slides towards Keen, and can be stood on while it walks.
    /// </summary>
    class GikEntity : GameEnemy
    {
        private const string ANIMATION_WALK = "Walk";
        private const string ANIMATION_JUMP = "Jump";
        private const string ANIMATION_SLIDE = "Slide";
        private const int SPEED = 40;
        private const int SLIDE_SPEED_EASY = 112;
        private const int SLIDE_SPEED = 144;
        private const int JUMP_SPEED_Y = 144;
        private const int JUMP_MINIMUM_DISTANCE_X = 1536;
        private const int JUMP_MAXIMUM_DISTANCE_X_EASY = 4608;
        private const int JUMP_MAXIMUM_DISTANCE_X = 6656;
        private const int JUMP_MAXIMUM_DISTANCE_Y = 4608;
        private const int MINIMUM_WALK_TIME = 15;

        public override bool SuspendWhenOutsideView => false; // He must never go to sleep.

        public GikEntity(ViewManager viewManager, BaseView view)
            : base(viewManager, view, @"data/sprites/gik.txt")
        {
            Behavior = CreateWalkBehavior();
        }

        public bool Rideable => Behavior.BaseAnimationName == ANIMATION_WALK;

        /// <summary>
        /// A direction of 0 means pick one at random. The chosen side is flipped once if it is
        /// blocked, without checking the other side.
        /// </summary>
        private WalkBehavior CreateWalkBehavior(int direction = 0)
        {
            WalkBehavior behavior;

            behavior = new WalkBehavior(this, ANIMATION_WALK);
            if (direction == 0)
                direction = Randomizer.GetRandomSign();
            if (IsObstructed(direction < 0 ? EntityHitboxEdge.Left : EntityHitboxEdge.Right, true, true))
                direction = -direction;
            behavior.Momentum = SPEED * direction;
            behavior.OnUpdate = HandleWalkUpdate;

            return behavior;
        }

        private BehaviorEventResult HandleWalkUpdate()
        {
            // Example on normal difficulty: Keen 3000 units ahead and 1000 above gives 1536 ≤ 3000
            // ≤ 6656 and 1000 ≤ 4608, so it jumps. On Easy the upper X limit is 4608. Keen behind
            // it never triggers a jump.
            if (Behavior.UpdatesRun >= MINIMUM_WALK_TIME &&
                Math.Sign(Behavior.AnimationDirection.X) == Math.Sign(Keen.InternalPosition.X - InternalPosition.X) &&
                Math.Abs(Keen.InternalPosition.Y - InternalPosition.Y) <= JUMP_MAXIMUM_DISTANCE_Y &&
                Math.Abs(Keen.InternalPosition.X - InternalPosition.X) >= JUMP_MINIMUM_DISTANCE_X &&
                Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= (Difficulty == GameDifficulty.Easy ? JUMP_MAXIMUM_DISTANCE_X_EASY : JUMP_MAXIMUM_DISTANCE_X))
            {
                Behavior = CreateJumpBehavior();
                PlaySound("data/sound/gik_jump.ogg");
                return BehaviorEventResult.Terminate;
            }
            return BehaviorEventResult.Continue;
        }

        private MomentumBehavior CreateJumpBehavior()
        {
            // Behavior is still the walk being replaced, so the jump's horizontal sign comes from
            // the walk's facing. The speed is 144, or 112 on Easy, with -144 meaning upward.
            return new MomentumBehavior(this, ANIMATION_JUMP, animationNameDirections: 2)
            {
                PlatformHandling = true,
                Momentum = new Xna.Point((Difficulty == GameDifficulty.Easy ? SLIDE_SPEED_EASY : SLIDE_SPEED) * Math.Sign(Behavior.AnimationDirection.X), -JUMP_SPEED_Y),
                Acceleration = new Xna.Point(0, 8),
                OnHitWall = HandleJumpHitWall,
                OnHitFloor = HandleJumpHitFloor
            };
        }

        private BehaviorEventResult HandleJumpHitWall(int direction)
        {
            MomentumBehavior behavior;
            behavior = (MomentumBehavior)Behavior;
            // A wall mid-jump stops horizontal movement, and the landing handler is swapped so it
            // walks instead of sliding.
            behavior.Momentum.X = 0;
            behavior.OnHitFloor = HandleJumpHitFloorAfterHitWall;
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleJumpHitFloor()
        {
            Behavior = CreateSlideBehavior();
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleJumpHitFloorAfterHitWall()
        {
            Behavior = CreateWalkBehavior();
            return BehaviorEventResult.Terminate;
        }

        private MomentumBehavior CreateSlideBehavior()
        {
            return new MomentumBehavior(this, ANIMATION_SLIDE, animationNameDirections: 2)
            {
                PlatformHandling = true,
                Momentum = new Xna.Point((Difficulty == GameDifficulty.Easy ? SLIDE_SPEED_EASY : SLIDE_SPEED) * Math.Sign(Behavior.AnimationDirection.X), 0),
                Acceleration = new Xna.Point(0, 8),
                OnHitWall = HandleSlideHitWall,
            };
        }

        private BehaviorEventResult HandleSlideHitWall(int direction)
        {
            // On the ground it turns straight into a walk away from the wall.
            if (IsObstructed(EntityHitboxEdge.Bottom, true, true))
            {
                Behavior = CreateWalkBehavior(-direction);
                return BehaviorEventResult.Terminate;
            }
            else
            {
                // In the air it stops moving sideways and starts walking once it lands. That
                // walk's direction is random and only corrected if blocked.
                MomentumBehavior behavior;
                behavior = (MomentumBehavior)Behavior;
                behavior.Momentum.X = 0;
                behavior.OnHitFloor = () =>
                {
                    Behavior = CreateWalkBehavior();
                    return BehaviorEventResult.Terminate;
                };
                return BehaviorEventResult.Continue;
            }
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Check collisions with player, with his raygun and with other entities.
            if (Behavior.BaseAnimationName != ANIMATION_WALK && IsCollidingWith(Keen))
                Keen.Die(forceLevel: KeenDeathForceLevel.None);
            // The result is ignored: shots are absorbed but the Gik is never stunned.
            DestroyAllCollidingKeenShots(true);
            return base.CheckCollisions(isFinalCheck);
        }

        protected override void DoUpdate()
        {
            Xna.Rectangle rectKeenFeet;

            // Keen's feet point touching the Gik's top edge, while it is walking, is what counts
            // as riding.
            rectKeenFeet = Keen.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
            if (Rideable && rectKeenFeet.Intersects(GetEdgeCheckRectangle(EntityHitboxEdge.Top)))
            {
                MomentumBehavior behavior;

                behavior = Keen.Behavior as MomentumBehavior;
                // A rising Keen, one in a MomentumBehavior with negative Y speed, is not carried,
                // so he can jump off.
                if (behavior == null || behavior.Momentum.Y >= 0)
                {
                    Xna.Point originalPosition;
                    Xna.Point positionChange;

                    originalPosition = Position;
                    base.DoUpdate();
                    // Position is in whole units and InternalPosition in 64ths, so the change is
                    // scaled. For example, a 1-unit move right shifts Keen by 64 internal units.
                    positionChange = new Xna.Point((Position.X - originalPosition.X) * 64, (Position.Y - originalPosition.Y) * 64);
                    Keen.InternalPosition = new Xna.Point(Keen.InternalPosition.X + positionChange.X, Keen.InternalPosition.Y + positionChange.Y);
                    // Returning here keeps base.DoUpdate from running a second time.
                    return;
                }
            }
            base.DoUpdate();
        }
    }
}
