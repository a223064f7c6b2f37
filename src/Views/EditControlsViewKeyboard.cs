using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// Shared part of the control editors: a prompt box over the menu that waits for one fresh
    /// press, binds it to the function, refreshes the menu list and closes.
    /// </summary>
    internal abstract class EditControlsView : BaseView
    {
        protected readonly MenuView Menu;
        protected readonly KeyFunctions Function;
        // The menu is not rendered while this view blocks it, and its canvas keeps its last frame.
        private readonly Texture2D _Background;
        private readonly string _Prompt;

        protected EditControlsView(ViewManager viewManager, MenuView menu, KeyFunctions function, string inputName) : base(viewManager)
        {
            Menu = menu;
            Function = function;
            _Background = menu.Canvas;
            _Prompt = $"Press a {inputName} for\n{ControlConfigHelpers.GetFriendlyFunctionName(function)}";
        }

        protected override bool HasFade => false;

        protected override void DoInitialize()
        {
        }

        /// <summary>
        /// Binds the first input pressed this update and returns true, or returns false if none was.
        /// </summary>
        protected abstract bool TryBind();

        /// <summary>
        /// The pressed input replaces the inputs the function had, and leaves any function it had before.
        /// </summary>
        protected void Bind<T>(Dictionary<T, KeyFunctions> mappings, T input) where T : notnull
        {
            foreach (T old in mappings.Where(m => m.Value == Function).Select(m => m.Key).ToList())
                mappings.Remove(old);
            mappings[input] = Function;
        }

        protected override void DoPreEntityUpdate()
        {
            // The press that opened the editor is already Held here, so it is not taken.
            if (TryBind())
                Finished = true;
        }

        protected override void DoPreEntityRender()
        {
            var font = ViewManager.MediumFont;
            int width = _Prompt.Split('\n').Max(font.GetSingleLineWidth) + 24;
            int height = font.LineHeight * 2 + 24;
            Rectangle bounds = new((CanvasSize.X - width) / 2, (CanvasSize.Y - height) / 2, width, height);

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            SpriteBatch.Draw(_Background, new Rectangle(Point.Zero, CanvasSize), Color.White);
            // Same border as PopupView.
            Utils.DrawNineSlice(SpriteBatch, Graphics.MenuBorders, bounds, new Rectangle(32, 0, 32, 32), new Rectangle(8, 8, 16, 16), Color.White, NineSliceBehavior.Stretch);
            font.RenderMultipleLines(SpriteBatch, _Prompt, bounds.Center, 0, 0, Palette.Black);
            SpriteBatch.End();
        }
    }

    internal class EditControlsViewKeyboard : EditControlsView
    {
        public EditControlsViewKeyboard(ViewManager viewManager, MenuView menu, KeyFunctions function) : base(viewManager, menu, function, "key")
        {
        }

        protected override bool TryBind()
        {
            foreach (Keys key in Utils.GetEnumValues<Keys>())
            {
                if (InputManager.Keyboard.GetKeyStatus(key) == ButtonStatus.Pressed)
                {
                    Bind(MappedInput.KeyMappings, key);
                    Menu.MakeKeyboardControlsOptions(true);
                    return true;
                }
            }
            return false;
        }
    }
}
