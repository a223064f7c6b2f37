/*
 * Tool pickup that sets Keen.HasWetsuit and shows the PopupWetsuit text bank through ToolEntity.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Collectibles;

class WetsuitEntity : ToolEntity
{
    public WetsuitEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/wetsuit.txt") { }

    protected override string DialogueBank => "PopupWetsuit";

    protected override void SetCollectibleStatus()
    {
        Keen.HasWetsuit = true;
    }
}
