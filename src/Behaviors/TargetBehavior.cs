/*
 * Moves an entity toward Target in a straight line at Speed internal units per update. When a move
 * would reach or pass the target on either axis, the entity is snapped onto it and OnReachTarget
 * runs. If that callback moves the target elsewhere, the leftover share of the move is spent
 * heading to the new target in the same update. The last non-zero step sets the animation
 * direction.
 */
using GalaxyReimagined.Entities;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Behaviors
{
    internal class TargetBehavior : BaseBehavior
    {
        public Point Target;
        public int Speed;
        private string _AnimationName;
        private int _AnimationDirections;
        private Point _AnimationDirection;
        public Func<BehaviorEventResult>? OnReachTarget;

        public override string BaseAnimationName => _AnimationName;
        public override int AnimationDirections => _AnimationDirections;
        public override Point AnimationDirection => _AnimationDirection;

        public TargetBehavior(BaseEntity entity, string animationName, int directions = 2)
            : base(entity)
        {
            _AnimationName = animationName;
            _AnimationDirections = directions;
        }

        protected override BehaviorEventResult DoUpdate()
        {
            float nextMovementScale;
            // Already on the target at the start: with no callback the entity stays put, and a
            // callback that neither stops the update nor moves Target or the entity also ends it
            // here.
            if (Entity.InternalPosition == Target)
            {
                if (OnReachTarget == null)
                    return BehaviorEventResult.Continue;
                var result = OnReachTarget();
                if (result != BehaviorEventResult.Continue || Entity.InternalPosition == Target)
                    return result;
            }

            for (var movementScale = 1f; movementScale > 0; movementScale = nextMovementScale)
            {
                Vector2 movement = (Target - Entity.InternalPosition).ToVector2();
                movement.Normalize();
                movement *= Speed * movementScale;
                Point movementPoint = new Point((int)Math.Round(movement.X), (int)Math.Round(movement.Y));
                // A step that rounds to nothing: on the first pass the entity moves one unit per
                // axis toward the target so it cannot stall, and on later passes the remaining
                // movement is dropped.
                if (movementPoint.X == 0 && movementPoint.Y == 0)
                {
                    if (movementScale == 1)
                    {
                        movementPoint = Target - Entity.InternalPosition;
                        movementPoint = new Point(Math.Sign(movementPoint.X), Math.Sign(movementPoint.Y));
                    }
                    else
                    {
                        nextMovementScale = 0;
                    }
                }
                // Zero steps keep the previous direction, so an entity that has arrived keeps
                // facing the way it came.
                if (movementPoint.X != 0 || movementPoint.Y != 0)
                    _AnimationDirection = movementPoint;
                // A sign change on either axis, including landing exactly on zero, means this step
                // reaches or passes the target.
                if (Math.Sign(Target.X - Entity.InternalPosition.X) != Math.Sign(Target.X - (Entity.InternalPosition.X + movementPoint.X)) || Math.Sign(Target.Y - Entity.InternalPosition.Y) != Math.Sign(Target.Y - (Entity.InternalPosition.Y + movementPoint.Y)))
                {
                    // Leftover share of the move: Speed 10 with the target 4 units right gives 1 ×
                    // (1 − 4/10) = 0.6, so a retargeted entity moves another 6 units this update.
                    nextMovementScale = movementScale * (1 - (Target.X - Entity.InternalPosition.X != 0 ? (Target.X - Entity.InternalPosition.X) / movement.X : (Target.Y - Entity.InternalPosition.Y) / movement.Y));
                    Entity.InternalPosition = Target;
                    if (OnReachTarget != null)
                    {
                        var result = OnReachTarget();
                        if (result != BehaviorEventResult.Continue)
                            return result;
                    }
                    // Stops if the callback left the target where the entity now is; otherwise the
                    // loop repeats with the leftover scale.
                    if (Entity.InternalPosition == Target)
                        break;
                }
                else
                {
                    // An ordinary step that stays short of the target ends the loop.
                    Entity.InternalPosition += movementPoint;
                    nextMovementScale = 0;
                }
            }
            return BehaviorEventResult.Continue;
        }
    }
}
