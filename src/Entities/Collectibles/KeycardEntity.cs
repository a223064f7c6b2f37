/*
 * Keycard pickup. Collecting it adds one to Keen.Keycards, plays the gem sound, registers its
 * position with the gameplay view and spawns the rising collected effect.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Collectibles;

class KeycardEntity : CollectibleEntity
{
    public KeycardEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/keycard.txt")
    {
        Behavior = new IdleBehavior(this, "Keycard");
    }

    protected override void HandleCollected()
    {
        // No upper limit is checked, so each card adds one.
        Keen.Keycards++;
        PlaySound("data/sound/gem.ogg");
        Remove = true;

        ((GameplayView)View).RegisterCollectedItem(Position);

        CreateCollectedEntity("data/sprites/keycard_collected.txt", "Collected", DISAPPEAR_MOVEMENT, DISAPPEAR_TIME);
    }
}
