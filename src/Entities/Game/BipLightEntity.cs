using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities.Game;

/// <summary>
/// Light that is red until its door reports at least the trigger count of bips in range, then
/// green; it switches back if the count drops.
/// </summary>
class BipLightEntity : BaseEntity
{
    private const string ANIMATION_RED = "Red";
    private const string ANIMATION_GREEN = "Green";

    private int _TriggerCount;

    private DoorEntity _Door;

    public BipLightEntity(ViewManager viewManager, BaseView view, int triggerCount) : base(viewManager, view, "data/sprites/bip_light.txt")
    {
        Behavior = new IdleBehavior(this, ANIMATION_RED);
        _TriggerCount = triggerCount;
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        // Search repeats each update until a door exists, then the result is kept.
        if (_Door == null)
        {
            // Only doors with a positive BipCount can drive a light; other doors are ignored.
            var doors = Parent.Children.Where(e => e is DoorEntity d && d.BipCount > 0).Cast<DoorEntity>();

            if (doors.Any())
            {
                // NOTE: I don't think the original game activated light based on the closest door, since
                // a position comparison would probably be more expensive than just ticking the light and
                // the actual door. That said, it's faster to find the light once + make the comparisons
                // than it is to loop through the doors every tick of the sim (at least I think so).

                doors = doors.OrderBy(d => Math.Pow(d.Position.X - Position.X, 2) + Math.Pow(d.Position.Y - Position.Y, 2));
                _Door = doors.First();
            }
        }

        if (_Door != null)
        {
            bool triggerState = _Door.GetBipsInRange() >= _TriggerCount;

            // A new behavior is made only on a change of state, so the animation isn't restarted
            // each update.
            if (triggerState && Behavior.BaseAnimationName == ANIMATION_RED)
            {
                Behavior = new IdleBehavior(this, ANIMATION_GREEN);
            }
            else if (!triggerState && Behavior.BaseAnimationName == ANIMATION_GREEN)
            {
                Behavior = new IdleBehavior(this, ANIMATION_RED);
            }
        }
    }
}
