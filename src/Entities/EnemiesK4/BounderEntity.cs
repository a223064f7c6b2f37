/*
 * A bouncing enemy that hops off each floor under gravity and reverses its horizontal speed on
 * walls. Each landing picks a horizontal factor of -1, 0 or 1, multiplied by 96. The factor comes
 * from Keen's horizontal distance, or from a random roll when Keen is far; _LastDirection forces a
 * straight hop after a sideways one. Collisions push Keen sideways out of the body, and the update
 * carries Keen along while Keen stands on top. _DisablePush is set when Keen overlaps too deeply
 * and is cleared on the next landing.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK4 {
    class BounderEntity : GameEnemy {
        private const string ANIMATION_MOVE = "Move";

        private const int BOUNCE_SPEED = 192;
        private const int HORIZONTAL_SPEED = 96;

        /// <summary>
        /// Horizontal distances in internal units. Under 192 the bounder hops straight; from 192 up
        /// to 767 it hops toward Keen.
        /// </summary>
        private const int AFFECT_DIRECTION_RANGE = 768;
        private const int NEUTRAL_DIRECTION_RANGE = 192;

        private int _LastDirection;
        private bool _DisablePush;

        public BounderEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/bounder.txt") {
            var behavior = new MomentumBehavior(this, ANIMATION_MOVE, 8);
            behavior.PlatformHandling = true;

            // Only a bounder that starts on ground gets an initial upward kick; one in the air
            // falls first.
            if (IsObstructed(EntityHitboxEdge.Bottom, true, true)) {
                behavior.Momentum.Y = -BOUNCE_SPEED;
            }
            // A constant downward pull that turns each -192 kick into an arc.
            behavior.Acceleration.Y = Globals.TileSize / 8;
            behavior.OnHitWall = HandleHitWall;
            behavior.OnHitFloor = HandleHitFloor;
            behavior.HorizontalTolerance = AxisTolerance.Fallback;
            behavior.VerticalTolerance = AxisTolerance.MustBeExact;
            Behavior = behavior;
        }

        private BehaviorEventResult HandleHitWall(int direction) {
            var behavior = (MomentumBehavior)Behavior;
            // Mirrors the horizontal speed, so the bounder travels back the way it came.
            behavior.Momentum.X = -behavior.Momentum.X;
            return BehaviorEventResult.Continue;
        }

        private BehaviorEventResult HandleHitFloor() {
            var behavior = (MomentumBehavior)Behavior;

            _DisablePush = false;

            int direction;
            var distanceX = Keen.InternalPosition.X - InternalPosition.X;

            // For example, a distanceX of 500 gives direction 1 and momentum (96, -192), while a
            // distanceX of -100 gives 0 and a straight hop.
            if (Math.Abs(distanceX) < AFFECT_DIRECTION_RANGE) {
                if (Math.Abs(distanceX) < NEUTRAL_DIRECTION_RANGE) {
                    direction = 0;
                }
                else {
                    direction = Math.Sign(distanceX);
                }
            }
            else {
                // Keen is at least 768 units away here. After any sideways hop the next hop is
                // straight; otherwise a roll picks the direction.
                if (_LastDirection != 0) {
                    direction = 0;
                }
                else {
                    direction = Randomizer.GetRandomValue(-1, 3);

                    // A roll of 2 maps to a straight hop and a roll of 3 to a hop toward Keen; any
                    // other roll is used as the direction itself.
                    if (direction == 2) {
                        direction = 0;
                    }

                    if (direction == 3) {
                        direction = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
                    }
                }
            }

            _LastDirection = direction;
            behavior.Momentum = new Point(direction * HORIZONTAL_SPEED, -BOUNCE_SPEED);
            PlaySound("data/sound/enemy_bounce.ogg");

            return BehaviorEventResult.Terminate;
        }

        public override Point? StunStarsOffset => new Point(-1 * Globals.TileSize, -16 * Globals.TileSize);

        #region Collisions
        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
            if (Stunned) return BehaviorEventResult.Continue;

            if (Keen.GetRidingBaseEntity() != this && !_DisablePush && (Keen.ApplyClipping)) {
                // Overlapping both of Keen's side edges means Keen sits inside the bounder
                // horizontally. If Keen's top edge also overlaps, pushing is switched off until
                // the next landing.
                if (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left)) &&
                        AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right))) {
                    if (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Top))) {
                        _DisablePush = true;
                    }
                }
                else {
                    // Pushes Keen one TileSize step at a time until that side clears the bounder
                    // or Keen is obstructed on the side it is being pushed toward.
                    while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left)) && !Keen.IsObstructed(EntityHitboxEdge.Right, true, true)) {
                        Keen.InternalPosition = new Point(Keen.InternalPosition.X + Globals.TileSize, Keen.InternalPosition.Y);
                    }

                    while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right)) && !Keen.IsObstructed(EntityHitboxEdge.Left, true, true)) {
                        Keen.InternalPosition = new Point(Keen.InternalPosition.X - Globals.TileSize, Keen.InternalPosition.Y);
                    }
                }
            }

            if (DestroyAllCollidingKeenShots(true)) {
                Stun(0);
                return BehaviorEventResult.Terminate;
            }

            return BehaviorEventResult.Continue;
        }

        protected override void DoUpdate() {
            // Keen's bottom point touching the top edge while Keen is not moving upward counts as
            // standing on the bounder.
            if (Keen.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Intersects(GetEdgeCheckRectangle(EntityHitboxEdge.Top)) &&
                    (!(Keen.Behavior is MomentumBehavior behavior) || behavior.Momentum.Y >= 0)) {
                var oldPosition = Position;
                base.DoUpdate();

                // The position change from the base update is multiplied by TileSize so Keen moves
                // in internal units. For example, a rise of 1 position unit moves Keen's Y by
                // -TileSize.
                var deltaPosition = new Point((Position.X - oldPosition.X) * Globals.TileSize, (Position.Y - oldPosition.Y) * Globals.TileSize);
                Keen.InternalPosition = new Point(Keen.InternalPosition.X + deltaPosition.X, Keen.InternalPosition.Y + deltaPosition.Y);
            }
            else {
                base.DoUpdate();
            }
        }
        #endregion
    }
}
