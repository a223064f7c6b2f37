/*
 * Mutable value struct whose default is NonSolid, Normal, None, None, with all three ints zero.
 */
namespace GalaxyReimagined.Tilemaps;

internal struct KeenTileInfo
{
    public TileSolidity Solidity;
    public TileShape SolidityShape;
    public TileSpecial Special;
    public TileForeground ForegroundShape;
    public int AnimationTime;
    public int AnimationNextTile;
    public int SwitchNextTile;
}
