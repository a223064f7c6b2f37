/*
 * Waits for a gamepad button for one control function: the first button found pressed in an update
 * replaces the function's old bindings, the menu's gamepad list is rebuilt and the prompt closes.
 */
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Views
{
    internal class EditControlsViewGamepad : EditControlsView
    {
        public EditControlsViewGamepad(ViewManager viewManager, MenuView menu, KeyFunctions function) : base(viewManager, menu, function, "button")
        {
        }

        protected override bool TryBind()
        {
            // Escape on the keyboard leaves the prompt with the bindings unchanged, also without a gamepad.
            if (InputManager.Keyboard.GetKeyStatus(Keys.Escape) == ButtonStatus.Pressed)
                return true;
            // Buttons are scanned in enum order, so of two pressed together the earlier value is
            // bound.
            foreach (Buttons button in Utils.GetEnumValues<Buttons>())
            {
                if (InputManager.Gamepad.GetButtonStatus(button) == ButtonStatus.Pressed)
                {
                    Bind(MappedInput.ButtonMappings, button);
                    Menu.MakeGamepadControlsOptions(true);
                    return true;
                }
            }
            return false;
        }
    }
}
