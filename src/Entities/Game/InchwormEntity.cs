/*
 * An enemy that steps sideways through a StepBehavior and, on every other step, turns toward Keen.
 * When MAKE_FOOT_COUNT overlapping inchworms meet, they are all removed and a FootEntity is
 * spawned in their place.
 */
namespace GalaxyReimagined.Entities.Game;

using Behaviors;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Views;

/// <summary>
/// Enemy class that moves as if it was an inchworm.
/// </summary>
/// <seealso cref="GameEnemy" />
internal class InchwormEntity : GameEnemy
{
    #region Fields

    private const string ANIMATION_MOVE = "Move" ;

    private const int MOVE_DISTANCE = 512 ;
    private const int MOVE_FREQUENCY = 30 ;
    /// <summary>
    /// The count includes this inchworm, so only MAKE_FOOT_COUNT - 1 others are needed.
    /// </summary>
    private const int MAKE_FOOT_COUNT = 12 ;

    private static readonly Point FOOT_OFFSET = new(0, -3072) ;

    private bool _CheckDirectionThisStep = true ;

    #endregion

    public InchwormEntity(ViewManager viewManager, BaseView view)
        : base(viewManager, view, "data/sprites/inchworm.txt")
    {
        Behavior = CreateMoveBehavior() ;
    }

    #region Inherited Methods

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // An inchworm already consumed by another's merge is skipped, so no second foot is made
        // from it.
        if (!Remove)
        {
            var sameQuadInchworms = Parent.Children
                .Where(e => e is InchwormEntity && e != this && !e.Remove)
                .Cast<InchwormEntity>()
                .Where(iw => iw.AbsoluteCollisionRectangle.Intersects(AbsoluteCollisionRectangle)) ;

            // With a count of 12, eleven overlapping live inchworms start the merge. If more
            // overlap, only the first eleven in child order are removed.
            if (sameQuadInchworms.Count() >= MAKE_FOOT_COUNT - 1)
            {
                Remove = true ;
                foreach (var iw in sameQuadInchworms.Take(MAKE_FOOT_COUNT - 1))
                {
                    iw.Remove = true ;
                }
                // The foot is placed at this inchworm's position shifted by FOOT_OFFSET, which
                // moves it up on the Y axis.
                var foot = new FootEntity(ViewManager, View)
                {
                    InternalPosition = InternalPosition + FOOT_OFFSET
                } ;
                foot.SetParent(Parent) ;

                PlaySound("data/sound/important_item.ogg") ;
            }
        }

        return base.CheckCollisions(isFinalCheck) ;
    }

    #endregion

    #region Behavior Generators

    private StepBehavior CreateMoveBehavior() => new(this, ANIMATION_MOVE, true)
    {
        Direction = Randomizer.GetRandomSign(),
        StepDistance = MOVE_DISTANCE,
        StepFrequency = MOVE_FREQUENCY,
        OnStep = HandleMoveStep
    } ;

    #endregion

    #region Behavior Implementations

    private BehaviorEventResult HandleMoveStep()
    {
        // Direction is the sign of the X gap to Keen, and it becomes 0 when their X positions are
        // equal. The flag below makes this happen only on alternate steps, so every other step
        // keeps the previous direction.
        if (_CheckDirectionThisStep)
            ((StepBehavior) Behavior).Direction = Math.Sign(Keen.InternalPosition.X - InternalPosition.X) ;

        _CheckDirectionThisStep = !_CheckDirectionThisStep ;
        return BehaviorEventResult.Continue ;
    }

    #endregion
}
