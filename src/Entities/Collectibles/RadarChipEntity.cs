/*
 * Tool pickup that sets Keen.HasRadarChip and shows the PopupRadarChip text bank through
 * ToolEntity.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Collectibles;

class RadarChipEntity : ToolEntity
{
    public RadarChipEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/radar_chip.txt") { }

    protected override string DialogueBank => "PopupRadarChip";

    protected override void SetCollectibleStatus()
    {
        Keen.HasRadarChip = true;
    }
}
