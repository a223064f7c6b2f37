/*
 * Checks that player progress and settings survive a save and reload. A SaveData is written to a
 * temp file and read back, and Clear and the completion percentage are checked against the static
 * IdealSaveData and its level lists. Settings go through a ViewManager into a config file that a
 * second ViewManager reads when it is built. The control-editor views are driven by simulated key
 * presses. The view tests get their ViewManagers and updates from the shared "Game" fixture. Press
 * makes MonoGame report a key as held by editing the Keyboard class's private static key list
 * through reflection.
 */
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Tests;

/// <summary>
/// Every test class in the "Game" collection shares one GameFixture, and xUnit does not run tests
/// of one collection in parallel, so static game state is touched by one test at a time.
/// </summary>
[Collection("Game")]
public class SaveDataTests(GameFixture fixture)
{
    [Fact]
    public void SaveWrittenAndReadBackKeepsEveryField()
    {
        // EnableHints is set false here but is asserted true after loading, so the file does not
        // carry that flag into the loaded object; SaveSlot 3 is likewise not carried over.
        SaveData save = new() { SaveSlot = 3, Difficulty = GameDifficulty.Hard, CurrentLevel = 2, LastMapPosition = new Point(640, 1280), LivesLostCount = 4, DeathCount = 1, EnableHints = false };
        save.Events[1] = true;
        save.UnlockedSecretLevels[0] = true;
        save.SecretTriggerOnMapLoad[1] = true;
        save.Checkpoint = new CheckpointData { LevelIndex = 2, Position = new Point(100, 200), Score = 700 };
        save.Checkpoint.Switches.Add(5);
        save[2].Completed = true;
        save[2].HighScore = 1500;
        save[2].Pogo = true;
        save[2].Gnosticenes[3] = true;
        // The process id in the file name keeps test processes running side by side from writing
        // the same file.
        string path = Path.Combine(Path.GetTempPath(), $"save-test-{Environment.ProcessId}.txt");
        save.SaveToFile(path);

        // The target starts with slot 7 and level 5 completed, which shows that loading keeps the
        // slot but replaces the per-level data.
        SaveData loaded = new() { SaveSlot = 7 };
        loaded[5].Completed = true;
        loaded.LoadFromFile(path);

        Assert.Equal(7, loaded.SaveSlot);
        Assert.True(loaded.EnableHints);
        // One tuple compares all five scalar fields in a single assertion, so a failure prints all
        // of them together.
        Assert.Equal((GameDifficulty.Hard, 2, new Point(640, 1280), 4, 1), (loaded.Difficulty, loaded.CurrentLevel, loaded.LastMapPosition, loaded.LivesLostCount, loaded.DeathCount));
        Assert.Equal(save.Events, loaded.Events);
        Assert.Equal(save.UnlockedSecretLevels, loaded.UnlockedSecretLevels);
        Assert.Equal(save.SecretTriggerOnMapLoad, loaded.SecretTriggerOnMapLoad);
        Assert.Equal((2, new Point(100, 200), 700), (loaded.Checkpoint.LevelIndex, loaded.Checkpoint.Position, loaded.Checkpoint.Score));
        Assert.Equal([5], loaded.Checkpoint.Switches);
        Assert.Equal((true, 1500, true, true), (loaded[2].Completed, loaded[2].HighScore, loaded[2].Pogo, loaded[2].Gnosticenes[3]));
        Assert.False(loaded[5].Completed);
    }

    [Fact]
    public void ClearStartsANewGameAtTheStartLevel()
    {
        // EnableHints is set false before Clear and is still false after it, so Clear resets
        // progress but not this setting.
        SaveData save = new() { CurrentLevel = 12, DeathCount = 3, EnableHints = false };
        save[12].Completed = true;
        save.Events[0] = true;
        save.Clear();
        Assert.Equal(Constants.NEW_GAME_START_LEVEL, save.CurrentLevel);
        Assert.Equal(0, save.DeathCount);
        Assert.False(save[12].Completed || save.Events[0]);
        Assert.False(save.EnableHints);
    }

    [Fact]
    public void CompletionPercentIgnoresMapsAndLetsSecretLevelsPassOneHundred()
    {
        // IdealSaveData is static and shared by every test, so a copy is taken here and restored
        // in the finally block.
        var ideal = new Dictionary<int, LevelSaveData>(SaveData.IdealSaveData);
        try
        {
            SaveData.IdealSaveData.Clear();
            // The first entry of each list is used: a map level that the percentage skips, and a
            // secret level that counts on top of 100.
            int map = SaveData.IGNORE_IN_PERCENT_LEVELS[0], secret = SaveData.BEYOND_100_PERCENT_LEVELS[0];
            // Each of the three levels gets an ideal record with four flags, so only level 1 makes
            // up the 100 percent.
            foreach (int level in new[] { 1, map, secret })
                SaveData.IdealSaveData[level] = new LevelSaveData { Completed = true, NoCheckpoints = true, Perfect = true, Pogo = true };
            SaveData save = new();
            save[map].Completed = true;
            // The map is completed but ignored, so the result is still 0.
            Assert.Equal(0, save.CompletionPercent);
            save[1].Completed = save[1].NoCheckpoints = true;
            // Two of level 1's four flags give 2/4 of 100, which is 50.
            Assert.Equal(50, save.CompletionPercent);
            save[1].Perfect = save[1].Pogo = true;
            save[secret].Completed = true;
            // All four flags of level 1 give 100, and one of the secret level's four flags adds
            // 25, for 125.
            Assert.Equal(125, save.CompletionPercent);
            // Three levels are marked completed, yet both argument pairs count only one of them.
            Assert.Equal((1, 1), (save.GetCompleteLevels(false, false), save.GetCompleteLevels(true, true)));
        }
        finally
        {
            SaveData.IdealSaveData.Clear();
            foreach (var (level, data) in ideal)
                SaveData.IdealSaveData[level] = data;
        }
    }

