using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Files;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Tests;

[Collection("Game")]
public class DemoTests(GameFixture fixture)
{
    private Point PlayDemo(Demo demo, int updates)
    {
        GameplayView view = fixture.StartLevel(demo.LevelIndex, demo.Checkpoint, demo);
        fixture.Run(updates);
        return GameFixture.Entities(view).OfType<KeenEntity>().Single().InternalPosition;
    }

    [Fact]
    public void ShippedDemoMovesKeenTheSameWayEachTime()
    {
        Demo demo = new();
        demo.LoadFromDataItem(DataItemReader.LoadFromFile("data/demo/00.txt"));
        Point first = PlayDemo(demo, 300);
        Assert.NotEqual(demo.Checkpoint.Position, first);
        Assert.Equal(first, PlayDemo(demo, 300));
    }

    [Fact]
    public void DemoReturnsToTheMenuAtItsEndFrame()
    {
        Demo demo = new();
        demo.LoadFromDataItem(DataItemReader.LoadFromFile("data/demo/00.txt"));
        demo.EndFrame = 20;
        PlayDemo(demo, 50);
        Assert.IsType<MenuView>(GameFixture.Top(fixture.ViewManager));
    }
}
