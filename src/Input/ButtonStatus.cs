/*
 * Names button states: none, pressed, held and released.
 */
namespace GalaxyReimagined.Input;

public enum ButtonStatus
{
   None,
   Pressed,
   Held,
   Released,
}
