/*
 * Modal popup drawn as a bordered box over a copy of the given background, showing word-wrapped
 * text and an optional graphic. The constructor copies the background into a canvas-sized render
 * target. Each frame then draws that copy, the nine-slice frame, the graphic and the centered
 * text. Updates fire OnFirstUpdate once, then close the popup after AutoCloseTime frames, or on a
 * key press once AllowKeyCloseDelay frames have passed. Close runs OnClose before setting
 * Finished.
 */
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GalaxyReimagined.Views
{
    internal class PopupView : BaseView
    {
        protected const int POPUP_BORDER_STYLE = 1;

        public static readonly Rectangle DEFAULT_BOUNDS = new(46, 56, 224, 80);

        private readonly RenderTarget2D _Background;

        private Texture2D? _Graphic;

        private int _ElapsedFrames;

        public Action? OnFirstUpdate;

        public Action? OnClose;

        /// <summary>
        /// Setting the graphic rewraps the raw text, since the graphic narrows the text area.
        /// </summary>
        public Texture2D? Graphic
        {
            get => _Graphic;
            set
            {
                _Graphic = value;
                _Text = Font.MakeWrappedText(_RawText, GetTextBounds().Width);
            }
        }

        public static readonly Point DEFAULT_GRAPHIC_POSITION = new(8, 8);

        /// <summary>
        /// Number of updates that must pass before a key press can close the popup.
        /// </summary>
        public int AllowKeyCloseDelay = 30;

        public Rectangle Bounds = DEFAULT_BOUNDS;

        public Point GraphicPosition = DEFAULT_GRAPHIC_POSITION;

        /// <summary>
        /// Negative coordinates count from the right or bottom edge and also subtract the graphic's
        /// size. For example, X = -8 with width 224 and a 32 px graphic gives 224 - 8 - 32 = 184,
        /// leaving 8 px between the graphic and the right edge.
        /// </summary>
        public Point ActualGraphicPosition
        {
            get
            {
                Point pos = GraphicPosition;
                if (pos.X < 0)
                {
                    pos.X = Bounds.Width + pos.X;
                    if (Graphic != null)
                        pos.X -= Graphic.Width;
                }
                if (pos.Y < 0)
                {
                    pos.Y = Bounds.Height + pos.Y;
                    if (Graphic != null)
                        pos.Y -= Graphic.Height;
                }
                return pos;
            }
        }

        /// <summary>
        /// Negative disables auto-closing; otherwise the popup closes once this many updates have
        /// run, so 0 closes on the first one.
        /// </summary>
        public int AutoCloseTime = -1;

        protected Fonts.GameFont Font => ViewManager.MediumFont;

        /// <summary>
        /// Unwrapped text kept so it can be rewrapped when the graphic changes.
        /// </summary>
        private string _RawText = "";

        public string Text
        {
            get => _Text;
            set
            {
                _RawText = value;
                _Text = Font.MakeWrappedText(value, GetTextBounds().Width);
            }
        }

        protected string _Text = "";

        public PopupView(ViewManager viewManager, Texture2D background) : base(viewManager)
        {
            // The target matches the canvas, and the background is stretched to fill it.
            _Background = new RenderTarget2D(GraphicsDevice, CanvasSize.X, CanvasSize.Y);
            DrawBackground(background);
        }

        private void DrawBackground(Texture2D background)
        {
            GraphicsDevice.SetRenderTarget(_Background);
            GraphicsDevice.Clear(Color.Transparent);
            if (background != null)
            {
                SpriteBatch.Begin();
                SpriteBatch.Draw(background, new Rectangle(0, 0, CanvasSize.X, CanvasSize.Y), Color.White);
                SpriteBatch.End();
            }
        }

        public virtual bool CloseOnKeyPress => true;

        protected override bool HasFade => false;

        public override bool BlockParentUpdate => true;

        public override bool BlockParentRender => true;

        protected override void DoInitialize()
        {
        }

        public void Close()
        {
            OnClose?.Invoke();
            Finished = true;
        }

        protected override void DoPostEntityUpdate()
        {
            base.DoPostEntityUpdate();

            // Checked before the counter advances, so the callback runs only on the first update.
            if (_ElapsedFrames == 0)
                OnFirstUpdate?.Invoke();

            _ElapsedFrames++;

            // Auto-close takes priority over key presses in the same frame.
            if (AutoCloseTime >= 0 && _ElapsedFrames >= AutoCloseTime)
            {
                Close();
                return;
            }

            // Any mapped key function counts, not only confirm keys.
            if (CloseOnKeyPress && _ElapsedFrames >= AllowKeyCloseDelay)
                foreach (var key in Utils.GetEnumValues<Input.KeyFunctions>())
                    if (MappedInput.GetStatus(key) == Input.ButtonStatus.Pressed)
                    {
                        Close();
                        return;
                    }
        }

        protected override void DoPreEntityRender()
        {
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null);

            SpriteBatch.Draw(_Background, new Rectangle(0, 0, CanvasSize.X, CanvasSize.Y), Color.White);

            Rectangle drawBackArea = new(32, 0, 32, 32);
            // The frame comes from a 32x32 region of MenuBorders with an 8 px border, stretched to
            // fill Bounds.
            Utils.DrawNineSlice(SpriteBatch, Graphics.MenuBorders, Bounds, drawBackArea, new Rectangle(8, 8, 16, 16), Color.White, NineSliceBehavior.Stretch);

            if (Graphic != null)
                SpriteBatch.Draw(Graphic, new Rectangle(Bounds.X + ActualGraphicPosition.X, Bounds.Y + ActualGraphicPosition.Y, Graphic.Width, Graphic.Height), Color.White);

            Rectangle textBounds = GetTextBounds();
            Point textAnchor = new(textBounds.X + textBounds.Width / 2, textBounds.Y + textBounds.Height / 2);
            Font.RenderMultipleLines(SpriteBatch, _Text, textAnchor, 0, 0, Palette.Black);

            SpriteBatch.End();

            base.DoPreEntityRender();
        }

        protected virtual Rectangle GetTextBounds()
        {
            // Without a graphic the text area is inset 12 px on every side.
            if (Graphic == null)
                return new Rectangle(Bounds.X + 12, Bounds.Y + 12, Bounds.Width - 24, Bounds.Height - 24);

            Point start = new(Bounds.X + 12, Bounds.Y + 12);
            Point end = new(Bounds.Right - 12, Bounds.Bottom - 12);
            // A graphic in the left half pushes the text to start 8 px right of it; otherwise the
            // text stops 8 px left of it. With default bounds and a 32 px graphic at (8, 8), the
            // text spans X 94 to 258.
            if (ActualGraphicPosition.X < Bounds.Width / 2)
                start.X = Bounds.X + ActualGraphicPosition.X + Graphic.Width + 8;
            else
                end.X = Bounds.X + ActualGraphicPosition.X - 8;

            return new Rectangle(start, end - start);
        }
    }
}
