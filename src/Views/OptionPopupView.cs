/*
 * Base for popups that show a message above a vertical list of choices and report the confirmed
 * choice through OnConfirmOption before finishing. Subclasses supply the strings in GetOptions.
 * They may remap the confirmed index in TransformResult or choose what Cancel does through
 * TreatExitAs. The constructor measures the wrapped message. DoInitialize then sizes and
 * vertically centers the popup to fit the message plus the options. Rendering draws the options
 * and an animated outline around the selected one.
 */
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace GalaxyReimagined.Views
{
    internal abstract class OptionPopupView : PopupView
    {
        /// <summary>
        /// Pixel width of each option, parallel to _Options, used to size the selection outline.
        /// </summary>
        private int[] _OptionWidths = [];

        private string[] _Options = [];

        /// <summary>
        /// Message area relative to the popup's top-left corner; GetTextBounds offsets it by
        /// Bounds.Location.
        /// </summary>
        private readonly Rectangle _TextBounds;

        /// <summary>
        /// -1 makes Cancel do nothing and -2 makes Cancel close without a callback. Any other value
        /// goes to OnConfirmOption as is, without passing through TransformResult.
        /// </summary>
        protected virtual int TreatExitAs => -1;

        public Action<int>? OnConfirmOption;

        private int _UpdateCount;

        private int _OptionIndex;

        public OptionPopupView(ViewManager viewManager, Texture2D background, string text) : base(viewManager, background)
        {
            // These provisional full-size bounds must exist before Text is set, because the Text
            // setter wraps against GetTextBounds, which this class builds from _TextBounds.
            _TextBounds = new(12, 12, Bounds.Width - 24, Bounds.Height - 24);
            Text = text;
            // Height shrinks to one line per wrapped line, e.g. two newlines give three lines.
            _TextBounds = new(12, 12, Bounds.Width - 24, Font.LineHeight * (_Text.Count(c => c == '\n') + 1));
        }

        protected override void DoInitialize()
        {
            base.DoInitialize();
            // Options are fetched here rather than in the constructor because subclass
            // constructors assign their fields only after this base constructor returns.
            _Options = GetOptions();
            _OptionWidths = GetOptionWidths();
            // Height is message height + 24 padding + one line per option + one spacer line; e.g.
            // LineHeight 10, a one-line message and 3 options give 10 + 24 + 40 = 74.
            Bounds = new(Bounds.X, 0, Bounds.Width, _TextBounds.Height + 24 + Font.LineHeight * (_Options.Length + 1));
            Bounds.Y = (CanvasSize.Y - Bounds.Height) / 2;
        }

        private int[] GetOptionWidths()
        {
            int[] result = new int[_Options.Length];
            for (int i = 0; i < _Options.Length; i++)
                result[i] = Font.GetSingleLineWidth(_Options[i]);
            return result;
        }

        protected abstract string[] GetOptions();

        protected override Rectangle GetTextBounds()
        {
            return new Rectangle(_TextBounds.Location + Bounds.Location, _TextBounds.Size);
        }

        public override bool CloseOnKeyPress => false;

        protected virtual int TransformResult(int result) => result;

        protected override void DoPreEntityUpdate()
        {
            base.DoPreEntityUpdate();
            _UpdateCount++;

            // Only one of Up or Down is honored per frame, and the index stays within 0 to
            // _Options.Length - 1.
            if (_OptionIndex > 0 && MappedInput.GetStatus(KeyFunctions.Up) == ButtonStatus.Pressed)
                _OptionIndex--;
            else if (_OptionIndex < _Options.Length - 1 && MappedInput.GetStatus(KeyFunctions.Down) == ButtonStatus.Pressed)
                _OptionIndex++;

            if (Constants.CONFIRM_KEYS.Any(k => MappedInput.GetStatus(k) == ButtonStatus.Pressed))
            {
                OnConfirmOption?.Invoke(TransformResult(_OptionIndex));
                Finished = true;
            }

            // Cancel counts only when confirm was not pressed in the same frame.
            else if (MappedInput.GetStatus(KeyFunctions.Cancel) == ButtonStatus.Pressed && TreatExitAs != -1)
            {
                if (TreatExitAs != -2 && OnConfirmOption != null)
                    OnConfirmOption(TreatExitAs);
                Finished = true;
            }
        }

        protected override void DoPreEntityRender()
        {
            base.DoPreEntityRender();
            Rectangle bounds = GetTextBounds();
            int middle = (bounds.Left + bounds.Right) / 2;

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null);

            for (int i = 0; i < _Options.Length; i++)
                Font.RenderSingleLine(SpriteBatch, _Options[i], new Point(middle, bounds.Bottom + Font.LineHeight * (i + 1)), 0, -1, Palette.Black);

            // Cycles through palette entries 4 to 15, moving on every 6 updates.
            Color color = Palette.Colors[_UpdateCount / 6 % 12 + 4];
            // The box sits one line below the message plus one line per index, starting 1 px above
            // the row. It is 8 px wider than the option on each side and centered on the popup,
            // whose center matches the text center.
            Rectangle selectBox = new(Bounds.X + (Bounds.Width - _OptionWidths[_OptionIndex] - 16) / 2, GetTextBounds().Bottom + Font.LineHeight + _OptionIndex * Font.LineHeight - 1, _OptionWidths[_OptionIndex] + 16, Font.LineHeight + 2);
            SpriteBatch.Draw(Graphics.Pixel, new Rectangle(selectBox.X, selectBox.Y, 1, selectBox.Height), color);
            SpriteBatch.Draw(Graphics.Pixel, new Rectangle(selectBox.X, selectBox.Y, selectBox.Width, 1), color);
            SpriteBatch.Draw(Graphics.Pixel, new Rectangle(selectBox.Right - 1, selectBox.Y, 1, selectBox.Height), color);
            SpriteBatch.Draw(Graphics.Pixel, new Rectangle(selectBox.X, selectBox.Bottom - 1, selectBox.Width, 1), color);

            SpriteBatch.End();
        }
    }
}
