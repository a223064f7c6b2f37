/*
 * Gem pickup whose Color number chooses both its animation and the slot in Keen.Gems that
 * collecting increments. It registers its position with the gameplay view and spawns the matching
 * collected effect.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Collectibles;

class GemEntity : CollectibleEntity
{
    public readonly int Color;

    /// <summary>
    /// When set, RegisterCollectedItem receives this point instead of the gem's current Position.
    /// </summary>
    public Point? RegisterPositionOverride;

    public GemEntity(ViewManager viewManager, BaseView view, int color) : base(viewManager, view, "data/sprites/gems.txt")
    {
        Color = color;
        Behavior = new IdleBehavior(this, Color.ToString());
    }

    protected override void HandleCollected()
    {
        Keen.Gems[Color]++;
        PlaySound("data/sound/gem.ogg");
        Remove = true;

        ((GameplayView)View).RegisterCollectedItem(RegisterPositionOverride.HasValue ? RegisterPositionOverride.Value : Position);

        CreateCollectedEntity("data/sprites/gems_collected.txt", Color.ToString(), DISAPPEAR_MOVEMENT, DISAPPEAR_TIME);
    }
}
