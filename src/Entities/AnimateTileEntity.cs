/*
 * Drives the frame animation of one tile on one tilemap layer by writing the tile's next animation
 * frame into the map each time a per-tile counter reaches that tile's animation time. The
 * constructor captures the layer, the tile position and its current tileset info. Each DoUpdate
 * first re-reads the map so that indices written by other code are picked up before timing. On
 * layer 1, a frame change that alters solidity queues the position on the gameplay view for
 * solidity regeneration. Clipping and out-of-view suspension are both turned off.
 */
using Microsoft.Xna.Framework;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities;

internal class AnimateTileEntity : BaseEntity
{
    private int _Timer = 0;
    private readonly bool _IsPlayLayer;
    private readonly Tilemap _Tilemap;
    private readonly Point _TilePoint;
    private KeenTileInfo _TileInfo;
    private int _TileIndex;

    public override bool ApplyClipping => false;
    public override bool SuspendWhenOutsideView => false;

    public AnimateTileEntity(ViewManager viewManager, GameplayView view, int layer, Point tilePoint) :
        base(viewManager, view)
    {
        // Only layer 1 counts as the play layer, and solidity notifications are sent only from it.
        _IsPlayLayer = layer == 1;
        _Tilemap = view.Level.Layers[layer];
        _TilePoint = tilePoint;
        _TileIndex = _Tilemap.GetTileIndex(_TilePoint.X, _TilePoint.Y);
        _TileInfo = ViewManager.Tileset.GetTileInfo(_TileIndex);
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        // If the index here differs from the cached one, the tile info is reloaded and _Timer
        // carries over.
        var currentTileIndex = _Tilemap.GetTileIndex(_TilePoint.X, _TilePoint.Y);
        if (currentTileIndex != _TileIndex)
        {
            _TileIndex = currentTileIndex;
            _TileInfo = ViewManager.Tileset.GetTileInfo(_TileIndex);
        }

        // _Timer counts DoUpdate calls: with an AnimationTime of 8, the frame advances on the
        // eighth update and the counter restarts at 0. A tile with neither animation nor
        // SwitchNextTile sets Remove.
        if (_TileInfo.AnimationNextTile != 0 && _TileInfo.AnimationTime > 0)
        {
            // Default animation.
            _Timer += 1;
            if (_Timer >= _TileInfo.AnimationTime)
            {
                _Timer = 0;

                // Change to the next tile.
                _Tilemap.TileIndices[_TilePoint.X, _TilePoint.Y] = _TileInfo.AnimationNextTile;

                // Capture old info
                var oldSolidity = _TileInfo.Solidity;
                // Both values are read before _TileInfo is overwritten below, because the next
                // tile's info is compared against them.
                var oldSolidityShape = _TileInfo.SolidityShape;

                _TileIndex = _TileInfo.AnimationNextTile;
                // Because && binds tighter than ||, regeneration is queued when solidity differs,
                // or when only the shape differs and the old tile was not NonSolid.
                _TileInfo = ViewManager.Tileset.GetTileInfo(_TileIndex);

                // Compare old info to new info
                if (_IsPlayLayer && (
                        oldSolidity != _TileInfo.Solidity ||
                        oldSolidityShape != _TileInfo.SolidityShape && oldSolidity != TileSolidity.NonSolid
                    ))
                {
                    // Notify to regen this tile's solidity
                    ((GameplayView)View).NeedRegenerateSolidityMapTiles.Add(_TilePoint);
                    return;
                }
            }
        }
        else if (_TileInfo.SwitchNextTile == 0)
        {
            // No animation or switch; remove from the list
            Remove = true;
        }
    }
}
