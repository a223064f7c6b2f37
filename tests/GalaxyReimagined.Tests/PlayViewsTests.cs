using System.Reflection;
using GalaxyReimagined.Debugging;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Tests;

/// <summary>
/// Tests in the "Game" collection run one at a time on a shared fixture. That matters because these
/// tests change its save data and the static Cheats flags.
/// </summary>
[Collection("Game")]
public class PlayViewsTests(GameFixture fixture)
{
    /// <summary>
    /// Calls a private parameterless instance method by name. If no such method exists, GetMethod
    /// returns null and the '!' turns that into a NullReferenceException.
    /// </summary>
    private static void Invoke(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, null);

    /// <summary>
    /// Opens the pause menu in a level and chooses an option, as confirming it does.
    /// </summary>
    private void Pause(int level, int option)
    {
        GameplayView view = fixture.StartLevel(level);
        fixture.Run(2);
        Invoke(view, "OpenPauseMenu");
        PauseView pause = Assert.IsType<PauseView>(GameFixture.Top(fixture.ViewManager));
        // The option goes to the pause view's callback before the view is closed.
        pause.OnConfirmOption!(option);
        pause.Close();
    }

    [Fact]
    public void PauseOptionsDoWhatTheySay()
    {
        // Progress left by earlier tests in the shared save could change which view an option
        // leads to.
        fixture.ViewManager.SaveData.Clear();
        Pause(1, PauseView.OPTION_EXIT_TO_MENU);
        // The new top view is checked only after 40 updates, so an option's switch may take
        // several updates to complete.
        fixture.Run(40);
        Assert.IsType<MenuView>(GameFixture.Top(fixture.ViewManager));

        Pause(1, PauseView.OPTION_EXIT_TO_MAP);
        fixture.Run(40);
        Assert.True(Assert.IsType<GameplayView>(GameFixture.Top(fixture.ViewManager)).IsMap);

        Pause(1, PauseView.OPTION_RESTART_LEVEL);
        fixture.Run(40);
        Assert.Equal(1, Assert.IsType<GameplayView>(GameFixture.Top(fixture.ViewManager)).LevelIndex);

        Pause(1, PauseView.OPTION_UNPAUSE);
        fixture.Run(3);
        Assert.IsType<GameplayView>(GameFixture.Top(fixture.ViewManager));
    }

