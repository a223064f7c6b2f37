/*
 * Runs a fixed per-tick chain in Update: timer countdown and OnTimer, then OnUpdate, then the
 * one-shot animation-end check, then the subclass's DoUpdate, then OnPostUpdate. Each stage runs
 * only while the result so far is Continue. Subclasses supply a base animation name and a
 * direction vector. AnimationName turns that vector into a suffix such as "U", "DR" or "L", chosen
 * by how many directions the sprite set has. The Copy methods let one behavior take over the
 * counters and callbacks of another, with parameters and events copied in separate halves.
 */
using GalaxyReimagined.Entities;
using GalaxyReimagined.Levels;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Behaviors
{
    /// <summary>
    /// The entity this behavior moves and animates; subclasses read its position, sprite and
    /// solidity through Entity.
    /// </summary>
    internal abstract class BaseBehavior(BaseEntity entity)
    {
        protected readonly BaseEntity Entity = entity;


        /// <summary>
        /// Counts completed updates; StepBehavior uses it for step timing and frame number.
        /// </summary>
        public int UpdatesRun { get; private set; } = 0;
        public Func<BehaviorEventResult>? OnUpdate = null;
        public Func<BehaviorEventResult>? OnPostUpdate = null;
        /// <summary>
        /// Update counts this down once per call, and OnTimer fires on the call that takes it from
        /// 1 to 0, so 3 fires on the third update; zero or a negative value never fires.
        /// </summary>
        public int TimerDuration;
        public Func<BehaviorEventResult>? OnTimer = null;
        /// <summary>
        /// Latch that makes OnAnimationEnd fire once each time the sprite reaches its end; it
        /// clears once the frame index drops back below the frame count.
        /// </summary>
        private bool _AnimationEndTriggered = false;
        public Func<BehaviorEventResult>? OnAnimationEnd = null;

        public abstract string BaseAnimationName { get; }
        public string AnimationName => BaseAnimationName + AnimationDirectionString;
        public virtual int AnimationFrame => -1;

        /// <summary>
        /// Any tolerance other than Normal loosens the direction tests in AnimationDirectionString,
        /// and Fallback also fills a zero component from IndividualFallbackDirection.
        /// </summary>
        public AxisTolerance HorizontalTolerance = AxisTolerance.Normal;
        public AxisTolerance VerticalTolerance = AxisTolerance.Normal;
        public virtual Point CombinedFallbackDirection => new Point(1, 1);
        public virtual Point IndividualFallbackDirection => new Point(1, 1);
        public abstract Point AnimationDirection { get; }
        public virtual int AnimationDirections => 0;

        protected string AnimationDirectionString
        {
            get
            {
                Point animationDirection = AnimationDirection;
                // With VerticalTolerance at Fallback a zero X takes the fallback's X: (0,3) with
                // fallback (-1,1) becomes (-1,3), and with 8 directions the second diagonal test
                // then passes on its tolerance clause, giving "DL".
                if (VerticalTolerance == AxisTolerance.Fallback && animationDirection.X == 0)
                    animationDirection.X = IndividualFallbackDirection.X;
                if (HorizontalTolerance == AxisTolerance.Fallback && animationDirection.Y == 0)
                    animationDirection.Y = IndividualFallbackDirection.Y;

                // Diagonal only when neither axis is more than twice the other, e.g. (3,2) gives
                // "DR" but (5,2) gives "R"; a non-Normal tolerance lets a non-zero opposite
                // component count as diagonal regardless.
                if (AnimationDirections >= 8 && (Math.Abs(animationDirection.X) < Math.Abs(animationDirection.Y * 2) || (HorizontalTolerance != AxisTolerance.Normal && animationDirection.Y != 0)) && (Math.Abs(animationDirection.Y) < Math.Abs(animationDirection.X * 2) || (VerticalTolerance != AxisTolerance.Normal && animationDirection.X != 0)))
                {
                    return (animationDirection.Y < 0 ? "U" : "D") + (animationDirection.X < 0 ? "L" : "R");
                }
                else if (AnimationDirections >= 4 && (Math.Abs(animationDirection.Y) > Math.Abs(animationDirection.X) || (HorizontalTolerance != AxisTolerance.Normal && animationDirection.Y != 0)))
                {
                    return animationDirection.Y < 0 ? "U" : "D";
                }
                else if (AnimationDirections >= 2)
                {
                    // A zero X yields "R" here, so a stationary two-way behavior faces right
                    // unless its direction property substitutes a fallback.
                    return animationDirection.X < 0 ? "L" : "R";
                }
                // Fewer than two directions gives no suffix, so AnimationName equals
                // BaseAnimationName.
                return "";
            }
        }

        public void ResetUpdateCounter() => UpdatesRun = 0;
        /// <summary>
        /// Parameters are copied before events; subclasses extend each half, and MultiBehavior
        /// throws from both.
        /// </summary>
        public void CopyParamsAndEventsFrom(BaseBehavior source)
        {
            CopyParamsFrom(source);
            CopyEventsFrom(source);
        }
        public virtual void CopyParamsFrom(BaseBehavior source)
        {
            UpdatesRun = source.UpdatesRun;
        }
        /// <summary>
        /// TimerDuration and the animation-end latch travel with the callbacks here, not with
        /// CopyParamsFrom. Delegates are copied as they are, so a callback bound to the source's
        /// own method still acts on the source.
        /// </summary>
        public virtual void CopyEventsFrom(BaseBehavior source)
        {
            OnUpdate = source.OnUpdate;
            OnPostUpdate = source.OnPostUpdate;
            TimerDuration = source.TimerDuration;
            OnTimer = source.OnTimer;
            _AnimationEndTriggered = source._AnimationEndTriggered;
            OnAnimationEnd = source.OnAnimationEnd;
        }

        public BehaviorEventResult Update()
        {
            BehaviorEventResult result = BehaviorEventResult.Continue;

            if (TimerDuration > 0)
            {
                TimerDuration--;
                if (TimerDuration == 0 && OnTimer != null)
                    result = OnTimer.Invoke();
            }

            if (result == BehaviorEventResult.Continue && OnUpdate != null)
                result = OnUpdate.Invoke();

            if (result == BehaviorEventResult.Continue && Entity.SpriteInstance != null)
            {
                // The end counts as reached when FrameIndex is at or past AdjustedFrameCount; a
                // zero count never counts. The latch is set even if the callback returned
                // something other than Continue, and stays unset when no callback is attached.
                if (Entity.SpriteInstance.FrameIndex >= Entity.SpriteInstance.AdjustedFrameCount && Entity.SpriteInstance.AdjustedFrameCount > 0)
                {
                    if (!_AnimationEndTriggered && OnAnimationEnd != null)
                    {
                        result = OnAnimationEnd.Invoke();
                        _AnimationEndTriggered = true;
                    }
                }
                else
                {
                    _AnimationEndTriggered = false;
                }
            }

            if (result == BehaviorEventResult.Continue)
                result = DoUpdate();

            if (result == BehaviorEventResult.Continue && OnPostUpdate != null)
                result = OnPostUpdate.Invoke();

            // A TerminateAndUpdateAgain result leaves the counter unchanged, so that tick is not
            // counted.
            if (result != BehaviorEventResult.TerminateAndUpdateAgain)
                UpdatesRun++;
            return result;
        }
        protected abstract BehaviorEventResult DoUpdate();
    }
}
