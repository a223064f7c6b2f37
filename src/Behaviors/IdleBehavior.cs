/*
 * Holds an entity in place with a fixed animation whose direction and frame are set from outside,
 * and reports loss of footing. Each update asks the entity whether its bottom edge is obstructed.
 * When nothing is below and OnNoGround is set, it returns that callback's result.
 */
using GalaxyReimagined.Entities;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Behaviors
{
    internal class IdleBehavior : BaseBehavior
    {
        public override int AnimationFrame => _FrameIndex;
        public override string BaseAnimationName => _AnimationName;
        public override int AnimationDirections => _AnimationDirections;
        public override Point AnimationDirection => _AnimationDirection;
        private readonly string _AnimationName;
        private readonly int _AnimationDirections;
        /// <summary>
        /// -1 is the floor SetFrameIndex clamps to and matches the base AnimationFrame value;
        /// larger indices pass straight through to AnimationFrame.
        /// </summary>
        private int _FrameIndex = -1;
        public Func<BehaviorEventResult>? OnNoGround = null;
        private Point _AnimationDirection;


        public IdleBehavior(BaseEntity entity, string animationName, int animationDirections = 2)
            : base(entity)
        {
            _AnimationName = animationName;
            _AnimationDirections = animationDirections;
        }
        public void SetAnimationDirection(Point newDirection) => _AnimationDirection = newDirection;
        public void SetFrameIndex(int index) => _FrameIndex = Math.Max(-1, index);

        /// <summary>
        /// Only the frame index carries over; the animation direction stays as set on this
        /// instance.
        /// </summary>
        public override void CopyParamsFrom(BaseBehavior source)
        {
            base.CopyParamsFrom(source);
            if (source is IdleBehavior idle)
            {
                _FrameIndex = idle._FrameIndex;
            }
        }
        public override void CopyEventsFrom(BaseBehavior source)
        {
            base.CopyEventsFrom(source);
            if (source is IdleBehavior idle)
            {
                OnNoGround = idle.OnNoGround;
            }
        }

        protected override BehaviorEventResult DoUpdate()
        {
            // Both flags are passed as true, in the slots where MomentumBehavior passes
            // SlopeHandling and PlatformHandling, so both count as ground here.
            if (OnNoGround != null && !Entity.IsObstructed(EntityHitboxEdge.Bottom, true, true))
                return OnNoGround();
            else
                return BehaviorEventResult.Continue;
        }
    }
}
