/*
 * Walks an entity horizontally along the ground in bursts: every StepFrequency updates it moves
 * StepDistance internal units in Direction, one unit at a time. When a unit would enter a new
 * pixel column, it checks for a wall, then a gap ahead, then a slope to climb or descend, and
 * snaps Y to the matching pixel. By default walls and gaps reverse Direction and end the update.
 * After the walk, OnNoGround fires if nothing is underfoot.
 */
using GalaxyReimagined.Entities;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Behaviors
{
    internal class StepBehavior : BaseBehavior
    {
        /// <summary>
        /// Units moved per step; X changes by Direction once per unit.
        /// </summary>
        public int StepDistance;
        /// <summary>
        /// Added to X once per unit; 0 leaves the entity in place but is shown as facing right.
        /// </summary>
        public int Direction;
        /// <summary>
        /// Must be positive: DoUpdate takes UpdatesRun modulo it and AnimationFrame divides by it.
        /// </summary>
        public int StepFrequency;
        private readonly string _AnimationName;
        private readonly bool _AnimationAppendDirection;
        public Func<int, BehaviorEventResult>? OnEncounterWall = null;
        public Func<int, BehaviorEventResult>? OnEncounterGap = null;
        public Func<BehaviorEventResult>? OnNoGround = null;
        public Func<BehaviorEventResult>? OnStep = null;

        public override string BaseAnimationName => _AnimationName;
        public override int AnimationDirections => _AnimationAppendDirection ? 2 : 0;
        public override Point AnimationDirection => new Point(Direction == 0 ? 1 : Direction, 0);
        /// <summary>
        /// Read after Update has counted the tick, so with frequency 4 the steps taken at
        /// UpdatesRun 0 and 4 leave it at 1 and 5. That gives frames 0 and 1, so the frame advances
        /// once per step.
        /// </summary>
        public override int AnimationFrame => Math.Max(UpdatesRun - 1, 0) / StepFrequency;

        public StepBehavior(BaseEntity entity, string animationName, bool animationAppendDirection = true)
            : base(entity)
        {
            _AnimationName = animationName;
            _AnimationAppendDirection = animationAppendDirection;
            OnEncounterWall = SwapDirection;
            OnEncounterGap = SwapDirection;
        }

        public override void CopyParamsFrom(BaseBehavior source)
        {
            base.CopyParamsFrom(source);
            if (source is StepBehavior stepBehavior)
            {
                StepDistance = stepBehavior.StepDistance;
                Direction = stepBehavior.Direction;
                StepFrequency = stepBehavior.StepFrequency;
            }
        }
        public override void CopyEventsFrom(BaseBehavior source)
        {
            base.CopyEventsFrom(source);
            if (source is StepBehavior stepBehavior)
            {
                // A delegate bound to the source's SwapDirection would flip the source's
                // Direction, so that default is rebound to this instance; other callbacks are
                // copied as they are.
                OnEncounterWall = stepBehavior.OnEncounterWall == stepBehavior.SwapDirection ? SwapDirection : stepBehavior.OnEncounterWall;
                OnEncounterGap = stepBehavior.OnEncounterGap == stepBehavior.SwapDirection ? SwapDirection : stepBehavior.OnEncounterGap;
                OnNoGround = stepBehavior.OnNoGround;
                OnStep = stepBehavior.OnStep;
            }
        }

        protected override BehaviorEventResult DoUpdate()
        {
            // Steps happen on updates whose count, before this tick is added, is a multiple of
            // StepFrequency, e.g. 0, 4 and 8 for a frequency of 4.
            if (UpdatesRun % StepFrequency != 0)
                return BehaviorEventResult.Continue;
            BehaviorEventResult result = BehaviorEventResult.Continue;
            if (OnStep != null)
            {
                result = OnStep();
                if (result != BehaviorEventResult.Continue)
                    return result;
            }
            for (int i = 0; i < StepDistance; i++)
            {
                int xMod = Misc.Utils.ModuloPositive(Entity.InternalPosition.X, BaseEntity.POSITION_FACTOR);
                int yMod = 0;
                // The checks run only on the unit that leaves the current pixel column.
                if ((Direction < 0 && xMod == 0) || (Direction > 0 && xMod == 63))
                {
                    // A non-zero return from this check is treated as a wall; a wall callback that
                    // returns Continue lets the walk go on into the gap check.
                    if (Entity.CheckObstructionDistance(Direction, out int wallDistance, 0) != 0 && OnEncounterWall != null)
                    {
                        result = OnEncounterWall(Direction);
                        if (result != BehaviorEventResult.Continue)
                            break;
                    }
                    result = CheckEncounterGap();
                    if (result != BehaviorEventResult.Continue)
                        break;
                    // The out value is used as a vertical pixel offset for this unit: negative
                    // rises, positive descends.
                    Entity.CheckObstructionDistance(Direction, out yMod, 1);
                    if (yMod == 0)
                    {
                        // With no offset reported, the entity still drops one pixel when three
                        // cells line up: the cell ahead of the bottom point is open, the bottom
                        // point's own cell is not, and the cell ahead and one below is not open.
                        var solidityMap = Entity.SolidityMap;
                        var checkPosition = Entity.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location;
                        if (solidityMap != null && solidityMap[checkPosition.X + Direction, checkPosition.Y] == TileSolidity.NonSolid && solidityMap[checkPosition.X, checkPosition.Y] != TileSolidity.NonSolid && solidityMap[checkPosition.X + Direction, checkPosition.Y + 1] != TileSolidity.NonSolid)
                            yMod = 1;
                    }
                }
                Point newPosition = Entity.InternalPosition;
                newPosition.X += Direction;
                if (yMod != 0)
                {
                    int yRemainder = Utils.ModuloPositive(newPosition.Y, BaseEntity.POSITION_FACTOR);
                    // Rising puts Y on the last sub-unit of the pixel above (Y minus its remainder
                    // minus 1), and descending puts it on the first sub-unit of the next pixel
                    // down; each further unit of yMod adds a whole POSITION_FACTOR.
                    if (yMod < 0)
                    {
                        newPosition.Y = newPosition.Y - yRemainder - 1;
                        yMod++;
                    }
                    else if (yMod > 0)
                    {
                        newPosition.Y = newPosition.Y - yRemainder + BaseEntity.POSITION_FACTOR;
                        yMod--;
                    }
                    newPosition.Y += yMod * BaseEntity.POSITION_FACTOR;
                }
                Entity.InternalPosition = newPosition;
            }
            // Skipped when a callback ended the walk early, so a reversal at a wall does not also
            // report lost ground.
            if (result == BehaviorEventResult.Continue && OnNoGround != null && !Entity.IsObstructed(EntityHitboxEdge.Bottom, true, true))
                return OnNoGround();
            else
                return result;
        }
        /// <summary>
        /// Scans columns one at a time, starting one past the bottom point and continuing to the
        /// collision rectangle's edge in Direction. It follows the surface up or down by one cell
        /// per column. A column where both the tracked cell and the one below are open counts as a
        /// gap.
        /// </summary>
        private BehaviorEventResult CheckEncounterGap()
        {
            if (OnEncounterGap == null || Direction == 0 || Entity.SolidityMap == null)
                return BehaviorEventResult.Continue;
            var rectangle = Entity.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
            rectangle.X += Direction;
            var wallRectangle = Entity.AbsoluteCollisionRectangle;
            var solidityMap = Entity.SolidityMap;
            while (rectangle.X >= wallRectangle.X && rectangle.X < wallRectangle.Right)
            {
                // Solid directly above the tracked cell means the surface rises by one.
                if (solidityMap[rectangle.X, rectangle.Y - 1] == TileSolidity.Solid)
                    rectangle.Y--;
                if (solidityMap[rectangle.X, rectangle.Y] == TileSolidity.NonSolid)
                {
                    if (solidityMap[rectangle.X, rectangle.Y + 1] != TileSolidity.NonSolid)
                        rectangle.Y++;
                    else
                        return OnEncounterGap(Direction);
                }
                rectangle.X += Direction;
            }
            return BehaviorEventResult.Continue;
        }
        /// <summary>
        /// Returns Terminate, so the rest of this step's distance is dropped once the direction
        /// flips.
        /// </summary>
        private BehaviorEventResult SwapDirection(int side)
        {
            Direction = -Direction;
            return BehaviorEventResult.Terminate;
        }
    }
}
