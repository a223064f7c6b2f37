/*
 * Checks third-world entities in levels 21 and 25 and on map level 63: Bip doors, gem holders,
 * blooglet gem drops, difficulty-dependent enemies and map tiles that change with save progress.
 * Shoot spawns one of Keen's shots 4 pixels above a target, inside the target's parent, so the hit
 * comes on the next updates. Tests that change the shared SaveData, such as its difficulty or
 * progress, restore or clear it in finally blocks, because the fixture is shared. Solidity is read
 * from SolidityMap at pixel coordinates, taken at the centre of a tile.
 */
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.EnemiesK6;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

using static GalaxyReimagined.Tests.GameFixture;

namespace GalaxyReimagined.Tests;

[Collection("Game")]
public class World3EntityTests(GameFixture fixture)
{
    /// <summary>
    /// The list is built at once, so the caller holds a snapshot that does not change as entities
    /// are added later.
    /// </summary>
    private static List<T> All<T>(BaseView view) => GameFixture.Entities(view).OfType<T>().ToList();

    /// <summary>
    /// Puts one of Keen's shots on the target, as the stunner would.
    /// </summary>
    private static void Shoot(BaseView view, BaseEntity target) =>
        new ShotEntity(target.ViewManager, view, ShotOrigin.Keen, new Point(1, 0)) { InternalPosition = target.InternalPosition - new Point(0, 4 * BaseEntity.POSITION_FACTOR) }
            .SetParent(target.Parent);

    [Fact]
    public void ShotDownBipshipNearTheBipDoorOpensItAndTurnsItsLightGreen()
    {
        GameplayView view = fixture.StartLevel(25);
        fixture.Run(1);
        DoorEntity door = All<DoorEntity>(view).Single(d => d.BipCount > 0);
        BipLightEntity light = All<BipLightEntity>(view).Single();
        BipshipEntity ship = All<BipshipEntity>(view)[0];
        // The other Bipships are removed, so the door's count depends on this ship alone.
        foreach (var other in All<BipshipEntity>(view).Skip(1))
            other.Remove = true;
        Keen(view).Position = door.Position - new Point(60, 16);
        ship.Position = door.Position + new Point(32, -100);
        fixture.Run(2);
        Assert.Equal(("Red", 1), (light.Behavior.BaseAnimationName, door.BipCount));
        // SolidityMap is indexed in pixels; 44 * 16 + 8 = 712 and 17 * 16 + 8 = 280 give the
        // centre of tile (44, 17).
        Assert.Equal(TileSolidity.Solid, view.SolidityMap[44 * 16 + 8, 17 * 16 + 8]);

        Shoot(view, ship);
        fixture.Run(90);
        Assert.True(ship.Destroyed);
        // BipCount goes from 1 to -1, not to 0, once the ship is shot down.
        Assert.Equal(-1, door.BipCount);
        Assert.Equal("Green", light.Behavior.BaseAnimationName);
        Assert.Equal(13, view.Level.Layers[1].GetTileIndex(44, 17));
        Assert.Equal(TileSolidity.NonSolid, view.SolidityMap[44 * 16 + 8, 17 * 16 + 8]);
    }

    [Fact]
    public void GemInItsHolderSwitchesTheHolderTilesOnce()
    {
        GameplayView view = fixture.StartLevel(21);
        fixture.Run(1);
        KeenEntity keen = Keen(view);
        GemHolderEntity holder = All<GemHolderEntity>(view).Single(h => h.Color == 0);
        // Keen gets two red gems, and one should be left after the holder is filled.
        keen.Gems[0] = 2;
        keen.Position = holder.Position - new Point(10, 0);
        fixture.Run(60);
        Assert.True(holder.Full);
        Assert.Equal(1, keen.Gems[0]);
        // The red holder's gate is the column of tiles carrying its link, beside the holder.
        Assert.Equal(13, view.Level.Layers[1].GetTileIndex(49, 13));
        Assert.Equal(TileSolidity.NonSolid, view.SolidityMap[49 * 16 + 8, 13 * 16 + 8]);
    }

