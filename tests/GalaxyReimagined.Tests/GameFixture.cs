using System.Reflection;
using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Tests;

/// <summary>
/// Starts the real game once (under Xvfb) in the folder that holds data/, with saves and settings
/// in a temporary folder, and gives the tests a ViewManager on its graphics device.
/// </summary>
public sealed class GameFixture : IDisposable
{
    internal static readonly Rectangle WINDOW = new(0, 0, 640, 400);
    internal readonly GalaxyGame Game;
    internal ViewManager ViewManager;

    public GameFixture()
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "data")))
            dir = Path.GetDirectoryName(dir)!;
        Directory.SetCurrentDirectory(dir);
        string home = Path.Combine(Path.GetTempPath(), "galaxy-tests-" + Environment.ProcessId, "data");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        Game = new GalaxyGame();
        Game.RunOneFrame();
        ViewManager = NewViewManager();
    }

    internal ViewManager NewViewManager() => new(Game.GraphicsDevice);

    internal static List<BaseView> Stack(ViewManager viewManager) =>
        (List<BaseView>)typeof(ViewManager).GetField("_ViewStack", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(viewManager)!;

    internal static BaseView Top(ViewManager viewManager) => Stack(viewManager)[^1];

    /// <summary>
    /// Runs the view stack for a number of updates, rendering each frame as the game does.
    /// </summary>
    internal void Run(int updates, ViewManager? viewManager = null)
    {
        viewManager ??= ViewManager;
        for (int i = 0; i < updates; i++)
        {
            viewManager.UpdateCurrentView(WINDOW);
            viewManager.RenderCurrentView();
        }
    }

    /// <summary>
    /// Runs one update, first closing the popup that a picked-up tool or a rescue opens.
    /// </summary>
    internal void RunClosingPopup()
    {
        if (Top(ViewManager) is PopupView popup)
            popup.Close();
        Run(1);
    }

    /// <summary>
    /// Builds a level's GameplayView as LoadLevelView does and puts it on a fresh stack.
    /// </summary>
    internal GameplayView StartLevel(int levelIndex, CheckpointData? checkpoint = null, Demo? demo = null)
    {
        Stack(ViewManager).Clear();
        Level level = new(ViewManager.Tileset);
        LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(levelIndex), level);
        GameplayView view = new(ViewManager, level, levelIndex, checkpoint, demo);
        ViewManager.AddViewToStack(view);
        return view;
    }

    internal static IEnumerable<BaseEntity> Entities(BaseView view) => view.ScrollEntity.Parent.Children;

    internal static Entities.Game.KeenEntity Keen(BaseView view) => Entities(view).OfType<Entities.Game.KeenEntity>().Single();

    public void Dispose() => Game.Dispose();
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
