using GalaxyReimagined.Files;
using GalaxyReimagined.Import;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined
{
    /// <summary>
    /// The MonoGame host: runs 60 fixed updates a second and hands each update and draw to the
    /// ViewManager, which starts on the title menu.
    /// </summary>
    internal class GalaxyGame : Game
    {
        private readonly GraphicsDeviceManager _Graphics;
        private ViewManager? _ViewManager;
        private Point _WindowSize;
        private readonly bool _ImportTiled;

        /// <param name="importTiled">Turn data/raw/Maps/*.tmx into level files and exit.</param>
        public GalaxyGame(bool importTiled = false)
        {
            _ImportTiled = importTiled;
            _Graphics = new GraphicsDeviceManager(this);
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / Constants.FRAMES_PER_SECOND);
            IsMouseVisible = true;
            Window.Title = "Galaxy Reimagined";
            DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            _WindowSize = new Point(display.Width, display.Height);
            if (File.Exists(PathConstants.GetConfigFilePath()))
                _WindowSize = DataItemReader.LoadFromFile(PathConstants.GetConfigFilePath()).GetOrAddChild("GRAPHICS").GetChildValuePoint("WINDOW_SIZE", _WindowSize);
            // A window as large as the display is the fullscreen setting, which the config leaves out.
            // It is shown as a borderless window covering the display, which also works where no window manager runs.
            Window.IsBorderless = _WindowSize.X == display.Width && _WindowSize.Y == display.Height;
            _Graphics.PreferredBackBufferWidth = _WindowSize.X;
            _Graphics.PreferredBackBufferHeight = _WindowSize.Y;
        }

        protected override void LoadContent()
        {
            _ViewManager = new ViewManager(GraphicsDevice) { NewDesiredWindowSize = _WindowSize };
            if (_ImportTiled)
            {
                KeenTiledImport.ImportAllTiledLevels(_ViewManager.Tileset);
                Exit();
                return;
            }
            _ViewManager.AddViewToStack(new MenuView(_ViewManager));
        }

        protected override void Update(GameTime gameTime)
        {
            _ViewManager!.UpdateCurrentView(GraphicsDevice.PresentationParameters.Bounds);
            if (_ViewManager.Terminate)
                Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            _ViewManager!.RenderCurrentView();
            base.Draw(gameTime);
        }
    }
}
