/*
 * Turns input enum values into short labels for a controls screen, and fills a MappedInput with
 * the default keyboard and gamepad bindings. The three name methods are pure lookups. Each uses a
 * switch to pick an abbreviation for keys or buttons whose enum names are long or unclear, and any
 * other value falls back to the enum's own name. Each default setter clears one collection of the
 * MappedInput and then refills it, so calling one resets only that device. SetDefaultAllControls
 * runs both setters in turn.
 */
using GalaxyReimagined.Input;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Misc
{
    internal static class ControlConfigHelpers
    {
        /// <summary>
        /// Returns the enum member name verbatim, e.g. KeyFunctions.Minimap gives "Minimap"; a
        /// value with no named member comes back as its number.
        /// </summary>
        public static string GetFriendlyFunctionName(KeyFunctions function)
        {
            return function.ToString();
        }

        /// <summary>
        /// Only the keys listed below get a short label; every other key falls back to its enum
        /// name, so Keys.F5 shows as "F5" and Keys.Space as "Space".
        /// </summary>
        public static string GetFriendlyKeyName(Keys key)
        {
            switch (key)
            {
                case Keys.Back: return "Bksp";
                case Keys.CapsLock: return "CapsLk";
                case Keys.PageUp: return "PgUp";
                case Keys.PageDown: return "PgDn";
                case Keys.PrintScreen: return "PrtSc";
                // The top-row digit keys drop the "D" prefix, e.g. Keys.D7 shows as "7", while the
                // numeric keypad keys below keep a "Num " prefix so the two rows can be told
                // apart.
                case Keys.D0: return "0";
                case Keys.D1: return "1";
                case Keys.D2: return "2";
                case Keys.D3: return "3";
                case Keys.D4: return "4";
                case Keys.D5: return "5";
                case Keys.D6: return "6";
                case Keys.D7: return "7";
                case Keys.D8: return "8";
                case Keys.D9: return "9";
                case Keys.LeftWindows: return "LWin";
                case Keys.RightWindows: return "RWin";
                case Keys.NumPad0: return "Num 0";
                case Keys.NumPad1: return "Num 1";
                case Keys.NumPad2: return "Num 2";
                case Keys.NumPad3: return "Num 3";
                case Keys.NumPad4: return "Num 4";
                case Keys.NumPad5: return "Num 5";
                case Keys.NumPad6: return "Num 6";
                case Keys.NumPad7: return "Num 7";
                case Keys.NumPad8: return "Num 8";
                case Keys.NumPad9: return "Num 9";
                case Keys.Multiply: return "Num *";
                case Keys.Add: return "Num +";
                case Keys.Separator: return "Sep";
                case Keys.Subtract: return "Num -";
                case Keys.Decimal: return "Num .";
                case Keys.Divide: return "Num /";
                case Keys.NumLock: return "NumLk";
                case Keys.Scroll: return "ScrLk";
                case Keys.LeftShift: return "LShift";
                case Keys.RightShift: return "RShift";
                case Keys.LeftControl: return "LCtrl";
                case Keys.RightControl: return "RCtrl";
                case Keys.LeftAlt: return "LAlt";
                case Keys.RightAlt: return "RAlt";
                // OEM keys show as a single punctuation character instead of their long enum
                // names; OemQuotes and OemBackslash need escapes to yield a double quote and a
                // backslash.
                case Keys.OemSemicolon: return ";";
                case Keys.OemPlus: return "+";
                case Keys.OemComma: return ",";
                case Keys.OemMinus: return "-";
                case Keys.OemPeriod: return ".";
                case Keys.OemQuestion: return "?";
                case Keys.OemTilde: return "~";
                case Keys.OemOpenBrackets: return "[";
                case Keys.OemPipe: return "|";
                case Keys.OemCloseBrackets: return "]";
                case Keys.OemQuotes: return "\"";
                case Keys.OemBackslash: return "\\";
                case Keys.Escape: return "Esc";
                case Keys.Insert: return "Ins";
                case Keys.Delete: return "Del";
                default: return key.ToString();
            }
        }

        /// <summary>
        /// Only the buttons listed below get a short label; others, such as Buttons.A or
        /// Buttons.Start, fall back to their enum names "A" and "Start".
        /// </summary>
        public static string GetFriendlyButtonName(Buttons button)
        {
            switch (button)
            {
                case Buttons.DPadUp: return "Pad U";
                case Buttons.DPadDown: return "Pad D";
                case Buttons.DPadLeft: return "Pad L";
                case Buttons.DPadRight: return "Pad R";
                case Buttons.LeftStick: return "LSB";
                case Buttons.RightStick: return "RSB";
                // "LS" and "RS" alone name the shoulder buttons, while the thumbstick directions
                // further down add a direction letter, so "LS U" is left stick up and "LS" is the
                // left shoulder.
                case Buttons.LeftShoulder: return "LS";
                case Buttons.RightShoulder: return "RS";
                case Buttons.BigButton: return "Power";
                case Buttons.RightTrigger: return "RT";
                case Buttons.LeftTrigger: return "LT";
                case Buttons.RightThumbstickUp: return "RS U";
                case Buttons.RightThumbstickDown: return "RS D";
                case Buttons.RightThumbstickRight: return "RS R";
                case Buttons.RightThumbstickLeft: return "RS L";
                case Buttons.LeftThumbstickUp: return "LS U";
                case Buttons.LeftThumbstickDown: return "LS D";
                case Buttons.LeftThumbstickRight: return "LS R";
                case Buttons.LeftThumbstickLeft: return "LS L";
                default: return button.ToString();
            }
        }

        /// <summary>
        /// Keyboard first, then gamepad; neither step reads the other's collection, so the order
        /// does not change the result.
        /// </summary>
        public static void SetDefaultAllControls(MappedInput mappedInput)
        {
            SetDefaultKeyboardControls(mappedInput);
            SetDefaultGamepadControls(mappedInput);
        }

        public static void SetDefaultKeyboardControls(MappedInput mappedInput)
        {
            // Clearing first makes the defaults replace any custom bindings instead of merging
            // with them.
            mappedInput.KeyMappings.Clear();

            // Directional pad
            mappedInput.KeyMappings.Add(Keys.Left, KeyFunctions.Left);
            mappedInput.KeyMappings.Add(Keys.Up, KeyFunctions.Up);
            mappedInput.KeyMappings.Add(Keys.Right, KeyFunctions.Right);
            mappedInput.KeyMappings.Add(Keys.Down, KeyFunctions.Down);
            // WASD repeats the arrow-key directions, so Keys.Left and Keys.A both produce
            // KeyFunctions.Left.
            mappedInput.KeyMappings.Add(Keys.A, KeyFunctions.Left);
            mappedInput.KeyMappings.Add(Keys.W, KeyFunctions.Up);
            mappedInput.KeyMappings.Add(Keys.D, KeyFunctions.Right);
            mappedInput.KeyMappings.Add(Keys.S, KeyFunctions.Down);

            // Other buttons
            mappedInput.KeyMappings.Add(Keys.LeftControl, KeyFunctions.Jump);
            // Left and right modifier keys are bound in pairs so either side of the keyboard
            // triggers the same function; Escape and Pause below likewise both give Cancel.
            mappedInput.KeyMappings.Add(Keys.RightControl, KeyFunctions.Jump);
            mappedInput.KeyMappings.Add(Keys.LeftShift, KeyFunctions.Hook);
            mappedInput.KeyMappings.Add(Keys.RightShift, KeyFunctions.Hook);
            mappedInput.KeyMappings.Add(Keys.LeftAlt, KeyFunctions.Pogo);
            mappedInput.KeyMappings.Add(Keys.RightAlt, KeyFunctions.Pogo);
            mappedInput.KeyMappings.Add(Keys.Space, KeyFunctions.Shoot);
            mappedInput.KeyMappings.Add(Keys.Enter, KeyFunctions.Minimap);
            mappedInput.KeyMappings.Add(Keys.Escape, KeyFunctions.Cancel);
            mappedInput.KeyMappings.Add(Keys.Pause, KeyFunctions.Cancel);
        }

        public static void SetDefaultGamepadControls(MappedInput mappedInput)
        {
            // Only the button collection is cleared here, so keyboard bindings survive a gamepad
            // reset.
            mappedInput.ButtonMappings.Clear();

            // Directional pad
            mappedInput.ButtonMappings.Add(Buttons.DPadLeft, KeyFunctions.Left);
            mappedInput.ButtonMappings.Add(Buttons.DPadUp, KeyFunctions.Up);
            mappedInput.ButtonMappings.Add(Buttons.DPadRight, KeyFunctions.Right);
            mappedInput.ButtonMappings.Add(Buttons.DPadDown, KeyFunctions.Down);

            // Left thumbstick
            mappedInput.ButtonMappings.Add(Buttons.LeftThumbstickLeft, KeyFunctions.Left);
            // The left thumbstick directions in this block mirror the D-pad, giving each direction
            // two bindings; the right thumbstick directions have labels above but no default
            // binding.
            mappedInput.ButtonMappings.Add(Buttons.LeftThumbstickUp, KeyFunctions.Up);
            mappedInput.ButtonMappings.Add(Buttons.LeftThumbstickRight, KeyFunctions.Right);
            mappedInput.ButtonMappings.Add(Buttons.LeftThumbstickDown, KeyFunctions.Down);

            // Other buttons
            mappedInput.ButtonMappings.Add(Buttons.A, KeyFunctions.Jump);
            mappedInput.ButtonMappings.Add(Buttons.B, KeyFunctions.Pogo);
            mappedInput.ButtonMappings.Add(Buttons.X, KeyFunctions.Shoot);
            mappedInput.ButtonMappings.Add(Buttons.Y, KeyFunctions.Hook);
            // The shoulders and triggers duplicate the face buttons: A and LeftShoulder give Jump,
            // B and RightShoulder Pogo, X and RightTrigger Shoot, Y and LeftTrigger Hook.
            mappedInput.ButtonMappings.Add(Buttons.LeftShoulder, KeyFunctions.Jump);
            mappedInput.ButtonMappings.Add(Buttons.RightShoulder, KeyFunctions.Pogo);
            mappedInput.ButtonMappings.Add(Buttons.LeftTrigger, KeyFunctions.Hook);
            mappedInput.ButtonMappings.Add(Buttons.RightTrigger, KeyFunctions.Shoot);
            mappedInput.ButtonMappings.Add(Buttons.Start, KeyFunctions.Minimap);
            mappedInput.ButtonMappings.Add(Buttons.Back, KeyFunctions.Cancel);
        }
    }
}
