/*
 * Tracks one gamepad across frames so callers can tell presses, holds and releases apart. Update
 * must run once per frame: it moves the current snapshot into the previous one and polls the pad.
 * With left-stick emulation on, Update also reduces the direction pad, or the left stick when no
 * pad direction is down, to a point with one -1..1 value per axis. Both query methods then answer
 * the four pad buttons from that point instead of from the raw state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace GalaxyReimagined.Input
{
    class GamepadInput
    {
        private GamePadState _LastState;
        private GamePadState _CurrentState;
        /// <summary>
        /// Queries for these four buttons are routed to the emulated direction point whenever
        /// emulation is on.
        /// </summary>
        private static readonly Buttons[] DPAD_BUTTONS = new Buttons[] { Buttons.DPadLeft, Buttons.DPadUp, Buttons.DPadRight, Buttons.DPadDown };
        /// <summary>
        /// Each axis ends as -1, 0 or 1, with left and up negative. Opposite directions held
        /// together cancel to 0. These points are only updated while emulation is on.
        /// </summary>
        private Point _LastDPadState, _CurrentDPadState;

        public readonly int GamepadIndex;
        public readonly bool LeftStickEmulatesDPad;

        public GamepadInput(int gamepadIndex, bool leftStickEmulatesDPad = false)
        {
            GamepadIndex = gamepadIndex;
            LeftStickEmulatesDPad = leftStickEmulatesDPad;
        }

        /// <summary>
        /// Analog values come straight from the latest snapshot and ignore the emulation setting.
        /// </summary>
        public Vector2 LeftStick => _CurrentState.ThumbSticks.Left;
        public Vector2 RightStick => _CurrentState.ThumbSticks.Right;
        public float LeftTrigger => _CurrentState.Triggers.Left;
        public float RightTrigger => _CurrentState.Triggers.Right;

        public void Update()
        {
            _LastState = _CurrentState;
            _CurrentState = GamePad.GetState(GamepadIndex);
            if (LeftStickEmulatesDPad)
            {
                // The old point must be saved before the reset so GetButtonStatus can detect edges
                // on emulated directions.
                _LastDPadState = _CurrentDPadState;
                _CurrentDPadState = new Point(0, 0);
                // Any real pad direction being down makes the pad win outright. The stick is then
                // ignored for the whole frame, including its other axis.
                bool noDPadButtonDown = true;
                foreach (Buttons b in DPAD_BUTTONS)
                {
                    if (_CurrentState.IsButtonDown(b))
                    {
                        noDPadButtonDown = false;
                        break;
                    }
                }
                if (noDPadButtonDown)
                {
                    if (_CurrentState.IsButtonDown(Buttons.LeftThumbstickLeft))
                    {
                        // Left and up subtract while right and down add, so a stick pushed up and
                        // right gives (1,-1).
                        _CurrentDPadState.X -= 1;
                    }
                    if (_CurrentState.IsButtonDown(Buttons.LeftThumbstickUp))
                    {
                        _CurrentDPadState.Y -= 1;
                    }
                    if (_CurrentState.IsButtonDown(Buttons.LeftThumbstickRight))
                    {
                        _CurrentDPadState.X += 1;
                    }
                    if (_CurrentState.IsButtonDown(Buttons.LeftThumbstickDown))
                    {
                        _CurrentDPadState.Y += 1;
                    }
                }
                else
                {
                    if (_CurrentState.IsButtonDown(Buttons.DPadLeft))
                    {
                        _CurrentDPadState.X -= 1;
                    }
                    if (_CurrentState.IsButtonDown(Buttons.DPadUp))
                    {
                        _CurrentDPadState.Y -= 1;
                    }
                    if (_CurrentState.IsButtonDown(Buttons.DPadRight))
                    {
                        _CurrentDPadState.X += 1;
                    }
                    if (_CurrentState.IsButtonDown(Buttons.DPadDown))
                    {
                        _CurrentDPadState.Y += 1;
                    }
                }
            }
        }

        public ButtonStatus GetButtonStatus(Buttons button)
        {
            bool lastState, currentState;
            //only use the thumbstick's dpad emu when it's needed, because the real dpad takes precedence elsewise
            if (LeftStickEmulatesDPad && DPAD_BUTTONS.Contains(button))
            {
                // An emulated direction counts as down when its axis has the matching sign, for
                // example DPadLeft when X is -1. The default arm cannot be reached, since the
                // button was already checked against the four directions.
                lastState = button switch
                {
                    Buttons.DPadLeft => _LastDPadState.X < 0,
                    Buttons.DPadUp => _LastDPadState.Y < 0,
                    Buttons.DPadRight => _LastDPadState.X > 0,
                    Buttons.DPadDown => _LastDPadState.Y > 0,
                    _ => throw new NotImplementedException()
                };
                currentState = button switch
                {
                    Buttons.DPadLeft => _CurrentDPadState.X < 0,
                    Buttons.DPadUp => _CurrentDPadState.Y < 0,
                    Buttons.DPadRight => _CurrentDPadState.X > 0,
                    Buttons.DPadDown => _CurrentDPadState.Y > 0,
                    _ => throw new NotImplementedException()
                };
            }
            else
            {
                lastState = _LastState.IsButtonDown(button);
                currentState = _CurrentState.IsButtonDown(button);
            }

            // Two frames give four outcomes: down in both is Held, down only before is Released,
            // down only now is Pressed, and neither is None.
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

        /// <summary>
        /// This uses the same routing as GetButtonStatus but consults only the current frame.
        /// </summary>
        public bool IsButtonDown(Buttons button)
        {
            if (LeftStickEmulatesDPad && DPAD_BUTTONS.Contains(button))
            {
                return button switch
                {
                    Buttons.DPadLeft => _CurrentDPadState.X < 0,
                    Buttons.DPadUp => _CurrentDPadState.Y < 0,
                    Buttons.DPadRight => _CurrentDPadState.X > 0,
                    Buttons.DPadDown => _CurrentDPadState.Y > 0,
                    _ => throw new NotImplementedException()
                };
            }
            return _CurrentState.IsButtonDown(button);
        }
    }
}
