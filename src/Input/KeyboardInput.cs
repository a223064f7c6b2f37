/*
 * Keeps the previous and current keyboard snapshots so a key can be reported as an edge or as a
 * level. Update must run once per frame before any queries, or both snapshots go stale together.
 */
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Input
{
    class KeyboardInput
    {
        private KeyboardState _LastState;
        private KeyboardState _CurrentState;

        public void Update()
        {
            _LastState = _CurrentState;
            _CurrentState = Keyboard.GetState();
        }

        public ButtonStatus GetKeyStatus(Keys key)
        {
            bool lastState = _LastState.IsKeyDown(key);
            bool currentState = _CurrentState.IsKeyDown(key);

            // Held needs the key down in both snapshots, while Released means it was down only in
            // the previous one.
            if(currentState && lastState)
            {
                return ButtonStatus.Held;
            }
            else if(lastState)
            {
                return ButtonStatus.Released;
            }
            else if(currentState)
            {
                return ButtonStatus.Pressed;
            }
            else
            {
                return ButtonStatus.None;
            }
        }

        public bool IsKeyDown(Keys key)
        {
            return _CurrentState.IsKeyDown(key);
        }
    }
}