    [Fact]
    public void MinimapDrawsKeenOverEveryOtherDot()
    {
        GameplayView view = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL);
        fixture.Run(2);
        MinimapView minimap = new(fixture.ViewManager, view, view.ScrollEntity.Parent);
        fixture.ViewManager.AddViewToStack(minimap);
        fixture.Run(1);
        // Dots must come in ascending MinimapPriority, so later dots draw over earlier ones. Keen
        // has to be the very last dot.
        var dots = minimap.GetDots().ToList();
        Assert.IsType<KeenEntity>(dots[^1]);
        Assert.Contains(dots, d => d.MinimapColor == MinimapView.POINT_ITEM_COLOR);
        Assert.Equal(dots.Select(d => d.MinimapPriority).Order(), dots.Select(d => d.MinimapPriority));
    }

    [Fact]
    public void PopupSequenceShowsEachTextbankEntryThenCallsBack()
    {
        GameplayView view = fixture.StartLevel(Constants.NEW_GAME_START_LEVEL);
        var entries = fixture.ViewManager.TextbankManager["Lindsey"].Texts;
        bool done = false;
        view.StartPopupSequence("Lindsey", () => done = true);
        // Exactly one popup is closed per textbank entry. The callback must not fire until the
        // last one is closed.
        foreach (var entry in entries)
        {
            Assert.False(done);
            PopupView popup = Assert.IsType<PopupView>(GameFixture.Top(fixture.ViewManager));
            popup.Close();
            fixture.Run(1);
        }
        Assert.True(done);
        // Without this check, an empty textbank would let the loop pass without checking anything.
        Assert.NotEmpty(entries);
    }

    [Fact]
    public void HintDisappearsOnceItsCriterionIsMet()
    {
        SaveData save = new();
        // Level 1's Tool hint holds only until slot 0 of the save has Pogo set.
        Assert.Equal(HintKind.Tool, LevelHintCriteria.GetLevelHintKind(1, save, save.GetCombinedData()));
        save[0].Pogo = true;
        Assert.Equal(HintKind.None, LevelHintCriteria.GetLevelHintKind(1, save, save.GetCombinedData()));
        // Mossy Ridge's progress hint is cleared once its gnosticene's rescue raised event 0.
        Assert.Equal(HintKind.Progress, LevelHintCriteria.GetLevelHintKind(3, save, save.GetCombinedData()));
        save.Events[0] = true;
        Assert.Equal(HintKind.None, LevelHintCriteria.GetLevelHintKind(3, save, save.GetCombinedData()));
    }

    [Fact]
    public void FinishingTheFinalLevelRunsEndingCreditsAndSummary()
    {
        // The final level's Completed flag is checked below, so it must start cleared.
        fixture.ViewManager.SaveData.Clear();
        GameplayView view = fixture.StartLevel(Constants.FINAL_LEVEL);
        fixture.Run(2);
        view.CompleteLevel();
        fixture.Run(30);
        ScrollingTextView ending = Assert.IsType<ScrollingTextView>(GameFixture.Top(fixture.ViewManager));
        Assert.True(fixture.ViewManager.SaveData[Constants.FINAL_LEVEL].Completed);
        // The factories are called directly, so the chain ending, credits, EndView is checked
        // without scrolling through the text.
        ScrollingTextView credits = Assert.IsType<ScrollingTextView>(ending.CreateNextViewFunction!());
        Assert.IsType<EndView>(credits.CreateNextViewFunction!());
    }

    [Fact]
    public void CheatsEndTheLevelAndGiveItems()
    {
        fixture.ViewManager.SaveData.Clear();
        GameplayView view = fixture.StartLevel(1);
        fixture.Run(2);
        KeenEntity keen = GameFixture.Keen(view);
        // Each cheat flag is applied in one update and then cleared, as the next asserts show.
        // Because the flags are static, one left set would leak into other tests.
        Cheats.ToolCheat = Cheats.GemCheat = true;
        fixture.Run(1);
        Assert.True(keen.HasPogo && keen.HasWetsuit && keen.HasGrapplingHook && keen.HasRadarChip && keen.StunnerAmmo > 0);
        Assert.All(keen.Gems, g => Assert.Equal(1, g));
        Assert.False(Cheats.ToolCheat || Cheats.GemCheat);
        Cheats.CheckpointCheat = true;
        fixture.Run(1);
        Assert.NotNull(view.Checkpoint);
        Cheats.EndLevel = true;
        fixture.Run(1);
        Assert.True(fixture.ViewManager.SaveData[1].Completed);
    }

    [Fact]
    public void StatsDumpListsEveryLevel()
    {
        StatsDump.Dump(fixture.ViewManager.Tileset);
        string[] rows = File.ReadAllLines("stats.csv");
        // The file is deleted before the assert, so a failing count still leaves no stats.csv in
        // the working directory.
        File.Delete("stats.csv");
        // Indices 0 to 98 are probed, and an empty filename means there is no level at that index.
        // The dump has one row per level plus one more.
        int levels = Enumerable.Range(0, 99).Count(i => LoadLevelView.FindLevelFilename(i) != "");
        Assert.Equal(levels + 1, rows.Length);
    }

    [Fact]
    public void MapDumpModeDrawsEachLevelThatStartsIntoAPicture()
    {
        fixture.StartLevel(1);
        // Starting the level without MapDumpMode must not write a picture, so the one read below
        // is known to come from the dump.
        Assert.False(File.Exists("Pebble Path.png"));
        Cheats.MapDumpMode = true;
        try
        {
            GameplayView view = fixture.StartLevel(1);
            using var picture = Microsoft.Xna.Framework.Graphics.Texture2D.FromFile(fixture.ViewManager.GraphicsDevice, "Pebble Path.png");
            // The picture has 16 pixels per tile in each direction.
            Assert.Equal((view.Level.Width * 16, view.Level.Height * 16), (picture.Width, picture.Height));
        }
        finally
        {
            // MapDumpMode is static, so it is reset here even if the test fails.
            Cheats.MapDumpMode = false;
            File.Delete("Pebble Path.png");
        }
    }

    /// <summary>
    /// Plays a level, touches each of its batteries and gnosticenes, and completes it.
    /// </summary>
    private void CollectAndComplete(int level)
    {
        GameplayView view = fixture.StartLevel(level);
        fixture.Run(1);
        // The list is copied before the loop because touched targets get Remove set during it.
        // Each target is tried for at most 120 updates.
        foreach (var target in GameFixture.Entities(view).Where(e => e is BatteryEntity || e is GnosticeneEntity { Rescued: false }).ToList())
            for (int i = 0; i < 120 && !target.Remove; i++)
            {
                // Keen is put back on the target every update until the target is removed.
                GameFixture.Keen(view).Position = target.Position;
                fixture.RunClosingPopup();
            }
        view.CompleteLevel();
    }

    /// <summary>
    /// Walks right from a level's start until the event is raised.
    /// </summary>
    private bool WalkToEvent(int level, int index)
    {
        // EndFrame is far beyond the 400 updates below, so Right stays held for the whole walk.
        Demos.Demo demo = new() { LevelIndex = level, EndFrame = 100000 };
        demo.Keys.Add(new Demos.DemoKeyEntry(1, Input.KeyFunctions.Right));
        fixture.StartLevel(level, null, demo);
        for (int i = 0; i < 400 && !fixture.ViewManager.SaveData.Events[index]; i++)
            fixture.RunClosingPopup();
        return fixture.ViewManager.SaveData.Events[index];
    }

    [Fact]
    public void RescuedGnosticenesAndBatteriesOpenWorldsTwoAndThree()
    {
        SaveData save = fixture.ViewManager.SaveData;
        // The save is shared with other tests, so it is cleared both before and after.
        save.Clear();
        CollectAndComplete(2);
        Assert.True(WalkToEvent(3, 0));
        // After level 2's batteries and gnosticenes and event 0, two destinations are open. Levels
        // 10 and 12 and event 1 make it three.
        Assert.Equal(2, SelectWorldView.GetAvailableDestinationCount(save));
        CollectAndComplete(10);
        CollectAndComplete(12);
        Assert.True(WalkToEvent(14, 1));
        Assert.Equal(3, SelectWorldView.GetAvailableDestinationCount(save));
        save.Clear();
    }
}
