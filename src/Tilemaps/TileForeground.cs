/*
 * None is zero, so a default ForegroundShape field reads None.
 */
namespace GalaxyReimagined.Tilemaps;

internal enum TileForeground
{
    None,
    All,
    TopHalf,
    RightHalf,
    BottomHalf,
    LeftHalf,
}
