/*
 * Ammo pickup that stays hidden and cannot be collected while Keen's stunner ammo is negative.
 * Otherwise it raises ammo up to a cap of 9.
 */
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Collectibles;

class StunnerAmmoEntity : CollectibleEntity
{
    public override bool SuspendWhenOutsideView => false;
    public override Color? MinimapColor => MinimapView.LIFE_OR_AMMO_COLOR;

    public StunnerAmmoEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/stunner.txt")
    {
        Behavior = new IdleBehavior(this, "Item");
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        // Recomputed every update, so the item appears once Keen's ammo becomes non-negative. A
        // null Keen also hides it.
        Hidden = Keen == null || Keen.StunnerAmmo < 0;
    }

    protected override void HandleCollected()
    {
        // Easy adds 2, capped at 9 (8 becomes 9). At 9 the item stays in place and nothing
        // changes.
        if (Keen.StunnerAmmo >= 0 && Keen.StunnerAmmo < 9)
        {
            if (Difficulty == GameDifficulty.Easy)
            {
                Keen.StunnerAmmo = Math.Min(Keen.StunnerAmmo + 2, 9);
            }
            else
            {
                Keen.StunnerAmmo++;
            }

            PlaySound("data/sound/stunner_ammo.ogg");
            Remove = true;

            CreateCollectedEntity("data/sprites/stunner.txt", "Collected", DISAPPEAR_MOVEMENT, DISAPPEAR_TIME);
        }
    }
}
