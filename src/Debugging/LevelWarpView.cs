/*
 * Shows a small box over a frozen snapshot of the gameplay canvas, where the player types a level
 * number of up to two digits. Digits are appended one per update, Backspace removes the last one,
 * and Escape closes the box without warping. On Enter, a missing level stacks a PopupView and
 * plays a fail sound. An existing level is started through the GameplayView that opened this view,
 * and this view then finishes.
 */
using GalaxyReimagined.Fonts;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Debugging
{
    class LevelWarpView : BaseView
    {
        private const string WARP_TEXT = "Warp to level: ";

        /// <summary>
        /// The cursor is visible for this many updates out of every 120, giving an even blink.
        /// </summary>
        private const int INPUT_FLASH_TIME = 60;

        /// <summary>
        /// Two digits keep the parsed number between 0 and 99, so int.Parse below cannot overflow.
        /// </summary>
        private const int INPUT_LENGTH_CAP = 2;

        private readonly GameplayView _OldView;
        private readonly Texture2D _OldCanvas;
        private readonly GameFont _Font;
        private string _InputText = "";
        private Rectangle _Bounds;
        private int _WarpTextWidth;
        private int _Updates;

        protected override bool HasFade { get { return false; } }

        public LevelWarpView(ViewManager viewManager, GameplayView oldView, Texture2D oldCanvas) : base(viewManager)
        {
            _OldView = oldView;
            _OldCanvas = oldCanvas;
            _Font = viewManager.MediumFont;
        }

        protected override void DoInitialize()
        {
            // Measured with underscores standing in for full input, so the box fits the widest
            // text it can show and never resizes while typing.
            _WarpTextWidth = _Font.GetSingleLineWidth(WARP_TEXT + new string('_', INPUT_LENGTH_CAP));

            // 24 adds 12 pixels of padding on each side, matching the +12 text offset used when
            // rendering.
            var boundsWidth = _WarpTextWidth + 24;
            var boundsHeight = _Font.LineHeight + 24;
            _Bounds = new Rectangle((CanvasSize.X - boundsWidth) / 2, (CanvasSize.Y - boundsHeight) / 2, boundsWidth, boundsHeight);
        }

        protected override void DoPreEntityUpdate()
        {
            base.DoPreEntityUpdate();
            _Updates++;

            if (_InputText.Length < INPUT_LENGTH_CAP)
            {
                // Relies on Keys.D0 to Keys.D9 being consecutive; the break accepts one digit per
                // update, the lowest if several are pressed.
                for (int i = 0; i <= 9; i++)
                {
                    var key = (Keys)((int)Keys.D0 + i);
                    if (InputManager.Keyboard.GetKeyStatus(key) == ButtonStatus.Pressed)
                    {
                        _InputText += i.ToString();
                        break;
                    }
                }
            }

            if (InputManager.Keyboard.GetKeyStatus(Keys.Escape) == ButtonStatus.Pressed)
            {
                Finished = true;
                // Returning here prevents the game from switching to a
                // PauseView while the escape key is still pressed
                return;
            }

            // An empty string will fail to parse
            if (_InputText.Length > 0)
            {
                if (InputManager.Keyboard.GetKeyStatus(Keys.Back) == ButtonStatus.Pressed)
                {
                    _InputText = _InputText.Substring(0, _InputText.Length - 1);
                }
                else if (InputManager.Keyboard.GetKeyStatus(Keys.Enter) == ButtonStatus.Pressed)
                {
                    // Parsing cannot fail because only digit keys add to _InputText. Leading zeros
                    // vanish in the parse, so "05" looks up level 5 while the popup still shows
                    // "05".
                    if (LoadLevelView.FindLevelFilename(int.Parse(_InputText)) == "")
                    {
                        var popupView = new PopupView(ViewManager, _OldCanvas);
                        popupView.Text = "Level " + _InputText + " does not exist.";
                        ViewManager.AddViewToStack(popupView);

                        AudioManager.Sound.PlaySound("data/sound/fail.ogg");
                    }
                    else
                    {
                        // Level select doesn't exist, but this should be good enough
                        if (int.Parse(_InputText) > 60)
                        {
                            ViewManager.SaveData.LastMapPosition = new Point(0, 0);
                        }

                        _OldView.StartNewLevel(int.Parse(_InputText), true, false);
                        Finished = true;
                    }
                }
            }
        }

        protected override void DoPreEntityRender()
        {
            // Normally the game is rendered to the canvas before it's sent off for composition,
            // but since this view gets composited oddly we need to render the old canvas
            SpriteBatch.Begin(blendState: BlendState.NonPremultiplied, samplerState: SamplerState.PointClamp);
            SpriteBatch.Draw(_OldCanvas, _OldCanvas.Bounds, Color.White);

            Utils.DrawNineSlice(SpriteBatch, ViewManager.Graphics.MenuBorders, _Bounds, new Rectangle(32, 0, 32, 32), new Rectangle(8, 8, 16, 16), Color.White, NineSliceBehavior.Stretch);

            var text = WARP_TEXT + _InputText;

            // At _Updates 130 the remainder is 10, so the cursor shows; at 190 it is 70 and
            // hidden. No cursor is drawn once both digits are filled.
            if (_InputText.Length < INPUT_LENGTH_CAP && _Updates % 120 < INPUT_FLASH_TIME)
            {
                text += "_";
            }

            _Font.RenderSingleLine(SpriteBatch, text, new Point(_Bounds.X + 12, _Bounds.Y + 12), -1, -1, Palette.Black);

            SpriteBatch.End();

            base.DoPreEntityRender();
        }
    }
}
