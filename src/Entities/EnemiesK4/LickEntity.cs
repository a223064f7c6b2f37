/*
 * Drives a hopping enemy as a chain of behaviors, each built by a Create method and swapped into
 * Behavior from a timer, floor-hit or update callback. Land leads to a flame or bubble attack when
 * Keen is inside a horizontal band, or else to takeoff and a momentum hop that returns to land on
 * the floor. The Submerged flag is set in DoUpdate on first contact with a water boundary. It
 * selects slower movement, smaller jumps, gravity 2 instead of 8, and bubbles instead of flame.
 * Several Create methods read the current Behavior, so they must run before it is replaced.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK4
{
    class LickEntity : GameEnemy
    {
        private const string ANIMATION_TAKEOFF = "Takeoff";
        private const string ANIMATION_LAND = "Land";
        private const string ANIMATION_MOVE = "Move";
        private const string ANIMATION_FLAME_BEGIN = "FlameBegin";
        private const string ANIMATION_FLAME = "Flame";
        private const string ANIMATION_BUBBLE = "Bubble";

        /// <summary>
        /// The underwater values are used whenever Submerged is true. The minimum jump speeds apply
        /// when Keen is horizontally closer than SMALL_BOUNCE_DISTANCE.
        /// </summary>
        private const int MOVEMENT_SPEED_X_UNDERWATER = 64;
        private const int MOVEMENT_SPEED_X = 96;
        private const int JUMP_INITIAL_SPEED_UNDERWATER_MINIMUM = 42;
        private const int JUMP_INITIAL_SPEED_UNDERWATER_MAXIMUM = 72;
        private const int JUMP_INITIAL_SPEED_MINIMUM = 84;
        private const int JUMP_INITIAL_SPEED_MAXIMUM = 144;

        private const int IDLE_TIME = 6;

        /// <summary>
        /// Half-width of the band around Position.X that HandleTimerLand checks for Keen, so the
        /// band is 40 wide on land and 24 wide underwater.
        /// </summary>
        private const int FLAME_DETECT_DISTANCE = 20;
        private const int FLAME_TIME = 24;

        private const int SMALL_BOUNCE_DISTANCE = 40;

        private const int BUBBLE_DETECT_DISTANCE = 12;
        private static readonly Point BUBBLE_OFFSET = new(2, -4);
        /// <summary>
        /// HandleBubbleUpdate spawns a bubble whenever UpdatesRun % 7 == 1, that is on updates 1,
        /// 8, 15, 22 and so on.
        /// </summary>
        private const int BUBBLE_RELEASE_TIME = 7;
        private const string BUBBLE_ANIMATION_PREFIX = "Small";
        /// <summary>
        /// The bubble's animation name is the prefix plus a random index drawn from 0 to
        /// BUBBLE_ANIMATION_SUFFIXES - 1.
        /// </summary>
        private const int BUBBLE_ANIMATION_SUFFIXES = 4;
        /// <summary>
        /// A bubble starts at 32 in the facing direction and loses 1 per update until its magnitude
        /// is 8. It rises at a constant 64.
        /// </summary>
        private const int BUBBLE_INITIAL_MOMENTUM_X = 32;
        private const int BUBBLE_TARGET_MOMENTUM_X = 8;
        private const int BUBBLE_MOMENTUM_Y = 64;

        public bool Submerged;

        public override bool TreatWaterAsSolid => false;
        public override Point? StunStarsOffset => new(0, -896);

        public LickEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/lick.txt")
        {
            Behavior = CreateLandBehavior();
        }

        private IdleBehavior CreateLandBehavior()
        {
            IdleBehavior behavior = new(this, ANIMATION_LAND, 2);
            // Keeps the facing of the previous behavior: a hop's last nonzero X momentum,
            // otherwise its animation direction. When Behavior is still null, as in the
            // constructor, it falls back to 1.
            behavior.SetAnimationDirection(new Point((Behavior as MomentumBehavior)?.LastNonZeroMomentumIndividual.X ?? Behavior?.AnimationDirection.X ?? 1, 0));
            behavior.TimerDuration = IDLE_TIME;
            behavior.OnTimer = HandleTimerLand;

            return behavior;
        }

        protected override void DoUpdate()
        {
            base.DoUpdate();

            // Scans all siblings each update until the first overlap with any water boundary
            // entity.
            if (!Submerged && Parent.Children.Any(c => c is WaterBoundaryEntity water && IsCollidingWith(water)))
            {
                Submerged = true;
                // A hop started above water still carries land gravity 8. It is cut to the
                // underwater 2 on entry, while hops created later already start with 2.
                if (Behavior is MomentumBehavior mb && mb.Acceleration.Y == 8)
                {
                    mb.Acceleration.Y = 2;
                }
            }
        }

        private BehaviorEventResult HandleTimerLand()
        {
            int detectDistance = Submerged ? BUBBLE_DETECT_DISTANCE : FLAME_DETECT_DISTANCE;
            // Spans detectDistance on either side of Position.X at the height of the own hitbox.
            // For example, at X 100 on land it covers 80 to 120.
            Rectangle detectRectangle = new(Position.X - detectDistance, AbsoluteCollisionRectangle.Y, detectDistance * 2, AbsoluteCollisionRectangle.Height);
            if (detectRectangle.Intersects(Keen.AbsoluteCollisionRectangle))
            {
                PlaySound("data/sound/lick_flame.ogg");
                if (Submerged)
                {
                    Behavior = CreateBubbleBehavior();
                }
                else
                {
                    Behavior = CreatePrepareFlameBehavior();
                }
            }
            else
            {
                // With Keen out of range, the enemy hops toward him instead.
                Behavior = CreateTakeoffBehavior();
            }

            return BehaviorEventResult.Terminate;
        }

        private IdleBehavior CreatePrepareFlameBehavior()
        {
            IdleBehavior behavior = new(this, ANIMATION_FLAME_BEGIN, 2);
            // Faces Keen; when both share the same X, the sign is 0 and it defaults to facing
            // right.
            int keenDirection = System.Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            if (keenDirection == 0) keenDirection = 1;
            behavior.SetAnimationDirection(new Point(keenDirection, 0));
            behavior.TimerDuration = IDLE_TIME;
            behavior.OnTimer = () =>
            {
                Behavior = CreateFlameBehavior();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private IdleBehavior CreateFlameBehavior()
        {
            IdleBehavior behavior = new(this, ANIMATION_FLAME, 2);
            // Behavior here is still the FlameBegin behavior, so the flame keeps the direction
            // chosen toward Keen.
            behavior.SetAnimationDirection(Behavior.AnimationDirection);
            behavior.TimerDuration = FLAME_TIME;
            behavior.OnTimer = () =>
            {
                Behavior = CreateLandBehavior();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private IdleBehavior CreateBubbleBehavior()
        {
            IdleBehavior behavior = new(this, ANIMATION_BUBBLE, 2);
            // Keeps the facing of the land behavior being replaced, which is also the side the
            // bubbles leave from.
            behavior.SetAnimationDirection(Behavior.AnimationDirection);
            // The bubble attack lasts 30 updates, then the cycle returns to land.
            behavior.TimerDuration = 30;
            behavior.OnTimer = () =>
            {
                Behavior = CreateLandBehavior();
                return BehaviorEventResult.Terminate;
            };

            behavior.OnUpdate = HandleBubbleUpdate;

            return behavior;
        }

        private BehaviorEventResult HandleBubbleUpdate()
        {
            if (Behavior.UpdatesRun % BUBBLE_RELEASE_TIME == 1)
            {
                DecorationEntity bubble = new(ViewManager, View, "data/sprites/bubble.txt");
                // The X offset is mirrored by facing, so bubbles appear 2 units ahead and 4 units
                // up.
                bubble.InternalPosition = InternalPosition + new Point(BUBBLE_OFFSET.X * System.Math.Sign(Behavior.AnimationDirection.X), BUBBLE_OFFSET.Y);
                bubble.SetSuspendWhenOutsideView(false);
                bubble.SetRenderPriority(30);

                // The bubble's own momentum behavior is built with 0 as its third argument, and
                // its speed changes only through this OnUpdate.
                MomentumBehavior mb = new(bubble, BUBBLE_ANIMATION_PREFIX + Randomizer.GetRandomValue(0, BUBBLE_ANIMATION_SUFFIXES - 1), 0);
                mb.Momentum.X = BUBBLE_INITIAL_MOMENTUM_X * System.Math.Sign(Behavior.AnimationDirection.X);
                mb.Momentum.Y = -BUBBLE_MOMENTUM_Y;
                mb.OnUpdate = () =>
                {
                    // Decays by 1 per update, so a bubble launched at 32 reaches 8 after 24
                    // updates and then drifts at that speed.
                    if (System.Math.Abs(mb.Momentum.X) > BUBBLE_TARGET_MOMENTUM_X) mb.Momentum.X -= System.Math.Sign(mb.Momentum.X);
                    // A bubble is removed once its Y drops below 0 or it overlaps any water
                    // boundary entity.
                    if (bubble.InternalPosition.Y < 0) bubble.Remove = true;

                    if (Parent.Children.Any(e => e is WaterBoundaryEntity water && bubble.IsCollidingWith(water)))
                    {
                        bubble.Remove = true;
                    }

                    if (bubble.Remove) return BehaviorEventResult.Terminate;
                    return BehaviorEventResult.Continue;
                };
                // Any ceiling, floor or wall hit also removes the bubble.
                mb.OnHitCeiling = () =>
                {
                    bubble.Remove = true;
                    return BehaviorEventResult.Terminate;
                };
                mb.OnHitFloor = () =>
                {
                    bubble.Remove = true;
                    return BehaviorEventResult.Terminate;
                };
                mb.OnHitWall = _ =>
                {
                    bubble.Remove = true;
                    return BehaviorEventResult.Terminate;
                };

                bubble.Behavior = mb;

                PlaySound("data/sound/bubbles.ogg");
                // The bubble joins the same parent as the enemy, which is also where the water
                // check above searches.
                bubble.SetParent(Parent);
            }

            return BehaviorEventResult.Continue;
        }

        private IdleBehavior CreateTakeoffBehavior()
        {
            IdleBehavior behavior = new(this, ANIMATION_TAKEOFF, 2);
            int keenDirection = System.Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
            if (keenDirection == 0) keenDirection = 1;
            behavior.SetAnimationDirection(new Point(keenDirection, 0));
            behavior.TimerDuration = IDLE_TIME;
            behavior.OnTimer = () =>
            {
                Behavior = CreateMoveBehavior();
                return BehaviorEventResult.Terminate;
            };

            return behavior;
        }

        private MomentumBehavior CreateMoveBehavior()
        {
            MomentumBehavior behavior = new(this, ANIMATION_MOVE, 8);
            behavior.PlatformHandling = true;
            behavior.VerticalTolerance = AxisTolerance.Fallback;
            behavior.HorizontalTolerance = AxisTolerance.Fallback;
            behavior.MinMomentumX = Submerged ? -MOVEMENT_SPEED_X_UNDERWATER : -MOVEMENT_SPEED_X;
            behavior.MaxMomentumX = Submerged ? MOVEMENT_SPEED_X_UNDERWATER : MOVEMENT_SPEED_X;
            // Horizontal speed is given only if the bottom edge is obstructed when the hop starts;
            // otherwise the hop goes straight up.
            behavior.Momentum.X = IsObstructed(EntityHitboxEdge.Bottom, true, true) ? (Submerged ? MOVEMENT_SPEED_X_UNDERWATER : MOVEMENT_SPEED_X) * System.Math.Sign(Behavior.AnimationDirection.X) : 0;
            // Launch speed is negative, meaning upward. On land, Keen 30 away gives -84 and Keen
            // 50 away gives -144; underwater these become -42 and -72.
            behavior.Momentum.Y = -(Submerged
                ? (System.Math.Abs(Keen.Position.X - Position.X) < SMALL_BOUNCE_DISTANCE ? JUMP_INITIAL_SPEED_UNDERWATER_MINIMUM : JUMP_INITIAL_SPEED_UNDERWATER_MAXIMUM)
                : (System.Math.Abs(Keen.Position.X - Position.X) < SMALL_BOUNCE_DISTANCE ? JUMP_INITIAL_SPEED_MINIMUM : JUMP_INITIAL_SPEED_MAXIMUM));
            // X acceleration starts equal to the launch X momentum, and HandleUpdateMove zeroes it
            // once the hop stops rising.
            behavior.Acceleration = new(behavior.Momentum.X, Submerged ? 2 : 8);
            behavior.OnHitFloor = () =>
            {
                Behavior = CreateLandBehavior();
                return BehaviorEventResult.Terminate;
            };
            behavior.OnUpdate = HandleUpdateMove;

            return behavior;
        }

        private BehaviorEventResult HandleUpdateMove()
        {
            MomentumBehavior behavior = (MomentumBehavior)Behavior;
            // A hop that began at land speed loses 1 per update once submerged, so 96 falls to 64
            // after 32 updates.
            if (Submerged && System.Math.Abs(behavior.Momentum.X) > MOVEMENT_SPEED_X_UNDERWATER)
            {
                behavior.Momentum.X -= System.Math.Sign(behavior.Momentum.X);
            }

            if (behavior.Momentum.Y >= 0)
            {
                behavior.Acceleration.X = 0;
            }

            return BehaviorEventResult.Continue;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Contact kills Keen only during the flame or bubble animations, and this check runs
            // even while stunned.
            if (Behavior.BaseAnimationName == ANIMATION_FLAME || Behavior.BaseAnimationName == ANIMATION_BUBBLE)
            {
                if (IsCollidingWith(Keen))
                {
                    Keen.Die();
                }
            }

            // A shot stuns the enemy only if it isn't already stunned. Terminate then skips the
            // base checks for this call.
            if (!Stunned && DestroyAllCollidingKeenShots())
            {
                Stun();
                return BehaviorEventResult.Terminate;
            }

            return base.CheckCollisions(isFinalCheck);
        }
    }
}
