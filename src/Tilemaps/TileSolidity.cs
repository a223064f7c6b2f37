/*
 * NonSolid is zero, so a default KeenTileInfo is not solid.
 */
namespace GalaxyReimagined.Tilemaps;

internal enum TileSolidity
{
    NonSolid,
    Solid,
    Platform,
}
