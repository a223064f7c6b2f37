/*
 * None is zero, so a default KeenTileInfo.Special is None.
 */
namespace GalaxyReimagined.Tilemaps;

internal enum TileSpecial
{
    None,
    Deadly,
    Pole,
    NoHang,
    NoFallThrough,
}
