/*
 * Combines several behaviors on one entity. Its DoUpdate runs each child's full Update in list
 * order, stops at the first result other than Continue and returns it. All animation properties
 * come from PrimaryBehavior, which defaults to the first child. Its own timer and callbacks run in
 * the base Update around DoUpdate, so they wrap the children.
 */
using GalaxyReimagined.Entities;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Behaviors
{
    internal class MultiBehavior : BaseBehavior
    {
        /// <summary>
        /// Cached primary; null means the next read falls back to the first child.
        /// </summary>
        private BaseBehavior? _PrimaryBehavior = null;
        public readonly List<BaseBehavior> Behaviors = new List<BaseBehavior>();

        public MultiBehavior(BaseEntity entity)
            : base(entity)
        {
        }

        public MultiBehavior(BaseEntity entity, params BaseBehavior[] behaviors)
            : this(entity)
        {
            Behaviors.AddRange(behaviors);
        }
        public BaseBehavior PrimaryBehavior
        {
            get
            {
                // First throws InvalidOperationException on an empty list, so at least one child
                // must be present before any animation property is read.
                if (_PrimaryBehavior == null)
                    _PrimaryBehavior = Behaviors.First();
                return _PrimaryBehavior;
            }
            set
            {
                // Assigning a behavior not yet in the list appends it, so it is also updated.
                if (!Behaviors.Contains(value))
                    Behaviors.Add(value);
                _PrimaryBehavior = value;
            }
        }
        public override string BaseAnimationName => PrimaryBehavior.BaseAnimationName;
        public override Point AnimationDirection => PrimaryBehavior.AnimationDirection;
        public override int AnimationFrame => PrimaryBehavior.AnimationFrame;
        public override Point CombinedFallbackDirection => PrimaryBehavior.CombinedFallbackDirection;
        public override Point IndividualFallbackDirection => PrimaryBehavior.IndividualFallbackDirection;
        public override int AnimationDirections => PrimaryBehavior.AnimationDirections;

        protected override BehaviorEventResult DoUpdate()
        {
            // A primary removed from the list is forgotten here, so the next read picks the first
            // child again; until this runs, reads still use the removed behavior.
            if (_PrimaryBehavior != null && !Behaviors.Contains(_PrimaryBehavior))
                _PrimaryBehavior = null;
            // Children must not add or remove list entries from their callbacks during this loop,
            // since List enumeration throws on modification.
            foreach (var behavior in Behaviors)
            {
                var result = behavior.Update();
                if (result != BehaviorEventResult.Continue)
                    return result;
            }
            return BehaviorEventResult.Continue;
        }
        /// <summary>
        /// Because these throw, CopyParamsAndEventsFrom with a MultiBehavior as the target throws
        /// too.
        /// </summary>
        public override void CopyParamsFrom(BaseBehavior source) => throw new NotSupportedException();
        public override void CopyEventsFrom(BaseBehavior source) => throw new NotSupportedException();
    }
}
