/*
 * None is zero and the default, and is distinct from both Off and Disabled.
 */
namespace GalaxyReimagined.Views;

internal enum MenuToggleState
{
    None,

    Off,

    On,

    Disabled,
}
