/*
 * Shows a text file as a perspective crawl scrolling up and away over an optional background
 * image, then moves to another view. The text is rendered once into a tall texture. Each frame
 * copies it row by row, narrowing rows and skipping more source rows toward the top to suggest
 * depth. Updates lower the scroll position, faster while a confirm key is held. The crawl ends
 * when Cancel is held or rendering finds all text past the top. CreateNextViewFunction, or a level
 * load for the saved level and checkpoint, then takes over.
 */
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Linq;

namespace GalaxyReimagined.Views
{
    internal class ScrollingTextView : BaseView
    {
        /// <summary>
        /// Speeds are in fifths of a source row, since _TextPosition is divided by
        /// TEXT_SCROLL_FACTOR: normal speed moves 0.4 rows per update and fast speed 2.4.
        /// </summary>
        private const int TEXT_SCROLL_SPEED = 2;

        private const int TEXT_SCROLL_SPEED_FAST = 12;

        private const int TEXT_SCROLL_FACTOR = 5;

        private const int TEXT_WIDTH_TOP = 60; // 60 pixel width at the top

        private const int TEXT_WIDTH_BOTTOM = 340; // 340 pixel width at the bottom

        private const int ADVANCE_Y_BOTTOM = 1; // 1 pixel in target height per color row at the bottom

        private const int ADVANCE_Y_TOP = 3; // 3 pixels in target height per color row at the top

        private readonly Texture2D? _Background;

        private readonly Texture2D _TextTexture;

        private int _TextPosition;

        private bool _Complete;

        public bool BlockFade;

        protected override bool HasFade => !BlockFade;

        public Func<BaseView>? CreateNextViewFunction;

        private Fonts.GameFont Font => ViewManager.LargeFont;

        public ScrollingTextView(ViewManager viewManager, string textFile, string backgroundFile) : base(viewManager)
        {
            _Background = string.IsNullOrEmpty(backgroundFile) ? null : Texture2D.FromFile(GraphicsDevice, backgroundFile);

            string text = File.ReadAllText(textFile);
            _TextTexture = PrepareTextTexture(text);
            // Starting at CanvasSize.Y * 5 maps the bottom screen row to source row -1, so the
            // text begins just below the screen.
            _TextPosition = CanvasSize.Y * TEXT_SCROLL_FACTOR;
        }

        protected override void DoInitialize()
        {
        }

        private Texture2D PrepareTextTexture(string text)
        {
            // Height allows one line per newline plus one; the texture is canvas-wide with the
            // text centered horizontally.
            RenderTarget2D textTexture = new(GraphicsDevice, CanvasSize.X, Font.LineHeight * (text.Count(c => c == '\n') + 1));
            GraphicsDevice.SetRenderTarget(textTexture);
            GraphicsDevice.Clear(Color.Transparent);

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null);

            Font.RenderMultipleLines(SpriteBatch, text, new Point(CanvasSize.X / 2, 0), 0, -1, Palette.White);

            SpriteBatch.End();

            // Restores the back buffer as the render target after drawing into the texture.
            GraphicsDevice.SetRenderTarget(null);

            return textTexture;
        }

        protected override void DoPreEntityUpdate()
        {
            base.DoPreEntityUpdate();

            // Completion flagged by the previous update or render is acted on here, before any
            // further scrolling.
            if (_Complete)
            {
                if (CreateNextViewFunction != null)
                {
                    SwitchToNewView(CreateNextViewFunction());
                    return;
                }
                else
                {
                    LoadLevelView loadLevelView = new(ViewManager, Canvas, ViewManager.SaveData.CurrentLevel, ViewManager.SaveData.Checkpoint, false);
                    // Turns off this view's fade only on the level-load path.
                    BlockFade = true;
                    SwitchToNewView(loadLevelView);
                    return;
                }
            }

            if (MappedInput.IsDown(KeyFunctions.Cancel))
                _Complete = true;
            else if (Constants.CONFIRM_KEYS.Any(k => MappedInput.IsDown(k)))
                _TextPosition -= TEXT_SCROLL_SPEED_FAST;
            else
                _TextPosition -= TEXT_SCROLL_SPEED;
        }

        protected override void DoPostEntityRender()
        {
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null);

            if (_Background == null)
                SpriteBatch.Draw(Graphics.Pixel, Canvas.Bounds, Palette.Black);
            else
                SpriteBatch.Draw(_Background, Canvas.Bounds, Color.White);

            // Source row for the bottom screen row; each row higher up reads an earlier part of
            // the text.
            float adjusted_y = -Utils.DivideAlwaysDown(_TextPosition, TEXT_SCROLL_FACTOR) + CanvasSize.Y - 1;
            bool textRemaining = false;
            for (int i = CanvasSize.Y - 1; i >= 0; i--)
            {
                int source_y = (int)Math.Round(adjusted_y);

                // Rows not yet reached (negative source rows) still count as remaining, so the
                // crawl ends only when even the top row's source lies beyond the text texture.
                if (source_y < _TextTexture.Height)
                {
                    textRemaining = true;

                    if (source_y >= 0)
                    {
                        float scale = (float)i / CanvasSize.Y;
                        // Width grows linearly from 60 at the top row to nearly 340 at the bottom;
                        // halfway down it is 60 + 280 * 0.5 = 200.
                        int actual_width = TEXT_WIDTH_TOP + (int)Math.Round((TEXT_WIDTH_BOTTOM - TEXT_WIDTH_TOP) * scale);

                        Rectangle sourceRectangle = new(0, source_y, _TextTexture.Width, 1);
                        Rectangle destinationRectangle = new((CanvasSize.X - actual_width) / 2, i, actual_width, 1);

                        SpriteBatch.Draw(_TextTexture, destinationRectangle, sourceRectangle, Color.White);
                    }
                }

                float adjusted_height = (float)(CanvasSize.Y - i - 1) / CanvasSize.Y;
                // The step per screen row grows from 1 source row at the bottom to nearly 3 at the
                // top, compressing the text as it recedes.
                adjusted_y -= ADVANCE_Y_BOTTOM + (ADVANCE_Y_TOP - ADVANCE_Y_BOTTOM) * adjusted_height;
            }

            SpriteBatch.End();

            if (!textRemaining)
                _Complete = true;

            base.DoPostEntityRender();
        }
    }
}
