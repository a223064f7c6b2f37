/*
 * Tool pickup that sets Keen.HasGrapplingHook and shows the PopupGrapplingHook text bank through
 * the base ToolEntity handler.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Collectibles;

class GrapplingHookItemEntity : ToolEntity
{
    public GrapplingHookItemEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/grappling_hook_item.txt") { }

    protected override string DialogueBank => "PopupGrapplingHook";

    protected override void SetCollectibleStatus()
    {
        Keen.HasGrapplingHook = true;
    }
}
