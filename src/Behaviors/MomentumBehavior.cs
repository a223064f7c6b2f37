/*
 * Moves an entity by a velocity in internal position units. Each update the velocity is changed by
 * an acceleration that can be held back per axis, then clamped to per-axis limits. Move walks
 * toward the new position in pieces that never cross a pixel boundary. Each crossing goes through
 * HandlePixelTransitionStep, which asks the entity about obstruction and routes hits to OnHitWall,
 * OnHitCeiling or OnHitFloor. The default hit handlers zero the blocked axis of Momentum, and Move
 * then drops that axis from its target, which is how collisions stop motion. The last non-zero
 * momentum is remembered so the animation keeps facing the way the entity last moved.
 */
using GalaxyReimagined.Entities;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Behaviors
{
    internal class MomentumBehavior : BaseBehavior
    {
        public override Point CombinedFallbackDirection => LastNonZeroMomentumCombined;
        public override Point IndividualFallbackDirection => LastNonZeroMomentumIndividual;
        public override int AnimationDirections => _AnimationNameDirections;
        public override string BaseAnimationName => _AnimationName;
        /// <summary>
        /// With fewer than four directions only X matters, and a stopped entity keeps the last
        /// non-zero X. Otherwise a full stop falls back to the last combined momentum, so (0,0)
        /// after moving (3,-5) still reports (3,-5).
        /// </summary>
        public override Point AnimationDirection
        {
            get
            {
                if (_AnimationNameDirections < 4)
                {
                    return new Point(Momentum.X != 0 ? Momentum.X : LastNonZeroMomentumIndividual.X, 0);
                }
                return (Momentum.X == 0 && Momentum.Y == 0) ? LastNonZeroMomentumCombined : Momentum;
            }
        }
        /// <summary>
        /// An explicit frame from SetAnimationFrameIndex wins. Otherwise a stationary entity with
        /// AnimateWhenIdle off is pinned to frame 0, and any other case returns the base value.
        /// </summary>
        public override int AnimationFrame
        {
            get
            {
                if (_AnimationFrame < 0)
                {
                    if (!AnimateWhenIdle && Momentum.X == 0 && Momentum.Y == 0)
                        return 0;
                    return base.AnimationFrame;
                }
                return _AnimationFrame;
            }
        }

        public const int GRAVITY_FACTOR = 8;
        public const int UNDERWATER_GRAVITY_FACTOR = 2;

        public Point Momentum;
        public Point Acceleration;
        /// <summary>
        /// Per-axis number of updates to wait before Acceleration applies on that axis; each
        /// waiting update decrements it, so a delay of 2 applies acceleration from the third update
        /// on.
        /// </summary>
        public Point AccelerationDelay;
        public bool PlatformHandling;
        public bool SlopeHandling = true;
        /// <summary>
        /// Both fallbacks start at (1,1), so an entity that has never moved faces right and down.
        /// </summary>
        public Point LastNonZeroMomentumCombined = new Point(1, 1);
        public Point LastNonZeroMomentumIndividual = new Point(1, 1);
        /// <summary>
        /// Bounds applied to Momentum every update; Math.Clamp throws if a minimum exceeds its
        /// maximum.
        /// </summary>
        public int MinMomentumX = -320;
        public int MaxMomentumX = 320;
        public int MinMomentumY = -320;
        public int MaxMomentumY = 320;
        public bool AnimateWhenIdle = true;
        private int _AnimationFrame = -1;
        private readonly string _AnimationName;
        private readonly int _AnimationNameDirections;
        /// <summary>
        /// OnHitWall receives the horizontal sign of the blocked move, -1 for left and 1 for right.
        /// </summary>
        public Func<int, BehaviorEventResult>? OnHitWall;
        public Func<BehaviorEventResult>? OnHitCeiling;
        public Func<BehaviorEventResult>? OnHitFloor;

        public MomentumBehavior(BaseEntity entity, string animationName, int animationNameDirections = 2)
            : base(entity)
        {
            _AnimationName = animationName;
            _AnimationNameDirections = animationNameDirections;
            // By default each hit zeroes the momentum on the blocked axis, which is what lets Move
            // stop on that axis.
            OnHitWall = CancelHorizontalMomentum;
            OnHitCeiling = CancelVerticalMomentum;
            OnHitFloor = CancelVerticalMomentum;
        }

        public void SetAnimationFrameIndex(int value) => _AnimationFrame = value;

        public override void CopyParamsFrom(BaseBehavior source)
        {
            base.CopyParamsFrom(source);
            if (source is MomentumBehavior momentum)
            {
                Momentum = momentum.Momentum;
                Acceleration = momentum.Acceleration;
                AccelerationDelay = momentum.AccelerationDelay;
                PlatformHandling = momentum.PlatformHandling;
                SlopeHandling = momentum.SlopeHandling;
                LastNonZeroMomentumCombined = momentum.LastNonZeroMomentumCombined;
                LastNonZeroMomentumIndividual = momentum.LastNonZeroMomentumIndividual;
                MinMomentumX = momentum.MinMomentumX;
                MaxMomentumX = momentum.MaxMomentumX;
                MinMomentumY = momentum.MinMomentumY;
                MaxMomentumY = momentum.MaxMomentumY;
            }
        }
        public override void CopyEventsFrom(BaseBehavior source)
        {
            base.CopyEventsFrom(source);
            if (source is MomentumBehavior momentum)
            {
                OnHitWall = momentum.OnHitWall;
                OnHitCeiling = momentum.OnHitCeiling;
                OnHitFloor = momentum.OnHitFloor;
            }
        }

        protected override BehaviorEventResult DoUpdate()
        {
            // Recording before acceleration keeps the facing when this update's acceleration
            // brings momentum to zero: Momentum (5,0) with Acceleration (-5,0) stores 5 here and
            // only then becomes 0.
            if (Momentum.X != 0)
                LastNonZeroMomentumIndividual.X = Momentum.X;
            if (Momentum.Y != 0)
                LastNonZeroMomentumIndividual.Y = Momentum.Y;
            if (Momentum.X != 0 || Momentum.Y != 0)
                LastNonZeroMomentumCombined = Momentum;

            if (AccelerationDelay.X <= 0)
            {
                Momentum.X += Acceleration.X;
            }
            else
            {
                AccelerationDelay.X--;
            }
            if (AccelerationDelay.Y <= 0)
            {
                Momentum.Y += Acceleration.Y;
            }
            else
            {
                AccelerationDelay.Y--;
            }

            Momentum.X = Math.Clamp(Momentum.X, MinMomentumX, MaxMomentumX);
            Momentum.Y = Math.Clamp(Momentum.Y, MinMomentumY, MaxMomentumY);

            BehaviorEventResult result = Move();

            // Recorded again after Move because hit callbacks may have changed Momentum.
            if (Momentum.X != 0)
                LastNonZeroMomentumIndividual.X = Momentum.X;
            if (Momentum.Y != 0)
                LastNonZeroMomentumIndividual.Y = Momentum.Y;
            if (Momentum.X != 0 || Momentum.Y != 0)
                LastNonZeroMomentumCombined = Momentum;
            return result;
        }

        /// <summary>
        /// Advances InternalPosition until it equals the starting position plus Momentum. A hit
        /// callback result other than Continue is returned at once, leaving the entity where it
        /// stopped.
        /// </summary>
        private BehaviorEventResult Move()
        {
            Point targetInternalPosition = Entity.InternalPosition + Momentum;

            while (Entity.InternalPosition != targetInternalPosition)
            {
                // Offsets within the current pixel; ModuloPositive keeps them non-negative for
                // negative coordinates.
                int xMod = Utils.ModuloPositive(Entity.InternalPosition.X, BaseEntity.POSITION_FACTOR);
                int yMod = Utils.ModuloPositive(Entity.InternalPosition.Y, BaseEntity.POSITION_FACTOR);
                Point diff = targetInternalPosition - Entity.InternalPosition;
                BehaviorEventResult result;
                // Sitting on a pixel edge and heading across it means the next unit enters a new
                // pixel, so it goes through the obstruction check. X edges are tested before Y, so
                // a diagonal move crosses a corner in two separate steps.
                if (xMod == 0 && diff.X < 0)
                {
                    result = HandlePixelTransitionStep(EntityHitboxEdge.Left);
                    if (result != BehaviorEventResult.Continue)
                        return result;
                }
                else if (xMod == 63 && diff.X > 0)
                {
                    result = HandlePixelTransitionStep(EntityHitboxEdge.Right);
                    if (result != BehaviorEventResult.Continue)
                        return result;
                }
                else if (yMod == 0 && diff.Y < 0)
                {
                    result = HandlePixelTransitionStep(EntityHitboxEdge.Top);
                    if (result != BehaviorEventResult.Continue)
                        return result;
                }
                else if (yMod == 63 && diff.Y > 0)
                {
                    result = HandlePixelTransitionStep(EntityHitboxEdge.Bottom);
                    if (result != BehaviorEventResult.Continue)
                        return result;
                }
                else
                {
                    // Otherwise the entity moves freely inside the current pixel. Each axis goes
                    // its remaining distance or up to the last offset before the edge, whichever
                    // is smaller. Moving left from offset 10 with 100 to go moves 10, landing on
                    // offset 0 for the crossing on the next loop.
                    Point shortenedDiff = diff;
                    int xDistance = Math.Min(Math.Abs(diff.X), Math.Sign(diff.X) < 0 ? xMod : (BaseEntity.POSITION_FACTOR - xMod - 1));
                    int yDistance = Math.Min(Math.Abs(diff.Y), Math.Sign(diff.Y) < 0 ? yMod : (BaseEntity.POSITION_FACTOR - yMod - 1));
                    if (diff.X == 0)
                    {
                        shortenedDiff.Y = yDistance * Math.Sign(diff.Y);
                    }
                    else if (diff.Y == 0)
                    {
                        shortenedDiff.X = xDistance * Math.Sign(diff.X);
                    }
                    else
                    {
                        // Diagonal moves keep the heading and stop at whichever axis limit comes
                        // first: diff (30,-40) with xDistance 20 and yDistance 5 scales the unit
                        // vector (0.6,-0.8) by min(33.3, 6.25), giving (3.75,-5), which rounds to
                        // (4,-5).
                        Vector2 normalized = diff.ToVector2();
                        normalized.Normalize();
                        float distanceScale = Math.Min(Math.Abs(xDistance / normalized.X), Math.Abs(yDistance / normalized.Y));
                        normalized *= distanceScale;
                        shortenedDiff = new Point((int)Math.Round(normalized.X), (int)Math.Round(normalized.Y));
                        // If rounding leaves no movement, one unit per axis is taken so the loop
                        // still makes progress.
                        if (shortenedDiff.X == 0 && shortenedDiff.Y == 0)
                            shortenedDiff = new Point(Math.Sign(diff.X), Math.Sign(diff.Y));
                    }
                    Entity.InternalPosition += shortenedDiff;
                }
                // Once a hit callback has zeroed an axis of Momentum, the target on that axis
                // moves to the current position. The loop then stops chasing that axis instead of
                // pressing into the obstruction.
                if (Momentum.X == 0)
                    targetInternalPosition.X = Entity.InternalPosition.X;
                if (Momentum.Y == 0)
                    targetInternalPosition.Y = Entity.InternalPosition.Y;
            }
            return BehaviorEventResult.Continue;
        }
        /// <summary>
        /// Moves the entity one unit across a pixel boundary on one of the four edges; any other
        /// EntityHitboxEdge value throws ArgumentException.
        /// </summary>
        private BehaviorEventResult HandlePixelTransitionStep(EntityHitboxEdge direction)
        {
            var solidityMap = Entity.SolidityMap;
            var calculatedDirection = direction switch
            {
                EntityHitboxEdge.Left => new Point(-1, 0),
                EntityHitboxEdge.Top => new Point(0, -1),
                EntityHitboxEdge.Right => new Point(1, 0),
                EntityHitboxEdge.Bottom => new Point(0, +1),
                _ => throw new ArgumentException()
            };
            // Without a solidity map there is nothing to collide with, so the step is taken
            // unconditionally.
            if (solidityMap == null)
            {
                Entity.InternalPosition += calculatedDirection;
            }
            else
            {
                if (Entity.IsObstructed(direction, SlopeHandling, PlatformHandling))
                {
                    if (calculatedDirection.X != 0 && OnHitWall != null)
                    {
                        var result = OnHitWall(calculatedDirection.X);
                        if (result != BehaviorEventResult.Continue)
                            return result;
                    }
                    else if (calculatedDirection.Y < 0 && OnHitCeiling != null)
                    {
                        var result = OnHitCeiling();
                        if (result != BehaviorEventResult.Continue)
                            return result;
                    }
                    else if (calculatedDirection.Y > 0 && OnHitFloor != null)
                    {
                        var result = OnHitFloor();
                        if (result != BehaviorEventResult.Continue)
                            return result;
                    }
                }
                // The unit step is taken only on axes whose momentum is still non-zero. A callback
                // that cleared momentum keeps the entity out of the obstructed pixel; one that
                // left it set lets the entity step in.
                if (Momentum.X == 0)
                    calculatedDirection.X = 0;
                if (Momentum.Y == 0)
                    calculatedDirection.Y = 0;
                Entity.InternalPosition += calculatedDirection;
                // After a downward step while falling, OnHitFloor also fires when the bottom is
                // obstructed only with the platform flag on. Landing on support that exists only
                // under that flag is reported as soon as the entity reaches it.
                if (PlatformHandling && Momentum.Y > 0 && OnHitFloor != null && Entity.IsObstructed(EntityHitboxEdge.Bottom, SlopeHandling, true) && !Entity.IsObstructed(EntityHitboxEdge.Bottom, SlopeHandling, false))
                {
                    var result = OnHitFloor();
                    if (result != BehaviorEventResult.Continue)
                        return result;
                }
            }

            return BehaviorEventResult.Continue;
        }
        private BehaviorEventResult CancelHorizontalMomentum(int direction)
        {
            Momentum.X = 0;
            return BehaviorEventResult.Continue;
        }
        private BehaviorEventResult CancelVerticalMomentum()
        {
            Momentum.Y = 0;
            return BehaviorEventResult.Continue;
        }
    }
}