    [Fact]
    public void SettingsWrittenAreInForceAtTheNextStart()
    {
        ViewManager viewManager = fixture.NewViewManager();
        viewManager.MappedInput.KeyMappings[Keys.K] = KeyFunctions.Jump;
        viewManager.AudioManager.Music.Volume = 0.3f;
        viewManager.AudioManager.Sound.Volume = 0.6f;
        viewManager.SaveData.EnableHints = false;
        viewManager.CanvasScaling = CanvasScalingType.Stretch;
        viewManager.ScreenSmoothing = ScreenSmoothing.Linear;
        viewManager.NewDesiredWindowSize = new Point(640, 400);
        // Writes the key mapping, volumes, hint flag, scaling and smoothing to the config file in
        // the fixture's data folder.
        viewManager.SaveSettings();
        // The fixture's data folder did not exist before the game started.
        Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, "GalaxyReimagined", "config.txt")));

        ViewManager restarted = fixture.NewViewManager();
        // The config file is deleted once the second manager has been built, and the assertions
        // below still pass, so the settings were read during construction; deleting it also gives
        // later tests the default settings.
        File.Delete(PathConstants.GetConfigFilePath());
        Assert.Equal(KeyFunctions.Jump, restarted.MappedInput.KeyMappings[Keys.K]);
        // The third argument compares to three decimal places, which allows for rounding of the
        // stored volume.
        Assert.Equal(0.3f, restarted.AudioManager.Music.Volume, 3);
        Assert.Equal(0.6f, restarted.AudioManager.Sound.Volume, 3);
        Assert.False(restarted.SaveData.EnableHints);
        Assert.Equal((CanvasScalingType.Stretch, ScreenSmoothing.Linear), (restarted.CanvasScaling, restarted.ScreenSmoothing));
    }

    [Fact]
    public void ControlEditorBindsTheNextPressedKeyInPlaceOfTheOldOnes()
    {
        ViewManager viewManager = fixture.NewViewManager();
        MenuView menu = new(viewManager);
        viewManager.AddViewToStack(menu);
        EditControlsViewKeyboard editor = new(viewManager, menu, KeyFunctions.Jump);
        viewManager.AddViewToStack(editor);
        // Two updates make the editor the active view before the key goes down.
        fixture.Run(2, viewManager);
        Press(viewManager, Keys.K);
        Assert.True(editor.Finished);
        // K is the only key left bound to Jump, so the keys Jump had before were removed, not kept
        // alongside it.
        Assert.Equal([Keys.K], viewManager.MappedInput.KeyMappings.Where(m => m.Value == KeyFunctions.Jump).Select(m => m.Key));
    }

    [Fact]
    public void EscapeLeavesTheGamepadPromptWithTheBindingsUnchanged()
    {
        ViewManager viewManager = fixture.NewViewManager();
        MenuView menu = new(viewManager);
        viewManager.AddViewToStack(menu);
        fixture.Run(5, viewManager);
        Press(viewManager, Keys.Enter);
        // After the first Enter the menu gets 120 updates before its gamepad options are built
        // directly.
        fixture.Run(120, viewManager);
        menu.MakeGamepadControlsOptions();
        // ToList takes a snapshot, so the later comparison is not made against the live mapping.
        var before = viewManager.MappedInput.ButtonMappings.ToList();
        Press(viewManager, Keys.Enter);
        fixture.Run(5, viewManager);
        Assert.IsType<EditControlsViewGamepad>(GameFixture.Top(viewManager));
        Press(viewManager, Keys.Escape);
        fixture.Run(2, viewManager);
        Assert.Same(menu, GameFixture.Top(viewManager));
        Assert.Equal(before, viewManager.MappedInput.ButtonMappings.ToList());
    }

    /// <summary>
    /// Holds a key down for one update.
    /// </summary>
    private void Press(ViewManager viewManager, Keys key)
    {
        // MonoGame's Keyboard keeps the pressed keys in a private static list, and adding to it
        // makes the game see the key as held.
        var pressed = (List<Keys>)typeof(Keyboard).GetField("_keys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        pressed.Add(key);
        try
        {
            fixture.Run(1, viewManager);
        }
        finally
        {
            // Removing the key in finally keeps it from staying held for later tests if the update
            // throws.
            pressed.Remove(key);
        }
    }
}