    [Fact]
    public void BloogletDropsItsGemOnlyUntilTheGemIsCollectedAlsoAfterACheckpointRestart()
    {
        GameplayView view = fixture.StartLevel(21);
        fixture.Run(1);
        // The gems are recorded before the shot, so Except picks out only the dropped one.
        var before = All<GemEntity>(view);
        BloogletEntity blooglet = All<BloogletEntity>(view).Single(b => b.GemColor == 0);
        Shoot(view, blooglet);
        fixture.Run(30);
        GemEntity gem = Assert.Single(All<GemEntity>(view).Except(before));
        Assert.Equal(0, gem.Color);

        KeenEntity keen = Keen(view);
        keen.Position = gem.Position;
        fixture.Run(3);
        Assert.Equal(1, keen.Gems[0]);
        // Picking up the gem marks the blooglet's initial position as collected, and the restart
        // reads that.
        Assert.True(view.CheckIfPositionCollected(blooglet.InitialPosition));
        view.SetCheckpoint(keen.InternalPosition, false);

        GameplayView restarted = fixture.StartLevel(21, view.Checkpoint);
        fixture.Run(1);
        before = All<GemEntity>(restarted);
        Shoot(restarted, All<BloogletEntity>(restarted).Single(b => b.GemColor == 0));
        fixture.Run(30);
        // After restarting from the checkpoint, the same blooglet drops no new gem.
        Assert.Empty(All<GemEntity>(restarted).Except(before));
    }

    [Fact]
    public void PaintIconsColourBloogsAndVariableBloogsFollowTheDifficulty()
    {
        // Difficulty lives in the shared SaveData, so it is saved here and restored in finally.
        GameDifficulty difficulty = fixture.ViewManager.SaveData.Difficulty;
        try
        {
            // For each difficulty, the tuple gives the enemy types expected at tile columns 33 and
            // 36.
            foreach (var (level, inEasyNormalSplit, inNormalHardSplit) in new[] { (GameDifficulty.Easy, "Blooglet", "Bloog"), (GameDifficulty.Hard, "Bloog", "Blooguard") })
            {
                fixture.ViewManager.SaveData.Difficulty = level;
                GameplayView view = fixture.StartLevel(21);
                // Finds the one enemy at the centre of the tile column, at Y 256.
                BaseEntity At(int tileX) => GameFixture.Entities(view).Single(e => e is GameEnemy && e.Position == new Point(tileX * 16 + 8, 256));
                Assert.Equal(inEasyNormalSplit + "Entity", At(33).GetType().Name);
                Assert.Equal(inNormalHardSplit + "Entity", At(36).GetType().Name);
                // The sprites at columns 17 and 26 are the same on both difficulties, so paint
                // icons set the colour whatever the difficulty.
                Assert.Same(fixture.ViewManager.SpriteManager.GetSprite("data/sprites/bloog_yellow.txt"), At(17).Sprite);
                Assert.Same(fixture.ViewManager.SpriteManager.GetSprite("data/sprites/blooguard_blue.txt"), At(26).Sprite);
            }
        }
        finally
        {
            fixture.ViewManager.SaveData.Difficulty = difficulty;
        }
    }

    [Fact]
    public void MapThreeSwitchesTilesAndShowsFlagsForCompletedLevelsAndSecrets()
    {
        SaveData saveData = fixture.ViewManager.SaveData;
        // A cleared save gives the map with no progress, and the finally block clears it again for
        // later tests.
        saveData.Clear();
        try
        {
            GameplayView map = fixture.StartLevel(63);
            Assert.Equal([27, 27, 25], new[] { map.Level.Layers[1].GetTileIndex(30, 9), map.Level.Layers[1].GetTileIndex(34, 9), map.Level.Layers[1].GetTileIndex(34, 8) });
            // There is no flag decoration at (28, 13) before level 25 is completed.
            Assert.DoesNotContain(GameFixture.Entities(map), e => e is DecorationEntity && e.Position == new Point(28 * 16 + 8, 13 * 16));

            saveData[25].Completed = true;
            saveData.UnlockedSecretLevels[1] = true;
            map = fixture.StartLevel(63);
            // Level 25 removes its rock and gets its flag; secret 1 removes one tile and adds another.
            Assert.Equal([24, 24, 26], new[] { map.Level.Layers[1].GetTileIndex(30, 9), map.Level.Layers[1].GetTileIndex(34, 9), map.Level.Layers[1].GetTileIndex(34, 8) });
            // The tile at (30, 9) that was removed is no longer solid.
            Assert.Equal(TileSolidity.NonSolid, map.SolidityMap[30 * 16 + 8, 9 * 16 + 8]);
            Assert.Contains(GameFixture.Entities(map), e => e is DecorationEntity && e.Position == new Point(28 * 16 + 8, 13 * 16));
        }
        finally
        {
            saveData.Clear();
        }
    }
}
