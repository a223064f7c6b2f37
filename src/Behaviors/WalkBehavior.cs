using System;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Behaviors;

/// <summary>
/// Moves an entity horizontally one unit at a time, so walls, ledges and slope steps are checked at
/// every pixel boundary it crosses.
/// </summary>
internal class WalkBehavior : BaseBehavior
{
   private readonly string _AnimationName;
   private readonly bool _AnimationAppendDirection;
   public int Momentum;
   public int FallbackDirection;
   public Func<int, BehaviorEventResult> OnEncounterWall;
   public Func<int, BehaviorEventResult> OnEncounterGap;
   public Func<BehaviorEventResult> OnNoGround;
   public override string BaseAnimationName => _AnimationName;
   public override int AnimationDirections => _AnimationAppendDirection ? 2 : 0;
   /// <summary>
   /// With zero momentum the facing comes from FallbackDirection, so a stopped walker keeps its
   /// last heading.
   /// </summary>
   public override Point AnimationDirection => new Point(Momentum == 0 ? FallbackDirection : Momentum, 0);

   public WalkBehavior(BaseEntity entity, string animationName, bool animationAppendDirection = true) : base(entity)
   {
      _AnimationName = animationName;
      _AnimationAppendDirection = animationAppendDirection;
      // By default walls and gaps both reverse direction and end this update.
      OnEncounterWall = SwapDirection;
      OnEncounterGap = SwapDirection;
   }

   public override void CopyParamsFrom(BaseBehavior source)
   {
      base.CopyParamsFrom(source);
      if (source is WalkBehavior walkBehavior)
      {
         Momentum = walkBehavior.Momentum;
         FallbackDirection = walkBehavior.FallbackDirection;
      }
   }

   /// <summary>
   /// Handlers are copied by reference, except the source's own SwapDirection, which becomes this
   /// behavior's, so a copy turns itself and not the source.
   /// </summary>
   public override void CopyEventsFrom(BaseBehavior source)
   {
      base.CopyEventsFrom(source);
      if (source is WalkBehavior walkBehavior)
      {
         OnEncounterWall = walkBehavior.OnEncounterWall == walkBehavior.SwapDirection ? SwapDirection : walkBehavior.OnEncounterWall;
         OnEncounterGap = walkBehavior.OnEncounterGap == walkBehavior.SwapDirection ? SwapDirection : walkBehavior.OnEncounterGap;
         OnNoGround = walkBehavior.OnNoGround;
      }
   }

