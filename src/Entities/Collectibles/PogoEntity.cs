/*
 * Tool pickup that sets Keen.HasPogo and shows the PopupPogo text bank through ToolEntity.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Collectibles;

class PogoEntity : ToolEntity
{
    public PogoEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/pogo.txt") { }

    protected override string DialogueBank => "PopupPogo";

    protected override void SetCollectibleStatus()
    {
        Keen.HasPogo = true;
    }
}
