using GalaxyReimagined.Debugging;
using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Files;
using GalaxyReimagined.Misc;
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
        return GameFixture.Keen(view).InternalPosition;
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

    [Fact]
    public void RecordedDemoIsWrittenAsTheNextNumberedFileAndReplays()
    {
        Cheats.RecordDemoMode = true;
        string[] before = Directory.GetFiles(PathConstants.DEMO_FOLDER);
        try
        {
            GameplayView view = fixture.StartLevel(58);
            fixture.Run(30);
            view.CompleteLevel();
        }
        finally
        {
            Cheats.RecordDemoMode = false;
        }
        string file = Assert.Single(Directory.GetFiles(PathConstants.DEMO_FOLDER).Except(before));
        Demo demo = new();
        demo.LoadFromDataItem(DataItemReader.LoadFromFile(file));
        File.Delete(file);
        Assert.Equal($"{before.Length:00}.txt", Path.GetFileName(file));
        Assert.Equal((58, 30), (demo.LevelIndex, demo.EndFrame));
        Assert.Equal(demo.Checkpoint.Position, PlayDemo(demo, 0));
    }
}
