/*
 * Drives the title screen and its nested menus. A compuwrist graphic slides up over the title art
 * after the first key or button press, and its small display shows a header, a list of selectable
 * options and a footer. Each menu page is built by a Make... method that replaces _Header,
 * _Options, _SelectedOptionIndex and _CancelAction, and usually also _Footer and the demo timer.
 * Each option's action either builds another page or leaves the view for gameplay, a demo,
 * quitting or a control-editing view. DoPreEntityUpdate advances the slide, the idle demo
 * countdown and navigation through a fixed internal input mapping. DoPreEntityRender draws the
 * current page into an off-screen target and then composites it onto the canvas.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalaxyReimagined.Fonts;
using GalaxyReimagined.Input;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Files;
using GalaxyReimagined.Demos;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// All behaviour runs through the overridden BaseView hooks: UpdateCustomInputManagers and
    /// DoPreEntityUpdate for input, and DoPreEntityRender for drawing.
    /// </summary>
    internal class MenuView : BaseView
    {
        /// <summary>
        /// Off-screen target the size of the compuwrist's display area. RenderCompuwristScreen
        /// draws the menu text into it each frame, so text coordinates are relative to the display
        /// rather than the canvas.
        /// </summary>
        private readonly RenderTarget2D CompuwristScreen;
        /// <summary>
        /// Where the display area sits on the compuwrist graphic, in canvas pixels. Its Y is
        /// shifted by _CompuwristY when composited, and Width / 2 (77) is the x used for every text
        /// line.
        /// </summary>
        private static readonly Rectangle COMPUWRIST_SCREEN_RECTANGLE = new Rectangle(77, 51, 155, 97);

        /// <summary>
        /// Vertical offset of the compuwrist graphic. It starts at the canvas height, which places
        /// the graphic just below the visible canvas, and counts down to 0, where it is fully in
        /// place. Selecting and cancelling only work at exactly 0.
        /// </summary>
        private int _CompuwristY;
        /// <summary>
        /// Set by the first key or button press; nothing in this view sets it back to false.
        /// </summary>
        private bool _OpenedMenu;
        /// <summary>
        /// Set by any press while the slide is under way. It switches to larger step sizes and lets
        /// up/down move the cursor before the slide finishes.
        /// </summary>
        private bool _FasterOpenMenu;
        /// <summary>
        /// Index into _Options. Navigation keeps it within 0..Count-1, but page builders assign it
        /// directly, so each builder must choose a value valid for the page it builds.
        /// </summary>
        private int _SelectedOptionIndex;
        private string _Header = "";
        private string _Footer = "";
        /// <summary>
        /// Cleared and refilled by every page builder. Rendering and navigation always read the
        /// current contents.
        /// </summary>
        private readonly List<MenuOption> _Options = new List<MenuOption>();
        /// <summary>
        /// Computed once in DoInitialize. Saves written later in this view's life are not noticed
        /// until it is initialized again.
        /// </summary>
        private bool _HasSaveFiles;
        /// <summary>
        /// Number of updates during which navigation, confirm and cancel are ignored. It is set
        /// after pushing a control-editing view and counted down at the end of each update.
        /// </summary>
        private int _InputFreezeUpdates;
        /// <summary>
        /// Runs when Cancel is pressed. The main menu sets a no-op; submenus point it at their
        /// parent page builder.
        /// </summary>
        private Action _CancelAction = () => { };
        /// <summary>
        /// Menu-only mapping with fixed keys and buttons, separate from the game's MappedInput that
        /// the controls pages edit. Rebinding or unbinding game controls therefore does not change
        /// how the menu is navigated.
        /// </summary>
        private MappedInput _InternalMappedInput;

        /// <summary>
        /// Fraction of the display width or height at which ChangeWindowSize stops offering a
        /// windowed size and uses the full display size instead.
        /// </summary>
        private const float MAXIMUM_SCREEN_COVERAGE_WINDOWED = 0.875f;
        /// <summary>
        /// Idle updates before a demo starts, counted once per call of DoPreEntityUpdate.
        /// </summary>
        private const int DEMO_DELAY_UPDATES = 900;
        /// <summary>
        /// Maximum SmallFont pixel width of a level name in a save-slot label before
        /// TruncateLevelName shortens it.
        /// </summary>
        private const int LEVEL_NAME_CUTOFF_WIDTH = 104;

        /// <summary>
        /// Static, so the demo rotation continues across MenuView instances instead of restarting
        /// at the first demo.
        /// </summary>
        private static int _DemoIndex = 0;
        /// <summary>
        /// -1 means no main menu choice has been made yet, so MakeMainMenuOptions picks a default.
        /// Otherwise the stored index is restored when returning to the main menu.
        /// </summary>
        private int _LastMainMenuIndex = -1;
        /// <summary>
        /// Slot last chosen for overwrite or difficulty. Entering New game from the main menu
        /// resets it to -1, so the slot list then opens at slot 0.
        /// </summary>
        private int _LastNewGameIndex = -1;

        private static Color TEXT_COLOR = Palette.DarkGreen;
        private static Color TEXT_COLOR_SELECTED = Palette.LightGreen;

        /// <summary>
        /// Set right before switching to a LoadLevelView, so HasFade reports false for that
        /// transition.
        /// </summary>
        private bool _BlockFade;
        /// <summary>
        /// Demo countdown. A positive value drops by one per update, 0 starts a demo, and a
        /// negative value (-1, set by submenus) skips the countdown.
        /// </summary>
        private int _DemoDelayUpdates;

        private GameFont MediumFont => ViewManager.MediumFont;
        private GameFont SmallFont => ViewManager.SmallFont;

        private Texture2D TitleGraphic => ViewManager.Graphics.Title;
        private Texture2D CompuwristGraphic => ViewManager.Graphics.Compuwrist;

        /// <summary>
        /// Version of the executing assembly, shown in the main menu footer.
        /// </summary>
        private string VersionString => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        protected override bool HasFade => !_BlockFade;

        /// <summary>
        /// Creates the render target once per view at the display-area size. The internal mapping
        /// stays empty until DoInitialize fills it.
        /// </summary>
        public MenuView(ViewManager viewManager) : base(viewManager)
        {
            this.CompuwristScreen = new RenderTarget2D(
                viewManager.GraphicsDevice,
                COMPUWRIST_SCREEN_RECTANGLE.Width,
                COMPUWRIST_SCREEN_RECTANGLE.Height
            );

            this._InternalMappedInput = new MappedInput(this.InputManager);
        }

        protected override void DoInitialize()
        {
            // Starts the compuwrist below the canvas so the slide begins from fully hidden.
            this._CompuwristY = CanvasSize.Y;
            AudioManager.Music.PlayMusic(PathConstants.TITLE_MUSIC);

            this._HasSaveFiles = false;
            // Stops at the first existing file. One save is enough to enable Load game and to
            // place the default cursor on it.
            for (int saveFileIndex = 0; saveFileIndex < Constants.SAVE_SLOTS; saveFileIndex++)
            {
                if (File.Exists(PathConstants.GetSaveFilePath(saveFileIndex)))
                {
                    this._HasSaveFiles = true;
                    break;
                }
            }

            // Must run before any update reads _InternalMappedInput.
            SetupInternalMappedInput();

            this.MakeMainMenuOptions();
        }

        /// <summary>
        /// Arrow keys and WASD map to directions. Space, Enter and the A and Start buttons map to
        /// Minimap; Escape, Backspace and the B and Back buttons map to Cancel. Navigation reads
        /// Up, Down and Cancel directly, and confirmation goes through Constants.CONFIRM_KEYS.
        /// </summary>
        private void SetupInternalMappedInput()
        {
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Left, KeyFunctions.Left);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Up, KeyFunctions.Up);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Right, KeyFunctions.Right);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Down, KeyFunctions.Down);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.A, KeyFunctions.Left);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.W, KeyFunctions.Up);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.D, KeyFunctions.Right);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.S, KeyFunctions.Down);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Space, KeyFunctions.Minimap);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Enter, KeyFunctions.Minimap);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Escape, KeyFunctions.Cancel);
            this._InternalMappedInput.KeyMappings.Add(Microsoft.Xna.Framework.Input.Keys.Back, KeyFunctions.Cancel);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.DPadLeft, KeyFunctions.Left);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.DPadUp, KeyFunctions.Up);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.DPadRight, KeyFunctions.Right);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.DPadDown, KeyFunctions.Down);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft, KeyFunctions.Left);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickUp, KeyFunctions.Up);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight, KeyFunctions.Right);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickDown, KeyFunctions.Down);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.A, KeyFunctions.Minimap);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.B, KeyFunctions.Cancel);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.Start, KeyFunctions.Minimap);
            this._InternalMappedInput.ButtonMappings.Add(Microsoft.Xna.Framework.Input.Buttons.Back, KeyFunctions.Cancel);
        }

        /// <summary>
        /// Refreshes the internal mapping each update so its GetStatus calls reflect this frame's
        /// input.
        /// </summary>
        protected override void UpdateCustomInputManagers()
        {
            this._InternalMappedInput.Update();
        }

        /// <summary>
        /// Works through its steps in a fixed order each update: demo countdown, demo-timer reset
        /// on any press, speed-up check, opening the menu, sliding the compuwrist, navigation, then
        /// the input-freeze countdown.
        /// </summary>
        protected override void DoPreEntityUpdate()
        {
            base.DoPreEntityUpdate();

            // Checked before the reset below, so a demo starts on the update after the counter
            // reached 0. A negative value skips both branches.
            if (this._DemoDelayUpdates == 0)
            {
                this.StartDemo();
            }
            else if (this._DemoDelayUpdates > 0)
            {
                this._DemoDelayUpdates -= 1;
            }

            // If any relevant button is pressed, reset the demo delay timer
            if (Utils.GetEnumValues<Microsoft.Xna.Framework.Input.Keys>().Any(k => this.InputManager.Keyboard.GetKeyStatus(k) == ButtonStatus.Pressed)
                || Utils.GetEnumValues<Microsoft.Xna.Framework.Input.Buttons>().Any(b => this.InputManager.Gamepad.GetButtonStatus(b) == ButtonStatus.Pressed))
            {
                // Every key and button value is scanned, not only the mapped ones. This assignment
                // happens whatever the current value is, so after a press on a submenu the -1
                // becomes a live countdown again.
                this._DemoDelayUpdates = DEMO_DELAY_UPDATES;
            }

            // If the menu is actively opening, check for them pressing a key to make it go faster
            if (this._OpenedMenu && this._CompuwristY > 0)
            {
                // Only reached once the menu was opened on an earlier update, because _OpenedMenu
                // is set further down. The press that opens the menu therefore never turns on the
                // faster slide by itself.
                if (Utils.GetEnumValues<Microsoft.Xna.Framework.Input.Keys>().Any(k => this.InputManager.Keyboard.GetKeyStatus(k) == ButtonStatus.Pressed)
                 || Utils.GetEnumValues<Microsoft.Xna.Framework.Input.Buttons>().Any(b => this.InputManager.Gamepad.GetButtonStatus(b) == ButtonStatus.Pressed))
                {
                    this._FasterOpenMenu = true;
                }
            }

            // Check for them wanting to actually open the menu
            if (!this._OpenedMenu)
            {
                // Any key or any gamepad button opens the menu, not just the mapped ones.
                bool activate = false;

                if (Utils.GetEnumValues<Microsoft.Xna.Framework.Input.Keys>().Any(k => this.InputManager.Keyboard.GetKeyStatus(k) == ButtonStatus.Pressed))
                {
                    activate = true;
                }
                else if (Utils.GetEnumValues<Microsoft.Xna.Framework.Input.Buttons>().Any(b => this.InputManager.Gamepad.GetButtonStatus(b) == ButtonStatus.Pressed))
                {
                    activate = true;
                }

                if (activate)
                {
                    AudioManager.Sound.PlaySound(SoundFilenames.ENTER_LEVEL);
                    // Title music stops when the menu opens. Within this view it is started again
                    // only in DoInitialize and in BeginGameplay for a new game.
                    AudioManager.Music.StopMusic();
                    this._OpenedMenu = true;
                }
            }

            // We're actively opening
            if (this._OpenedMenu)
            {
                // When you hold a button to open it quickly, the speed curve of opening is different
                if (this._FasterOpenMenu)
                {
                    // Fast curve: 12 px per update above 72, 9 above 32, 6 above 5, then a snap to
                    // 0. Starting from 80 the offsets are 68, 59, 50, 41, 32, 26, 20, 14, 8, 2, 0.
                    if (this._CompuwristY > 72)
                    {
                        this._CompuwristY -= 12;
                    }
                    else if (this._CompuwristY > 32)
                    {
                        this._CompuwristY -= 9;
                    }
                    else if (this._CompuwristY > 5)
                    {
                        this._CompuwristY -= 6;
                    }
                    else
                    {
                        this._CompuwristY = 0;
                    }
                }
                else
                {
                    // Normal curve: 4 px per update above 72, 3 above 32, 2 above 1, then 0. From
                    // 35 it goes 32, 30, 28 and on down to 4, 2, 0, while an odd value such as 3
                    // goes to 1 and then 0.
                    if (this._CompuwristY > 72)
                    {
                        this._CompuwristY -= 4;
                    }
                    else if (this._CompuwristY > 32)
                    {
                        this._CompuwristY -= 3;
                    }
                    else if (this._CompuwristY > 1)
                    {
                        this._CompuwristY -= 2;
                    }
                    else
                    {
                        this._CompuwristY = 0;
                    }
                }
            }

            // Handle menu navigation
            if (this._OpenedMenu)
            {
                // With the faster slide the cursor can already move during the slide. Without it,
                // no input is accepted until the compuwrist is in place.
                if (this._CompuwristY == 0 || this._FasterOpenMenu)
                {
                    // Blocked for a few updates after a control-editing view is pushed.
                    if (this._InputFreezeUpdates <= 0)
                    {
                        // Handle regular up/down inputs for selecting options
                        if (this._InternalMappedInput.GetStatus(KeyFunctions.Up) == ButtonStatus.Pressed && this._SelectedOptionIndex > 0)
                        {
                            // Up wins over Down when both report Pressed in the same update. The
                            // bounds checks stop the cursor at either end with no wraparound.
                            this._SelectedOptionIndex -= 1;
                        }
                        else if (this._InternalMappedInput.GetStatus(KeyFunctions.Down) == ButtonStatus.Pressed && this._SelectedOptionIndex < this._Options.Count - 1)
                        {
                            this._SelectedOptionIndex += 1;
                        }

                        // Handle selection/cancel
                        if (this._CompuwristY == 0)
                        {
                            // Cancel is checked first, so a press mapped both to Cancel and to a
                            // confirm function cancels.
                            if (this._InternalMappedInput.GetStatus(KeyFunctions.Cancel) == ButtonStatus.Pressed)
                            {
                                this._CancelAction.Invoke();
                            }
                            else
                            {
                                // The first confirm function reporting Pressed runs the selected
                                // option once. The action may rebuild _Options, so the loop breaks
                                // immediately afterwards.
                                foreach (KeyFunctions confirmKeyFunction in Constants.CONFIRM_KEYS)
                                {
                                    if (this._InternalMappedInput.GetStatus(confirmKeyFunction) == ButtonStatus.Pressed)
                                    {
                                        this._Options[this._SelectedOptionIndex].Action();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Update some counters
            if (this._InputFreezeUpdates > 0)
            {
                // When an option action sets this to 3 during update N, it is 2 after that update.
                // Navigation then stays off for updates N+1 and N+2 of this view and resumes at
                // N+3.
                this._InputFreezeUpdates -= 1;
            }
        }

        /// <summary>
        /// Draws in two passes. The menu text goes into CompuwristScreen first; then the target
        /// switches back to Canvas to draw the title art, the compuwrist and the finished screen,
        /// in that order so each layer covers the previous one.
        /// </summary>
        protected override void DoPreEntityRender()
        {
            GraphicsDevice.SetRenderTarget(this.CompuwristScreen);
            // A transparent clear keeps the compuwrist graphic visible behind the text.
            GraphicsDevice.Clear(Color.Transparent);
            RenderCompuwristScreen();

            GraphicsDevice.SetRenderTarget(Canvas);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            SpriteBatch.Draw(TitleGraphic, new Rectangle(0, 0, CanvasSize.X, CanvasSize.Y), Color.White);
            // Drawn at full canvas size and shifted down by _CompuwristY. At the initial value it
            // lies wholly below the canvas.
            SpriteBatch.Draw(CompuwristGraphic, new Rectangle(0, this._CompuwristY, CanvasSize.X, CanvasSize.Y), Color.White);
            // Uses the same Y shift as the graphic, so the text stays aligned with the display
            // area throughout the slide.
            SpriteBatch.Draw(this.CompuwristScreen, new Rectangle(COMPUWRIST_SCREEN_RECTANGLE.X, COMPUWRIST_SCREEN_RECTANGLE.Y + this._CompuwristY, COMPUWRIST_SCREEN_RECTANGLE.Width, COMPUWRIST_SCREEN_RECTANGLE.Height), Color.White);
            SpriteBatch.End();

            base.DoPreEntityRender();
        }

        /// <summary>
        /// Lays out text in the target's own coordinates. Header lines use MediumFont from the top,
        /// followed by one blank SmallFont line, then one SmallFont line per option with the
        /// selected one highlighted. The footer is anchored to the bottom edge. Nothing scrolls, so
        /// every option line must fit within the 97-pixel height.
        /// </summary>
        private void RenderCompuwristScreen()
        {
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);

            // Render header
            int curY = 0;
            // The header may hold several lines separated by '\n'; the main menu header uses two.
            var headerSplit = this._Header.Split('\n');
            for (int x = 0; x < headerSplit.Length; x++)
            {
                this.MediumFont.RenderSingleLine(SpriteBatch, headerSplit[x], new Point(COMPUWRIST_SCREEN_RECTANGLE.Width / 2, curY), 0, -1, TEXT_COLOR);
                curY += MediumFont.LineHeight;
            }

            curY += SmallFont.LineHeight;

            // Render menu options
            for (int x = 0; x < this._Options.Count; x++)
            {
                var option = this._Options[x];
                // Every line is placed at x = Width / 2. The colour switches only for the option
                // at _SelectedOptionIndex.
                this.SmallFont.RenderSingleLine(SpriteBatch, option.Text, new Point(COMPUWRIST_SCREEN_RECTANGLE.Width / 2, curY), 0, -1, x == this._SelectedOptionIndex ? TEXT_COLOR_SELECTED : TEXT_COLOR);
                curY += SmallFont.LineHeight;
            }

            // Render footer
            curY = COMPUWRIST_SCREEN_RECTANGLE.Height;
            // The footer is laid out from the bottom edge (y = 97) upward, last line first, so
            // extra lines push it up rather than off the display. An empty footer still splits
            // into one empty line.
            var footerSplit = this._Footer.Split('\n');
            for (int x = footerSplit.Length - 1; x >= 0; x--)
            {
                this.SmallFont.RenderSingleLine(SpriteBatch, footerSplit[x], new Point(COMPUWRIST_SCREEN_RECTANGLE.Width / 2, curY), 0, 1, TEXT_COLOR);
                curY -= SmallFont.LineHeight;
            }

            SpriteBatch.End();
        }

        /// <summary>
        /// Replaces the shared save data with a blank one that carries the demo's difficulty and
        /// slot -1, which lies outside the save slots 0..SAVE_SLOTS-1. It then switches to a
        /// LoadLevelView for the demo with the fade blocked.
        /// </summary>
        private void StartDemo()
        {
            // Throws FileNotFoundException when no demo file matches even index 0; see
            // LoadNextDemo.
            Demo demo = this.LoadNextDemo();

            this.ViewManager.SaveData.Clear();
            this.ViewManager.SaveData.Difficulty = demo.Difficulty;
            this.ViewManager.SaveData.SaveSlot = -1;

            AudioManager.Sound.PlaySound(SoundFilenames.ENTER_LEVEL);
            LoadLevelView view = new LoadLevelView(this.ViewManager, Canvas, demo, false);
            this._BlockFade = true;
            this.SwitchToNewView(view);
        }

        private void MakeMainMenuOptions()
        {
            this._Header = "Commander Keen in\nGalaxy Reimagined";

            this._Options.Clear();
            this._Options.Add(new MenuOption("New game", SelectedNewGame));
            this._Options.Add(new MenuOption("Load game", SelectedLoadGame));
            this._Options.Add(new MenuOption("Settings", SelectedSettings));
            this._Options.Add(new MenuOption("Demo mode", SelectedDemoMode));
            this._Options.Add(new MenuOption("Quit", SelectedQuit));

            // Default cursor is Load game (1) if any save exists, otherwise New game (0). After a
            // main menu choice, the remembered index is used instead.
            this._SelectedOptionIndex = (this._LastMainMenuIndex < 0 ? (this._HasSaveFiles ? 1 : 0) : this._LastMainMenuIndex);

            // Cancel on the main menu does nothing.
            this._CancelAction = () => { };

            // Re-arms the idle demo timer every time the main menu is shown, replacing the -1 that
            // submenus set.
            this._DemoDelayUpdates = DEMO_DELAY_UPDATES;

            this._Footer = "Version " + this.VersionString;
        }

        /// <summary>
        /// Builds one option per save slot. Building them reads each existing save into
        /// ViewManager.SaveData, so that shared object holds the last existing slot's data until an
        /// action clears or reloads it.
        /// </summary>
        private void MakeNewGameOptions()
        {
            this._Header = "New game: Select slot";

            this._Options.Clear();
            for (int fileIndex = 0; fileIndex < Constants.SAVE_SLOTS; fileIndex++)
            {
                this._Options.Add(MakeNewFileOption(fileIndex));
            }

            // Returns the cursor to the slot last picked for overwrite or difficulty, or to slot
            // 0.
            this._SelectedOptionIndex = (this._LastNewGameIndex < 0 ? 0 : this._LastNewGameIndex);

            this._CancelAction = MakeMainMenuOptions;

            this._DemoDelayUpdates = -1;

            this._Footer = "";
        }

        /// <summary>
        /// Same slot listing as New game, but with load actions. The cursor always starts at slot 0
        /// and is not remembered.
        /// </summary>
        private void MakeLoadGameOptions()
        {
            this._Header = "Load game: Select slot";

            this._Options.Clear();
            for (int fileIndex = 0; fileIndex < Constants.SAVE_SLOTS; fileIndex++)
            {
                this._Options.Add(MakeSaveFileOption(fileIndex));
            }

            this._SelectedOptionIndex = 0;

            this._CancelAction = MakeMainMenuOptions;

            this._DemoDelayUpdates = -1;

            this._Footer = "";
        }

        /// <summary>
        /// Picks the demo whose file name in DEMO_FOLDER starts with _DemoIndex formatted to at
        /// least two digits (0 gives "00", 7 gives "07", 12 gives "12"), then advances the index.
        /// If nothing matches, the index wraps to 0 and the search repeats once; if "00" is also
        /// missing, it throws. With files starting 00 and 01, successive calls load 00, then 01,
        /// then index 2 misses and 00 loads again.
        /// </summary>
        private Demo LoadNextDemo()
        {
            string wantedName = _DemoIndex.ToString("D2");
            string fileName = "";
            foreach (string candidateFileName in Directory.GetFiles(PathConstants.DEMO_FOLDER, "*.txt"))
            {
                // Only the prefix is compared. If several files share it, the first one in the
                // order Directory.GetFiles returns is used.
                if (Path.GetFileName(candidateFileName).StartsWith(wantedName))
                {
                    fileName = candidateFileName;
                    break;
                }
            }

            if (fileName == "")
            {
                if (_DemoIndex == 0) // If we've just reset to 0
                {
                    throw new FileNotFoundException();
                }
                else
                {
                    _DemoIndex = 0;
                    return this.LoadNextDemo();
                }
            }

            // Advanced before the file is parsed, so a demo that fails to load is not retried on
            // the next call.
            _DemoIndex += 1;

            Demo demo = new Demo();
            {
                var demoData = DataItemReader.LoadFromFile(fileName);
                demo.LoadFromDataItem(demoData);
            }

            return demo;
        }

        /// <summary>
        /// Shortens a name until its SmallFont width fits LEVEL_NAME_CUTOFF_WIDTH. Each pass keeps
        /// one character fewer and appends "...", then measures the whole result. A 20-character
        /// name is tried first as 16 characters plus "...", then 15 plus "...", and so on. Names
        /// that already fit are returned unchanged.
        /// </summary>
        private string TruncateLevelName(string levelName)
        {
            int actualNameWidth = this.SmallFont.GetSingleLineWidth(levelName);
            // This is the number of characters kept, not removed. Starting at Length - 4 makes the
            // first shortened string, dots included, one character shorter than the original.
            int charactersToChopOff = levelName.Length - 4;
            while (actualNameWidth > LEVEL_NAME_CUTOFF_WIDTH)
            {
                levelName = levelName.Substring(0, charactersToChopOff) + "...";
                charactersToChopOff -= 1;
                actualNameWidth = this.SmallFont.GetSingleLineWidth(levelName);
            }
            return levelName;
        }

        /// <summary>
        /// The label shows the slot number counted from 1, the truncated name of the save's current
        /// level and its completion percent. An existing slot leads to ConfirmOverwrite and an
        /// empty one straight to SelectDifficulty. Reading the save overwrites ViewManager.SaveData
        /// as a side effect.
        /// </summary>
        private MenuOption MakeNewFileOption(int fileIndex)
        {
            if (File.Exists(PathConstants.GetSaveFilePath(fileIndex)))
            {
                this.ViewManager.SaveData.LoadFromFile(PathConstants.GetSaveFilePath(fileIndex));
                int completionPercent = this.ViewManager.SaveData.CompletionPercent;
                int level = this.ViewManager.SaveData.CurrentLevel;
                // The level file is loaded here only to read its name for the label.
                Level levelAsset = new Level(this.Tileset);
                LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(level, false), levelAsset);
                string trimmedLevelName = TruncateLevelName(levelAsset.Name);

                // fileIndex is a parameter, so each lambda keeps its own slot number.
                return new MenuOption($"#{fileIndex + 1}: {trimmedLevelName}, {completionPercent}%", () => { ConfirmOverwrite(fileIndex); });
            }
            else
            {
                return new MenuOption($"#{fileIndex + 1}: Empty", () => { SelectDifficulty(fileIndex); });
            }
        }

        /// <summary>
        /// Uses the same label as MakeNewFileOption. An existing slot loads the game; an empty one
        /// only plays a failure sound.
        /// </summary>
        private MenuOption MakeSaveFileOption(int fileIndex)
        {
            if (File.Exists(PathConstants.GetSaveFilePath(fileIndex)))
            {
                this.ViewManager.SaveData.LoadFromFile(PathConstants.GetSaveFilePath(fileIndex));
                int completionPercent = this.ViewManager.SaveData.CompletionPercent;
                int level = this.ViewManager.SaveData.CurrentLevel;
                Level levelAsset = new Level(this.Tileset);
                LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(level, false), levelAsset);
                string trimmedLevelName = TruncateLevelName(levelAsset.Name);

                return new MenuOption($"#{fileIndex + 1}: {trimmedLevelName}, {completionPercent}%", () => { LoadSaveFile(fileIndex); });
            }
            else
            {
                return new MenuOption($"#{fileIndex + 1}: Empty", () => { AudioManager.Sound.PlaySound("data/sound/fail.ogg"); });
            }
        }

        /// <summary>
        /// Leaves _Footer and the demo timer as the New game page set them. Both Cancel and "Select
        /// another slot" rebuild that page, which puts the cursor back on this slot through
        /// _LastNewGameIndex.
        /// </summary>
        private void ConfirmOverwrite(int fileIndex)
        {
            this._LastNewGameIndex = fileIndex;

            this._Header = "Confirm overwrite";

            this._Options.Clear();
            this._Options.Add(new MenuOption("Overwrite this save", () => { SelectDifficulty(fileIndex); }));
            this._Options.Add(new MenuOption("Select another slot", MakeNewGameOptions));

            this._SelectedOptionIndex = 0;

            this._CancelAction = MakeNewGameOptions;
        }

        /// <summary>
        /// Lists every GameDifficulty value in enum order. Each lambda captures its own foreach
        /// variable, so each option starts a game with its own difficulty. Cancel returns to the
        /// slot list, not to ConfirmOverwrite.
        /// </summary>
        private void SelectDifficulty(int fileIndex)
        {
            this._LastNewGameIndex = fileIndex;

            this._Header = "Select difficulty";

            this._Options.Clear();
            foreach (GameDifficulty difficulty in Utils.GetEnumValues<GameDifficulty>())
            {
                this._Options.Add(new MenuOption(difficulty.ToString(), () => { NewSaveFile(fileIndex, difficulty); }));
            }

            this._SelectedOptionIndex = 1; // Normal difficulty default

            this._CancelAction = MakeNewGameOptions;
        }

        /// <summary>
        /// Starts from cleared save data, so any slot data read while building the list is
        /// discarded. The file on disk is not touched here.
        /// </summary>
        private void NewSaveFile(int fileIndex, GameDifficulty difficulty)
        {
            this.ViewManager.SaveData.Clear();
            this.ViewManager.SaveData.SaveSlot = fileIndex;
            this.ViewManager.SaveData.Difficulty = difficulty;
            this.BeginGameplay(true);
        }

        /// <summary>
        /// Reloads the file because SaveData may still hold another slot's data from building the
        /// list. SaveSlot is assigned after loading so it matches the chosen slot whatever loading
        /// left there.
        /// </summary>
        private void LoadSaveFile(int fileIndex)
        {
            this.ViewManager.SaveData.LoadFromFile(PathConstants.GetSaveFilePath(fileIndex));
            this.ViewManager.SaveData.SaveSlot = fileIndex;
            this.BeginGameplay(false);
        }

        private void SelectedNewGame()
        {
            // Stores the main menu cursor, and clears the previous slot choice so the slot list
            // opens at slot 0.
            this._LastMainMenuIndex = this._SelectedOptionIndex;
            this._LastNewGameIndex = -1;
            this.MakeNewGameOptions();
        }

        private void SelectedLoadGame()
        {
            // The index is remembered even when no saves exist and only the failure sound plays.
            this._LastMainMenuIndex = this._SelectedOptionIndex;
            if (this._HasSaveFiles)
            {
                this.MakeLoadGameOptions();
            }
            else
            {
                AudioManager.Sound.PlaySound("data/sound/fail.ogg");
            }
        }

        private void SelectedSettings()
        {
            this._LastMainMenuIndex = this._SelectedOptionIndex;
            this.MakeSettingsOptions();
        }

        private void SelectedDemoMode()
        {
            // Starts a demo immediately, regardless of the countdown, and does not record
            // _LastMainMenuIndex.
            this.StartDemo();
        }

        private void SelectedQuit()
        {
            this._LastMainMenuIndex = this._SelectedOptionIndex;
            this.SwitchToNewView(new QuitView(this.ViewManager));
        }

        /// <summary>
        /// A new game shows the intro text view and restarts the title music that stopped when the
        /// menu opened. Loading a save goes to the level and checkpoint stored in SaveData, with
        /// the fade blocked.
        /// </summary>
        private void BeginGameplay(bool isNewGame)
        {
            AudioManager.Sound.PlaySound(SoundFilenames.ENTER_LEVEL);
            if (isNewGame)
            {
                this.SwitchToNewView(new ScrollingTextView(this.ViewManager, PathConstants.NEW_GAME_TEXT, PathConstants.NEW_GAME_TEXT_BACKGROUND));
                AudioManager.Music.PlayMusic(PathConstants.TITLE_MUSIC);
                // We don't do the "block fade" thing because it needs to load the next level (youve chosen a new game) and can't put up with the slight lag caused by doing it this way
            }
            else
            {
                LoadLevelView view = new LoadLevelView(this.ViewManager, Canvas, this.ViewManager.SaveData.CurrentLevel, this.ViewManager.SaveData.Checkpoint, false);
                this._BlockFade = true;
                this.SwitchToNewView(view);
            }
        }

        #region Settings stuffs

        /// <summary>
        /// The hints label reflects the current SaveData.EnableHints. Cancel and the last option
        /// both lead to ExitSettingsSelected.
        /// </summary>
        private void MakeSettingsOptions()
        {
            this._Header = "Settings";
            this._Options.Clear();
            this._Options.Add(new MenuOption("Graphics Settings", this.GraphicsSettingsSelected));
            this._Options.Add(new MenuOption("Audio Settings", this.AudioSettingsSelected));
            this._Options.Add(new MenuOption("Keyboard Controls", this.KeyboardControlsSelected));
            this._Options.Add(new MenuOption("Gamepad Controls", this.GamepadControlsSelected));
            this._Options.Add(new MenuOption("Progress Hints: " + (this.ViewManager.SaveData.EnableHints ? "On" : "Off"), this.ProgressHintsSelected));
            this._Options.Add(new MenuOption("Return To Main Menu", this.ExitSettingsSelected));
            this._SelectedOptionIndex = 0;
            this._DemoDelayUpdates = -1;
            this._CancelAction = this.ExitSettingsSelected;
            this._Footer = "";
        }

        /// <summary>
        /// Settings changed on any subpage are saved through ViewManager here, when leaving the
        /// Settings page.
        /// </summary>
        private void ExitSettingsSelected()
        {
            this.ViewManager.SaveSettings();
            this.MakeMainMenuOptions();
        }

        /// <summary>
        /// Rebuilding resets the cursor to 0, so the index is saved and restored to keep the cursor
        /// on the hints option.
        /// </summary>
        private void ProgressHintsSelected()
        {
            this.ViewManager.SaveData.EnableHints = !this.ViewManager.SaveData.EnableHints;
            int index = this._SelectedOptionIndex;
            this.MakeSettingsOptions();
            this._SelectedOptionIndex = index;
        }

        /// <summary>
        /// Builds one option per KeyFunctions value in enum order, listing every key the game's
        /// MappedInput assigns to it, followed by reset and exit. EditKeyboardControl turns the
        /// cursor index back into a KeyFunctions, so these options must stay in enum order and come
        /// before the two extra ones. keepIndex lets a rebuild keep the cursor where it was.
        /// </summary>
        public void MakeKeyboardControlsOptions(bool keepIndex = false)
        {
            this._Header = "Keyboard Controls";

            this._Options.Clear();
            foreach (KeyFunctions function in Utils.GetEnumValues<KeyFunctions>())
            {
                string text = ControlConfigHelpers.GetFriendlyFunctionName(function);
                text += ": ";
                // Reads the game's mapping, not _InternalMappedInput.
                var keys = this.MappedInput.KeyMappings.Where(km => km.Value == function).Select(km => km.Key);
                if (keys.Count() == 0)
                {
                    text += " (no key assigned)";
                }
                else
                {
                    foreach (Microsoft.Xna.Framework.Input.Keys key in keys)
                    {
                        text += $" [{ControlConfigHelpers.GetFriendlyKeyName(key)}]";
                    }
                }
                this._Options.Add(new MenuOption(text, this.EditKeyboardControl));
            }
            this._Options.Add(new MenuOption("Reset to default", this.ResetKeyboardControlsSelected));
            this._Options.Add(new MenuOption("Exit to Settings Menu", this.MakeSettingsOptions));
            if (!keepIndex)
            {
                this._SelectedOptionIndex = 0;
            }
            this._CancelAction = this.MakeSettingsOptions;
        }

        private void EditKeyboardControl()
        {
            // The cast gives the right function only while the KeyFunctions values are 0, 1, 2 and
            // so on, in the order GetEnumValues returns them.
            KeyFunctions function = (KeyFunctions)this._SelectedOptionIndex;
            EditControlsViewKeyboard view = new EditControlsViewKeyboard(this.ViewManager, this, function);
            // The editor is pushed on top of this view, and the freeze below ignores this view's
            // input for the next updates.
            this.ViewManager.AddViewToStack(view, false);
            this._InputFreezeUpdates = 3;
        }

        /// <summary>
        /// Restores the default key mappings and rebuilds the page, keeping the cursor on the reset
        /// option.
        /// </summary>
        private void ResetKeyboardControlsSelected()
        {
            ControlConfigHelpers.SetDefaultKeyboardControls(this.MappedInput);
            this.MakeKeyboardControlsOptions(true);
        }

        /// <summary>
        /// Gamepad counterpart of MakeKeyboardControlsOptions, with the same layout and the same
        /// index rule, listing buttons from the game's ButtonMappings.
        /// </summary>
        public void MakeGamepadControlsOptions(bool keepIndex = false)
        {
            this._Header = "Gamepad Controls";

            this._Options.Clear();
            foreach (KeyFunctions function in Utils.GetEnumValues<KeyFunctions>())
            {
                string text = ControlConfigHelpers.GetFriendlyFunctionName(function);
                text += ": ";
                var buttons = this.MappedInput.ButtonMappings.Where(bm => bm.Value == function).Select(bm => bm.Key);
                if (buttons.Count() == 0)
                {
                    text += " (no key assigned)";
                }
                else
                {
                    foreach (Microsoft.Xna.Framework.Input.Buttons button in buttons)
                    {
                        text += $" [{ControlConfigHelpers.GetFriendlyButtonName(button)}]";
                    }
                }
                this._Options.Add(new MenuOption(text, this.EditGamepadControl));
            }
            this._Options.Add(new MenuOption("Reset to default", this.ResetGamepadControlsSelected));
            this._Options.Add(new MenuOption("Exit to Settings Menu", this.MakeSettingsOptions));
            if (!keepIndex)
            {
                this._SelectedOptionIndex = 0;
            }
            this._CancelAction = this.MakeSettingsOptions;
        }

        private void EditGamepadControl()
        {
            // Same index-to-function cast as EditKeyboardControl, with the same ordering
            // requirement.
            KeyFunctions function = (KeyFunctions)this._SelectedOptionIndex;
            EditControlsViewGamepad view = new EditControlsViewGamepad(this.ViewManager, this, function);
            this.ViewManager.AddViewToStack(view, false);
            this._InputFreezeUpdates = 3;
        }

        private void ResetGamepadControlsSelected()
        {
            ControlConfigHelpers.SetDefaultGamepadControls(this.MappedInput);
            this.MakeGamepadControlsOptions(true);
        }

        private void KeyboardControlsSelected()
        {
            this.MakeKeyboardControlsOptions(false);
        }

        private void GamepadControlsSelected()
        {
            this.MakeGamepadControlsOptions(false);
        }

        private void AudioSettingsSelected()
        {
            this.MakeAudioOptions();
        }

        private void GraphicsSettingsSelected()
        {
            this.MakeGraphicsOptions();
        }

        /// <summary>
        /// Sets the header and resets the cursor only on entry. The volume actions call
        /// RemakeAudioOptions instead, so the cursor stays on the option being changed.
        /// </summary>
        private void MakeAudioOptions()
        {
            this._Header = "Audio Settings";
            this.RemakeAudioOptions();
            this._SelectedOptionIndex = 0;
        }

        private void RemakeAudioOptions()
        {
            this._Options.Clear();
            this._Options.Add(new MenuOption("Music Volume: " + MakeVolumePercent(this.ViewManager.AudioManager.Music.Volume), this.ChangeMusicVolume));
            this._Options.Add(new MenuOption("Sound Volume: " + MakeVolumePercent(this.ViewManager.AudioManager.Sound.Volume), this.ChangeSoundVolume));
            this._Options.Add(new MenuOption("Exit To Settings Menu", this.MakeSettingsOptions));
            this._CancelAction = this.MakeSettingsOptions;
        }

        /// <summary>
        /// Rounds to the nearest tenth and appends a literal zero: 0.3 gives "30%" and 1.0 gives
        /// "100%". Zero or below shows "Mute".
        /// </summary>
        private string MakeVolumePercent(float rawValue)
        {
            if (rawValue <= 0f)
            {
                return "Mute";
            }
            else
            {
                return ((int)Math.Round(rawValue * 10f)).ToString() + "0%";
            }
        }

        /// <summary>
        /// Raises the music volume by 0.1 and wraps to 0 once it has reached 1 or more. The preview
        /// plays at the new music level by temporarily giving the sound channel that volume, then
        /// restoring it, so the sound setting is left unchanged.
        /// </summary>
        private void ChangeMusicVolume()
        {
            if (this.ViewManager.AudioManager.Music.Volume >= 1f)
            {
                this.ViewManager.AudioManager.Music.Volume = 0f;
            }
            else
            {
                this.ViewManager.AudioManager.Music.Volume += 0.1f;
            }
            var soundVolumeBefore = this.ViewManager.AudioManager.Sound.Volume;
            this.ViewManager.AudioManager.Sound.Volume = this.ViewManager.AudioManager.Music.Volume;
            this.ViewManager.AudioManager.Sound.PlaySound(SoundFilenames.TIMER_ALARM);
            this.ViewManager.AudioManager.Sound.Volume = soundVolumeBefore;
            this.RemakeAudioOptions();
        }

        /// <summary>
        /// Same cycle for the sound volume; the preview plays at the new level.
        /// </summary>
        private void ChangeSoundVolume()
        {
            if (this.ViewManager.AudioManager.Sound.Volume >= 1f)
            {
                this.ViewManager.AudioManager.Sound.Volume = 0f;
            }
            else
            {
                this.ViewManager.AudioManager.Sound.Volume += 0.1f;
            }
            this.ViewManager.AudioManager.Sound.PlaySound(SoundFilenames.TIMER_ALARM);
            this.RemakeAudioOptions();
        }

        /// <summary>
        /// As with audio, only entering the page resets the cursor; changes rebuild the page
        /// through RemakeGraphicsOptions.
        /// </summary>
        private void MakeGraphicsOptions()
        {
            this._Header = "Graphics Settings";
            this.RemakeGraphicsOptions();
            this._SelectedOptionIndex = 0;
        }

        private void RemakeGraphicsOptions()
        {
            this._Options.Clear();
            this._Options.Add(new MenuOption("Window (restart): " + this.MakeWindowSizeText(), this.ChangeWindowSize));
            this._Options.Add(new MenuOption("Canvas Scaling: " + this.MakeCanvasScalingText(), this.ChangeCanvasScaling));
            this._Options.Add(new MenuOption($"Filter: {this.ViewManager.ScreenSmoothing.ToString()}", this.ChangeFilter));
            this._Options.Add(new MenuOption("Exit To Settings Menu", this.MakeSettingsOptions));
            this._CancelAction = this.MakeSettingsOptions;
        }

        /// <summary>
        /// Steps the window to the next whole multiple of the canvas size. From fullscreen it drops
        /// back to 1x. With a 320x200 canvas on a 1920x1080 display, 640x400 becomes 960x600 and
        /// then 1280x800. The next step, 1600x1000, reaches 945 (0.875 of 1080) in height, so the
        /// full display size is used instead. Only NewDesiredWindowSize is changed here.
        /// </summary>
        private void ChangeWindowSize()
        {
            Point displaySize = new Point(this.GraphicsDevice.Adapter.CurrentDisplayMode.Width, this.GraphicsDevice.Adapter.CurrentDisplayMode.Height);

            int newMul;
            // Fullscreen is recognised only when the desired size equals the current display mode
            // exactly.
            if (this.ViewManager.NewDesiredWindowSize.X == displaySize.X && this.ViewManager.NewDesiredWindowSize.Y == displaySize.Y)
            {
                // Our size is fullscreen already, set it as small a factor as we can
                newMul = 1;
            }
            else
            {
                // Integer division floors sizes that are not exact multiples, so a 700x450 window
                // counts as 2x and becomes 3x.
                newMul = Math.Min(this.ViewManager.NewDesiredWindowSize.X / Constants.CANVAS_WIDTH, this.ViewManager.NewDesiredWindowSize.Y / Constants.CANVAS_HEIGHT) + 1;
            }
            Point newSize = new Point(newMul * Constants.CANVAS_WIDTH, newMul * Constants.CANVAS_HEIGHT);

            if (newSize.X >= displaySize.X * MAXIMUM_SCREEN_COVERAGE_WINDOWED || newSize.Y >= displaySize.Y * MAXIMUM_SCREEN_COVERAGE_WINDOWED)
            {
                // Too close to the display size, just make it fullscreen
                newSize = new Point(displaySize.X, displaySize.Y);
            }

            this.ViewManager.NewDesiredWindowSize = newSize;

            this.RemakeGraphicsOptions();
        }

        /// <summary>
        /// Cycles through CanvasScalingType values, wrapping from the last back to the first. The
        /// ++ relies on the values being consecutive.
        /// </summary>
        private void ChangeCanvasScaling()
        {
            CanvasScalingType[] allValues = Utils.GetEnumValues<CanvasScalingType>();
            if (this.ViewManager.CanvasScaling == allValues.Last())
            {
                this.ViewManager.CanvasScaling = allValues.First();
            }
            else
            {
                this.ViewManager.CanvasScaling++;
            }
            this.RemakeGraphicsOptions();
        }

        /// <summary>
        /// Cycles ScreenSmoothing the same way. Its label shows the enum name directly.
        /// </summary>
        private void ChangeFilter()
        {
            ScreenSmoothing[] allValues = Utils.GetEnumValues<ScreenSmoothing>();
            if (this.ViewManager.ScreenSmoothing == allValues.Last())
            {
                this.ViewManager.ScreenSmoothing = allValues.First();
            }
            else
            {
                this.ViewManager.ScreenSmoothing++;
            }
            this.RemakeGraphicsOptions();
        }

        /// <summary>
        /// Returns "Fullscreen" when the desired size equals the current display mode, otherwise
        /// WIDTHxHEIGHT.
        /// </summary>
        private string MakeWindowSizeText()
        {
            Point displaySize = new Point(this.GraphicsDevice.Adapter.CurrentDisplayMode.Width, this.GraphicsDevice.Adapter.CurrentDisplayMode.Height);
            if (ViewManager.NewDesiredWindowSize.X == displaySize.X && ViewManager.NewDesiredWindowSize.Y == displaySize.Y)
            {
                // Keywords for fullscreen
                return "Fullscreen";
            }
            else
            {
                // Just show numerical size
                return this.ViewManager.NewDesiredWindowSize.X.ToString() + "x" + this.ViewManager.NewDesiredWindowSize.Y.ToString();
            }
        }

        /// <summary>
        /// Maps each scaling type to its label. Any other value throws, so a new CanvasScalingType
        /// value needs a case here.
        /// </summary>
        private string MakeCanvasScalingText()
        {
            switch (this.ViewManager.CanvasScaling)
            {
                case CanvasScalingType.Stretch:
                    return "Stretch";
                case CanvasScalingType.Proportional:
                    return "Scale";
                case CanvasScalingType.IntegerProportional:
                    return "Integer Scale";
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion
    }
}
