/*
 * Bundles keyboard, mouse and gamepad 0 (without stick emulation) and refreshes all three in one
 * call per frame; only the mouse uses the two rectangles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Input
{
    class InputManager
    {
        public readonly KeyboardInput Keyboard = new KeyboardInput();
        public readonly MouseInput Mouse = new MouseInput();
        public readonly GamepadInput Gamepad = new GamepadInput(0);

        public void Update(Rectangle outputBounds, Rectangle internalBounds)
        {
            Keyboard.Update();
            Mouse.Update(outputBounds, internalBounds);
            Gamepad.Update();
        }
    }
}
