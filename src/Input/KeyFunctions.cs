/*
 * Names the ten input functions that keys can be bound to.
 */
namespace GalaxyReimagined.Input;

internal enum KeyFunctions
{
   Left,
   Up,
   Right,
   Down,
   Jump,
   Pogo,
   Shoot,
   Hook,
   Minimap,
   Cancel,
}
