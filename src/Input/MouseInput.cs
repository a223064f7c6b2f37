/*
 * Tracks the mouse between frames and converts its window position into the game's internal
 * coordinates. Update subtracts the output rectangle's origin and scales each axis by internal
 * size over output size; the result is the canvas position. Adding the internal rectangle's origin
 * then gives the full position. Each delta compares against the previous Update, and button
 * queries give the same four-way status as the other input classes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace GalaxyReimagined.Input
{
    class MouseInput
    {
        private MouseState _LastState;
        private MouseState _CurrentState;

        //scaled to match the size of the game output
        private Point _LastAdjustedCanvasPosition;
        private Point _CurrentAdjustedCanvasPosition;
        //scaled to match the size of the game output and position on the game canvas
        private Point _LastAdjustedPosition;
        private Point _CurrentAdjustedPosition;

        public void Update(Rectangle outputBounds, Rectangle internalBounds)
        {
            _LastState = _CurrentState;
            _CurrentState = Mouse.GetState();

            _LastAdjustedCanvasPosition = _CurrentAdjustedCanvasPosition;
            _LastAdjustedPosition = _CurrentAdjustedPosition;
            _CurrentAdjustedPosition = _CurrentState.Position;
            // For example, take output at (100,50) sized 640x480 and internal at (0,0) sized
            // 320x240. A mouse at (420,290) becomes (320,240), scales to (160,120), and stays
            // (160,120) after the zero origin is added.
            _CurrentAdjustedPosition -= outputBounds.Location;
            // Scaling is skipped when the sizes match. Integer multiply-then-divide truncates
            // toward zero, so fractional positions are dropped.
            if (outputBounds.Width != internalBounds.Width)
            {
                _CurrentAdjustedPosition.X = _CurrentAdjustedPosition.X * internalBounds.Width / outputBounds.Width;
            }
            if (outputBounds.Height != internalBounds.Height)
            {
                _CurrentAdjustedPosition.Y = _CurrentAdjustedPosition.Y * internalBounds.Height / outputBounds.Height;
            }
            _CurrentAdjustedCanvasPosition = _CurrentAdjustedPosition;
            _CurrentAdjustedPosition += internalBounds.Location;
        }

        public Point MousePosition => _CurrentAdjustedPosition;
        /// <summary>
        /// Previous positions start at (0,0), so deltas only make sense after two Updates.
        /// </summary>
        public Point MouseDelta => _CurrentAdjustedPosition - _LastAdjustedPosition;
        public Point CanvasMousePosition => _CurrentAdjustedCanvasPosition;
        public Point CanvasMouseDelta => _CurrentAdjustedCanvasPosition - _LastAdjustedCanvasPosition;

        public Point RawMousePosition => _CurrentState.Position;
        public Point RawMouseDelta => _CurrentState.Position - _LastState.Position;

        /// <summary>
        /// The change of MonoGame's cumulative wheel value since the last update.
        /// </summary>
        public int ScrollDelta => _CurrentState.ScrollWheelValue - _LastState.ScrollWheelValue;

        public ButtonStatus GetButtonStatus(MouseButton button)
        {
            // Only Left, Middle and Right are handled; any other MouseButton value throws.
            ButtonState lastState = button switch
            {
                MouseButton.Left => _LastState.LeftButton,
                MouseButton.Middle => _LastState.MiddleButton,
                MouseButton.Right => _LastState.RightButton,
                _ => throw new NotImplementedException()
            };
            ButtonState currentState = button switch
            {
                MouseButton.Left => _CurrentState.LeftButton,
                MouseButton.Middle => _CurrentState.MiddleButton,
                MouseButton.Right => _CurrentState.RightButton,
                _ => throw new NotImplementedException()
            };
            bool lastStateDown = lastState == ButtonState.Pressed;
            bool currentStateDown = currentState == ButtonState.Pressed;

            if (currentStateDown && lastStateDown)
            {
                return ButtonStatus.Held;
            }
            else if (lastStateDown)
            {
                return ButtonStatus.Released;
            }
            else if (currentStateDown)
            {
                return ButtonStatus.Pressed;
            }
            else
            {
                return ButtonStatus.None;
            }
        }

        public bool IsButtonDown(MouseButton button)
        {
            ButtonState currentState = button switch
            {
                MouseButton.Left => _CurrentState.LeftButton,
                MouseButton.Middle => _CurrentState.MiddleButton,
                MouseButton.Right => _CurrentState.RightButton,
                _ => throw new NotImplementedException()
            };
            return currentState == ButtonState.Pressed;
        }
    }
}
