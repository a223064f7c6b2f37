/*
 * Names the three mouse buttons: left, middle and right.
 */
namespace GalaxyReimagined.Input;

public enum MouseButton
{
   Left,
   Middle,
   Right,
}
