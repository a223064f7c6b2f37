/*
 * Moves an entity along a sine wave on each axis independently, relative to its current position,
 * so the motion can combine with other movement. Each update advances the phase by one over the
 * cycle duration and applies the change in sine times amplitude. The rounding error is carried
 * forward so the integer steps add up to the curve. The tick's displacement becomes the animation
 * direction, and OscillationOffset keeps the running total.
 */
using GalaxyReimagined.Entities;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Behaviors
{
    internal class OscillateBehavior(BaseEntity entity, string animationName, int animationDirections = 2) : BaseBehavior(entity)
    {
        /// <summary>
        /// Per axis, updates per full cycle and peak displacement in internal units; either being
        /// zero leaves that axis still.
        /// </summary>
        public Point CycleDuration;
        public Point Amplitude;
        /// <summary>
        /// Fraction of a cycle completed per axis; it is never wrapped, so it keeps growing.
        /// </summary>
        public Vector2 CycleProgress;
        public Vector2 Remainder;
        public Point OscillationOffset;
        private string _BaseAnimationName = animationName;
        private Point _AnimationDirection;
        private int _AnimationDirections = animationDirections;

        public override string BaseAnimationName => _BaseAnimationName;
        public override Point AnimationDirection => _AnimationDirection;
        public override int AnimationDirections => _AnimationDirections;

        public void SetAnimationDirection(int? x, int? y = null)
        {
            if (x != null)
                _AnimationDirection.X = x.Value;
            if (y != null)
                _AnimationDirection.Y = y.Value;
        }

        protected override BehaviorEventResult DoUpdate()
        {
            Point currentPosition = Entity.InternalPosition;
            UpdateAxis(ref currentPosition.X, ref CycleProgress.X, ref Remainder.X, ref OscillationOffset.X, CycleDuration.X, Amplitude.X);
            UpdateAxis(ref currentPosition.Y, ref CycleProgress.Y, ref Remainder.Y, ref OscillationOffset.Y, CycleDuration.Y, Amplitude.Y);
            // The direction is this tick's displacement, overwriting any value given to
            // SetAnimationDirection.
            _AnimationDirection = currentPosition - Entity.InternalPosition;
            // The new position is written directly, with no obstruction check.
            Entity.InternalPosition = currentPosition;
            return BehaviorEventResult.Continue;
        }
        private void UpdateAxis(ref int value, ref float progress, ref float remainder, ref int totalOffset, float cycleDuration, int amplitude)
        {
            if (cycleDuration == 0 || amplitude == 0)
                return;
            float previousPhase = progress * MathF.PI * 2;
            // With duration 4 and amplitude 10 from progress 0, the sine goes 0→1→0→-1→0, so the
            // moves are +10, -10, -10, +10 and the entity is back where it began after four
            // updates.
            progress += 1f / cycleDuration;
            float movementF = (MathF.Sin((progress) * MathF.PI * 2) - MathF.Sin(previousPhase)) * amplitude + remainder;
            int movementI = (int)Math.Round(movementF);
            value += movementI;
            totalOffset += movementI;
            // Carrying the fraction means amplitude 3 over 8 updates first moves 2 (2.12 rounded)
            // and keeps 0.12 for the next tick.
            remainder = movementF - movementI;
        }
    }
}
