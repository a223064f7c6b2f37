/*
 * Stays suspended until woken. On its first update it places the boss at the level's spawn icon,
 * adds the boss health bar, starts the boss music and removes itself, so all of this happens only
 * once.
 */
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class ShikadiMasterSpawnEntity : BaseEntity
{
    public const string SHIKADI_MASTER_MUSIC = "mars.ogg";

    public ShikadiMasterSpawnEntity(ViewManager viewManager, BaseView view) : base(viewManager, view)
    {
        // Inactive until timer
        Suspended = true;
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        // First throws if the level has no spawn icon; the icon's cell becomes its centre at 16
        // per cell plus 8, then is scaled by 64.
        var spawnIcon = (View as GameplayView).Level.Icons.First(icon => icon.Value == IconValues.ShikadiMasterSpawnPoint);
        var spawnPosition = spawnIcon.Position;
        spawnPosition = new(spawnPosition.X * 16 + 8, spawnPosition.Y * 16 + 8);
        new ShikadiMasterEntity(ViewManager, View)
        {
            InternalPosition = new Point(spawnPosition.X * 64, spawnPosition.Y * 64)
        }.SetParent(Parent);
        new BossHealthBarEntity(ViewManager, View).SetParent(Parent);
        ViewManager.AudioManager.Music.PlayMusic("data/music/" + SHIKADI_MASTER_MUSIC);
        Remove = true;
    }
}
