/*
 * Maps keyboard keys and gamepad buttons to game functions and reports each function's status per
 * frame. Update first saves every function's flag as the previous one, then sets a flag whenever
 * any mapped key or button for it is down, so several bindings act as one button. Overrides set
 * after Update replace the computed status for the functions they contain until the next Update
 * clears them.
 */
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace GalaxyReimagined.Input
{
    class MappedInput
    {
        /// <summary>
        /// When no manager is passed, the instance creates and updates its own. A passed-in manager
        /// is not updated here, so its owner must update it first for this frame's states to be
        /// current.
        /// </summary>
        private readonly InputManager _InputManager;
        private readonly bool _IsOwnInputManager;

        /// <summary>
        /// Null means no overrides. It is reset at the start of every Update, so overrides last
        /// only for that frame's queries.
        /// </summary>
        private Dictionary<KeyFunctions, ButtonStatus>? _OverrideStates;
        public readonly Dictionary<Keys, KeyFunctions> KeyMappings = new();
        public readonly Dictionary<Buttons, KeyFunctions> ButtonMappings = new();
        private readonly Dictionary<KeyFunctions, bool> _LastStates = new();
        private readonly Dictionary<KeyFunctions, bool> _CurrentStates = new();

        public MappedInput(InputManager inputManager)
        {
            if (inputManager == null)
            {
                _InputManager = new InputManager();
                _IsOwnInputManager = true;
            }
            else
            {
                _InputManager = inputManager;
                _IsOwnInputManager = false;
            }

            // Every enum value gets an entry, so the dictionary lookups in GetStatus and IsDown
            // never miss.
            foreach (KeyFunctions function in Utils.GetEnumValues<KeyFunctions>())
            {
                _LastStates.Add(function, false);
                _CurrentStates.Add(function, false);
            }
        }

        public void Update()
        {
            _OverrideStates = null;
            if (_IsOwnInputManager)
            {
                // Empty rectangles are enough here because only the mouse reads them, and mappings
                // read only keyboard and gamepad.
                _InputManager.Update(new(), new());
            }

            foreach (KeyFunctions function in Utils.GetEnumValues<KeyFunctions>())
            {
                _LastStates[function] = _CurrentStates[function];
                // Flags are cleared first so a function stays down only while a mapped key or
                // button is down this frame.
                _CurrentStates[function] = false;
            }

            foreach (var kvp in KeyMappings)
            {
                if (_InputManager.Keyboard.IsKeyDown(kvp.Key))
                {
                    _CurrentStates[kvp.Value] = true;
                }
            }

            foreach (var kvp in ButtonMappings)
            {
                // This goes through GamepadInput.IsButtonDown, so direction-pad mappings follow
                // stick emulation when that pad has it enabled.
                if (_InputManager.Gamepad.IsButtonDown(kvp.Key))
                {
                    _CurrentStates[kvp.Value] = true;
                }
            }
        }

        public void SetOverrideStates(Dictionary<KeyFunctions, ButtonStatus>? overrides)
        {
            _OverrideStates = overrides;
        }

        public ButtonStatus GetStatus(KeyFunctions function, bool ignoreOverrides = false)
        {
            // An override wins unless ignoreOverrides is set. Functions missing from the
            // dictionary fall through to real input.
            if (_OverrideStates != null && !ignoreOverrides && _OverrideStates.ContainsKey(function))
            {
                return _OverrideStates[function];
            }
            bool lastState = _LastStates[function];
            bool currentState = _CurrentStates[function];

            if (currentState && lastState)
            {
                return ButtonStatus.Held;
            }
            else if (lastState)
            {
                return ButtonStatus.Released;
            }
            else if (currentState)
            {
                return ButtonStatus.Pressed;
            }
            else
            {
                return ButtonStatus.None;
            }
        }

        public bool IsDown(KeyFunctions function, bool ignoreOverrides = false)
        {
            if (_OverrideStates != null && !ignoreOverrides && _OverrideStates.ContainsKey(function))
            {
                // For overrides, Pressed and Held count as down, while Released and None count as
                // up.
                return _OverrideStates[function] == ButtonStatus.Pressed || _OverrideStates[function] == ButtonStatus.Held;
            }
            return _CurrentStates[function];
        }
    }
}
