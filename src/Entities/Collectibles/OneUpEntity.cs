/*
 * Extra-life pickup whose animation is chosen by Variant. It only takes effect while Keen has
 * fewer than 9 lives.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.Collectibles;

class OneUpEntity : CollectibleEntity
{
    public readonly int Variant;

    public override Color? MinimapColor => MinimapView.LIFE_OR_AMMO_COLOR;

    public OneUpEntity(ViewManager viewManager, BaseView view, int variant) : base(viewManager, view, "data/sprites/1up.txt")
    {
        Variant = variant;
        Behavior = new IdleBehavior(this, Variant.ToString());
    }

    protected override void HandleCollected()
    {
        // At 9 lives nothing happens and the item is not removed, so it can be collected later.
        // Easy adds 2, capped at 9 (8 becomes 9); other difficulties add 1.
        if (Keen.Lives < 9)
        {
            if (Difficulty == GameDifficulty.Easy)
            {
                Keen.Lives = Math.Min(9, Keen.Lives + 2);
            }
            else
            {
                Keen.Lives++;
            }

            PlaySound("data/sound/1up.ogg");
            Remove = true;

            CreateCollectedEntity("data/sprites/1up_collected.txt", "Collected", DISAPPEAR_MOVEMENT, DISAPPEAR_TIME);
        }
    }
}
