using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Entities.Map;
using GalaxyReimagined.Input;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

using static GalaxyReimagined.Tests.GameFixture;

namespace GalaxyReimagined.Tests;

[Collection("Game")]
public class GameplayTests(GameFixture fixture)
{
    [Fact]
    public void LevelLoadsAndKeenStandsOnItsFloor()
    {
        GameplayView view = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL);
        fixture.Run(60);
        KeenEntity keen = Keen(view);
        Point feet = keen.Position;
        fixture.Run(10);
        Assert.Equal(feet, keen.Position);
        Assert.NotEqual(TileSolidity.NonSolid, view.SolidityMap[feet.X, feet.Y]);
        Assert.Contains(GameFixture.Entities(view), e => e is StatusBoxEntity);
    }

    [Fact]
    public void WalkingOutOfALevelCompletesItAndReturnsToItsMap()
    {
        fixture.ViewManager.SaveData.Clear();
        GameplayView view = fixture.StartLevel(58);
        fixture.Run(2);
        KeenEntity keen = Keen(view);
        keen.Position = new Point(view.Level.Width * 16 - 4, keen.Position.Y);
        fixture.Run(60);
        Assert.True(fixture.ViewManager.SaveData[58].Completed);
        Assert.Equal(view.Level.SetMapLevel, fixture.ViewManager.SaveData.CurrentLevel);
        GameplayView map = Assert.IsType<GameplayView>(GameFixture.Top(fixture.ViewManager));
        Assert.True(map.IsMap);
        Assert.Equal(view.Level.SetMapLevel, map.LevelIndex);
    }

    [Fact]
    public void DeathWithNoLivesLeftOpensTheFailPopup()
    {
        GameplayView view = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL);
        fixture.Run(5);
        Keen(view).Die(KeenDeathForceLevel.InstantKill);
        fixture.Run(300);
        Assert.IsType<FailLevelView>(GameFixture.Top(fixture.ViewManager));
        Assert.True(Keen(view).Lives <= 0);
    }

    [Fact]
    public void MapPlacesAnEntranceForEachLevelLinkAndTheInfoBox()
    {
        GameplayView map = fixture.StartLevel(Constants.NEW_GAME_MAP_LEVEL);
        fixture.Run(2);
        var warps = GameFixture.Entities(map).OfType<LevelWarpEntity>().Select(w => w.LevelIndex).ToList();
        Assert.Contains(1, warps);
        Assert.All(warps, w => Assert.NotEqual("", LoadLevelView.FindLevelFilename(w)));
        Assert.Contains(GameFixture.Entities(map), e => e is LevelInfoBoxEntity);
        Assert.True(Keen(map).IsMapKeen);
    }

    [Fact]
    public void ApplySwitchChangesEveryTileCarryingTheLink()
    {
        GameplayView view = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL);
        LevelIcon marked = view.Level.Icons.First(i => i.Link >= 0 && view.Level.Layers[1].GetTileInfo(i.Position.X, i.Position.Y).SwitchNextTile != 0);
        Tilemap layer = view.Level.Layers[1];
        int next = layer.GetTileInfo(marked.Position.X, marked.Position.Y).SwitchNextTile;
        view.ApplySwitch(marked.Link);
        Assert.Equal(next, layer.GetTileIndex(marked.Position.X, marked.Position.Y));
        Assert.Contains(marked.Position, view.NeedRegenerateSolidityMapTiles);
    }

    [Fact]
    public void CheckpointRestartLeavesCollectedItemsOut()
    {
        GameplayView view = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL);
        fixture.Run(2);
        PointsEntity item = GameFixture.Entities(view).OfType<PointsEntity>().First();
        view.RegisterCollectedItem(item.Position);
        view.Score = 300;
        KeenEntity keen = Keen(view);
        view.SetCheckpoint(keen.InternalPosition, true);

        GameplayView restarted = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL, view.Checkpoint);
        Assert.DoesNotContain(GameFixture.Entities(restarted).OfType<PointsEntity>(), p => p.Position == item.Position);
        Assert.Equal(300, restarted.Score);
        Assert.Equal(keen.InternalPosition, Keen(restarted).InternalPosition);
        Assert.True(Keen(restarted).Direction < 0);
    }

    [Fact]
    public void FindLevelFilenameMatchesTheTwoDigitPrefix()
    {
        Assert.StartsWith("data/levels/00", LoadLevelView.FindLevelFilename(0));
        Assert.StartsWith("data/levels/61", LoadLevelView.FindLevelFilename(61));
        Assert.Equal("", LoadLevelView.FindLevelFilename(99));
    }
}
