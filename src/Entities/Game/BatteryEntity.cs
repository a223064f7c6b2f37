/*
 * Battery pickup that marks its BatteryIndex slot in the gameplay view's Batteries array as true.
 * It plays the important-item sound and spawns the rising collected effect.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Game;

class BatteryEntity : CollectibleEntity
{
    private const string ANIMATION = "Battery";

    /// <summary>
    /// Slot set to true on collection. Because it is a flag, collecting the same index twice leaves
    /// it true.
    /// </summary>
    public int BatteryIndex = 0;

    public BatteryEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/battery.txt")
    {
        Behavior = new IdleBehavior(this, ANIMATION);
    }

    protected override void HandleCollected()
    {
        ((GameplayView)View).Batteries[BatteryIndex] = true;
        PlaySound("data/sound/important_item.ogg");

        CreateCollectedEntity("data/sprites/battery.txt", "Collected", DISAPPEAR_MOVEMENT, DISAPPEAR_TIME);

        Remove = true;
    }
}
