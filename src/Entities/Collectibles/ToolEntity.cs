/*
 * Collection removes the item and lets the subclass set Keen's status. It then plays the
 * important-item sound and starts the popup sequence named by DialogueBank.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Collectibles;

/// <summary>
/// Special CollectibleEntity type which shows a dialog box when collected.
/// </summary>
abstract class ToolEntity : CollectibleEntity
{
    public ToolEntity(ViewManager viewManager, BaseView view, string spriteFile) : base(viewManager, view, spriteFile) { }

    /// <summary>
    /// Text bank prefix passed to StartPopupSequence on collection.
    /// </summary>
    protected abstract string DialogueBank { get; }

    protected override void HandleCollected()
    {
        Remove = true;
        SetCollectibleStatus();

        PlaySound("data/sound/important_item.ogg");
        ((GameplayView)View).StartPopupSequence(DialogueBank, null);
    }

    protected abstract void SetCollectibleStatus();
}