   protected override BehaviorEventResult DoUpdate()
   {
      BehaviorEventResult returnValue = BehaviorEventResult.Continue;
      int unitMomentum = Math.Sign(Momentum);
      // One step per unit of momentum; a momentum of 3 takes three single-unit steps, each with
      // its own boundary checks.
      for (int i = 0; i < Math.Abs(Momentum); ++i)
      {
         // Pixels are 64 units wide; the checks below run only on the first or last unit of a pixel,
         // depending on direction.
         int edgeOffset = Utils.ModuloPositive(Entity.InternalPosition.X, BaseEntity.POSITION_FACTOR);
         int targetOffset = 0; // Y offset when wrapping to an adjacent platform
         if (unitMomentum < 0 && edgeOffset == 0 || unitMomentum > 0 && edgeOffset == 63)
         {
            // Only a nonzero obstruction distance counts as a wall; a handler result other than
            // Continue stops the remaining steps.
            if (Entity.CheckObstructionDistance(unitMomentum, out _, 0) != 0 && OnEncounterWall != null)
            {
               returnValue = OnEncounterWall(unitMomentum);
               if (returnValue != BehaviorEventResult.Continue)
                  break;
            }

            returnValue = CheckEncounterGap();
            if (returnValue != BehaviorEventResult.Continue)
               break;

            // A nonzero offset here means the next pixel steps up or down, so the entity follows
            // the slope onto it.
            Entity.CheckObstructionDistance(unitMomentum, out targetOffset, 1);
            if (targetOffset == 0)
            {
               SolidityMap solidityMap = Entity.SolidityMap;
               Point internalLocation = Entity.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location;
               // Steps down one pixel when the next bottom cell is empty, the current one is ground
               // and the one under the next is ground.
               if (solidityMap != null && solidityMap[internalLocation.X + unitMomentum, internalLocation.Y] == TileSolidity.NonSolid &&
                   solidityMap[internalLocation.X, internalLocation.Y] != TileSolidity.NonSolid && solidityMap[internalLocation.X + unitMomentum, internalLocation.Y + 1] != TileSolidity.NonSolid)
               {
                  targetOffset = 1;
               }
            }
         }
         Point destination = Entity.InternalPosition;
         destination.X += unitMomentum;
         if (targetOffset != 0)
         {
            // Snaps Y to the pixel edge first, then moves any remaining whole pixels; for example
            // remainder 10 moving up gives Y minus 11, then minus 64 per extra pixel.
            int remainder = Utils.ModuloPositive(destination.Y, BaseEntity.POSITION_FACTOR);
            if (targetOffset < 0)
            {
               // Upward
               destination.Y -= remainder + 1;
               ++targetOffset;
            }
            else if (targetOffset > 0)
            {
               // Downward
               destination.Y += BaseEntity.POSITION_FACTOR - remainder;
               --targetOffset;
            }
            destination.Y += targetOffset * BaseEntity.POSITION_FACTOR;
         }
         Entity.InternalPosition = destination;
      }
      // Zero momentum leaves the previous fallback unchanged.
      if (Momentum != 0)
         FallbackDirection = Math.Sign(Momentum); // Same direction fallback
      if (!Entity.IsObstructed(EntityHitboxEdge.Bottom, true, true))
      {
         // Retests one pixel higher so a lone miss at a pixel edge does not trigger OnNoGround; the
         // position is restored only when both tests miss.
         Entity.InternalPosition = new Point(Entity.InternalPosition.X, Entity.InternalPosition.Y - BaseEntity.POSITION_FACTOR); // Perform an extra check to make sure it should actually be falling
         if (!Entity.IsObstructed(EntityHitboxEdge.Bottom, true, true))
         {
            Entity.InternalPosition = new Point(Entity.InternalPosition.X, Entity.InternalPosition.Y + BaseEntity.POSITION_FACTOR);
            // OnNoGround runs only if no earlier handler already ended the update.
            if (returnValue == BehaviorEventResult.Continue && OnNoGround != null)
               return OnNoGround();
         }
      }
      return returnValue;
   }

   /// <summary>
   /// Scans the bottom edge across the hitbox width in the walking direction, following one-unit
   /// rises and drops; a drop of two or more units counts as a gap.
   /// </summary>
   private BehaviorEventResult CheckEncounterGap()
   {
      // Checked before SolidityMap is read, so a missing map is never indexed.
      if (OnEncounterGap == null || Momentum == 0 || Entity.SolidityMap == null)
         return BehaviorEventResult.Continue;

      Rectangle edgeChecking = Entity.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
      edgeChecking.X += Math.Sign(Momentum);
      Rectangle axisRange = Entity.AbsoluteCollisionRectangle;
      SolidityMap solidityMap = Entity.SolidityMap;
      while (edgeChecking.X >= axisRange.X && edgeChecking.X < axisRange.Right)
      {
         if (solidityMap[edgeChecking.X, edgeChecking.Y - 1] == TileSolidity.Solid)
            edgeChecking.Y--;
         if (solidityMap[edgeChecking.X, edgeChecking.Y] == TileSolidity.NonSolid)
         {
            if (solidityMap[edgeChecking.X, edgeChecking.Y + 1] != TileSolidity.NonSolid)
               edgeChecking.Y++;
            else
               return OnEncounterGap(Math.Sign(Momentum));
         }
         edgeChecking.X += Math.Sign(Momentum);
      }

      return BehaviorEventResult.Continue;
   }


   /// <summary>
   /// Reverses both values so the facing also flips when momentum is zero; side is not used.
   /// </summary>
   private BehaviorEventResult SwapDirection(int side)
   {
      Momentum = -Momentum;
      FallbackDirection = -FallbackDirection;
      return BehaviorEventResult.Terminate;
   }
}
