using GalaxyReimagined.Demos;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// Shows the last frame of the previous view (and the level's entrance text) for one frame,
    /// then builds the level's GameplayView and hands over to it.
    /// </summary>
    internal class LoadLevelView : BaseView
    {
        private readonly Texture2D _Background;
        private readonly Level _Level;
        private readonly int _LevelIndex;
        private readonly CheckpointData? _Checkpoint;
        private readonly Demo? _Demo;

        protected override bool HasFade => false;

        public LoadLevelView(ViewManager viewManager, Texture2D background, int levelIndex, CheckpointData? checkpoint, bool flag) : base(viewManager)
        {
            _Background = background;
            _LevelIndex = levelIndex;
            _Checkpoint = checkpoint;
            _Level = new Level(Tileset);
            LevelFile.LoadLevelFromFile(FindLevelFilename(levelIndex), _Level);
        }

        public LoadLevelView(ViewManager viewManager, Texture2D background, Demo demo, bool flag) : this(viewManager, background, demo.LevelIndex, demo.Checkpoint, flag)
        {
            _Demo = demo;
        }

        /// <summary>
        /// The file in data/levels/ whose name starts with the level number in two digits, or ""
        /// when there is none.
        /// </summary>
        public static string FindLevelFilename(int levelIndex, bool flag = false)
        {
            if (!Directory.Exists(PathConstants.LEVELS_FOLDER))
                return "";
            return Directory.GetFiles(PathConstants.LEVELS_FOLDER, $"{levelIndex:00}*.txt").Order().FirstOrDefault() ?? "";
        }

        protected override void DoInitialize()
        {
        }

        protected override void DoPostEntityUpdate()
        {
            SwitchToNewView(new GameplayView(ViewManager, _Level, _LevelIndex, _Checkpoint, _Demo));
        }

        protected override void DoPreEntityRender()
        {
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            SpriteBatch.Draw(_Background, new Rectangle(Point.Zero, CanvasSize), Color.White);
            if (_Level.EntranceText != "")
                ViewManager.MediumFont.RenderSingleLine(SpriteBatch, _Level.EntranceText, new Point(CanvasSize.X / 2, CanvasSize.Y / 2), 0, 0, Palette.White);
            SpriteBatch.End();
        }
    }
}
