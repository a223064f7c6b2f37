/*
 * Expands the level's physics layer into a grid holding one solidity value per pixel. Regenerate
 * either rebuilds the whole grid or rewrites only the listed tiles. Each tile's solidity and shape
 * come from its tile info, are replaced by a solidity-override icon on that tile if present, and
 * are forced to full solid when an unbroken QED entity's rectangle holds the tile's top-left
 * pixel. The indexer reads the grid and reports a solid ring around it, and Render draws the grid
 * as one coloured rectangle per pixel.
 */
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Levels
{
    class SolidityMap
    {
        /// <summary>
        /// Pixels within this distance outside the grid read as Solid, and pixels farther out read
        /// as NonSolid. With a 640-pixel-wide grid, x = -32 and x = 671 are Solid, while x = -33
        /// and x = 672 are NonSolid.
        /// </summary>
        private const int SOLID_BORDER_SIZE = 32;

        public readonly Level Level;
        /// <summary>
        /// Indexed [x, y] in pixels. A full regeneration sizes it to Width*TILE_SIZE by
        /// Height*TILE_SIZE.
        /// </summary>
        private TileSolidity[,] _SolidityMap = new TileSolidity[0, 0];

        public SolidityMap(Level level)
        {
            Level = level;
            Regenerate();
        }

        public TileSolidity this[int x, int y]
        {
            get
            {
                if (x >= 0 && x < _SolidityMap.GetLength(0) && y >= 0 && y < _SolidityMap.GetLength(1))
                {
                    return _SolidityMap[x, y];
                }
                if (x >= -SOLID_BORDER_SIZE && x < _SolidityMap.GetLength(0) + SOLID_BORDER_SIZE && y >= -SOLID_BORDER_SIZE && y < _SolidityMap.GetLength(1) + SOLID_BORDER_SIZE)
                {
                    return TileSolidity.Solid;
                }
                return TileSolidity.NonSolid;
            }
        }

        private void InternalUpdateTileOnPixelMap(KeenTileInfo info, int tileX, int tileY, QEDEntity? qed)
        {
            TileSolidity solidity = info.Solidity;
            TileShape solidityShape = info.SolidityShape;
            // Override icons are those whose value lies from SolidityOverrideNone to
            // SolidityOverrideSlopeBelowMidToLow inclusive. If several sit on the tile, the first
            // one in Level.Icons wins.
            var icons = Level.Icons.Where(icon => icon.Position == new Point(tileX, tileY) &&
                (int)icon.Value >= (int)IconValues.SolidityOverrideNone &&
                (int)icon.Value <= (int)IconValues.SolidityOverrideSlopeBelowMidToLow);
            if (icons.Any())
            {
                LevelIcon icon = icons.First();
                // Any override other than None makes the tile Solid, never Platform.
                solidity = icon.Value == IconValues.SolidityOverrideNone ? TileSolidity.NonSolid : TileSolidity.Solid;
                // The shape is the icon's offset from SolidityOverrideFull. This relies on the
                // override icon values being declared in the same order as TileShape, starting
                // with Full as Normal.
                solidityShape = (TileShape)(icon.Value == IconValues.SolidityOverrideNone ? 0 : ((int)icon.Value - (int)IconValues.SolidityOverrideFull));
            }

            if (qed != null && !qed.Broken)
            {
                // Only the tile's top-left pixel is tested, so a tile the QED rectangle covers
                // only partly is forced solid only if that corner falls inside.
                Point offsetCoord = new Point(tileX * Tileset.TILE_SIZE, tileY * Tileset.TILE_SIZE);
                if (qed.AbsoluteCollisionRectangle.Contains(offsetCoord))
                {
                    solidity = TileSolidity.Solid;
                    solidityShape = TileShape.Normal;
                }
            }

            // The hard-coded 15 and 8 treat a tile as 16 pixels across, with 15 - ty as the height
            // above the bottom row. For SlopeAboveLowToHigh, pixel (3,12) is solid because 3 >= 15
            // - 12, but (2,12) is not. Half-rate shapes halve tx so the edge moves one row every
            // two columns, and the Mid variants add 8 to start halfway.
            for (int ty = 0; ty < Tileset.TILE_SIZE; ty++)
            {
                for (int tx = 0; tx < Tileset.TILE_SIZE; tx++)
                {
                    Point p = new Point(tx + tileX * Tileset.TILE_SIZE, ty + tileY * Tileset.TILE_SIZE);
                    if (solidity == TileSolidity.NonSolid)
                    {
                        // Non-solid tiles skip the shape entirely, which is why the None
                        // override's shape value never matters.
                        _SolidityMap[p.X, p.Y] = TileSolidity.NonSolid;
                        continue;
                    }

                    _SolidityMap[p.X, p.Y] = solidityShape switch
                    {
                        TileShape.Normal => solidity,
                        TileShape.SlopeAboveLowToHigh => tx >= (15 - ty) ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeAboveLowToMid => (tx / 2) >= (15 - ty) ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeAboveMidToHigh => (tx / 2 + 8) >= (15 - ty) ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeAboveHighToLow => tx <= ty ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeAboveHighToMid => (tx / 2) <= ty ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeAboveMidToLow => (tx / 2 + 8) <= ty ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeBelowLowToHigh => tx <= (15 - ty) ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeBelowLowToMid => (tx / 2) <= (15 - ty) ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeBelowMidToHigh => (tx / 2 + 8) <= (15 - ty) ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeBelowHighToLow => tx >= ty ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeBelowHighToMid => (tx / 2) >= ty ? solidity : TileSolidity.NonSolid,
                        TileShape.SlopeBelowMidToLow => (tx / 2 + 8) >= ty ? solidity : TileSolidity.NonSolid,
                        _ => throw new NotImplementedException(),
                    };
                }
            }
        }

        /// <summary>
        /// With positions null, the grid is reallocated to the level's current size and every tile
        /// is rewritten. Otherwise only the listed tiles are rewritten in place, and they must lie
        /// inside the existing grid. The qed argument affects only tiles handled in this call, so a
        /// later call without it drops the forced solidity.
        /// </summary>
        public void Regenerate(IEnumerable<Point>? positions = null, QEDEntity? qed = null)
        {
            Tilemap solidityTilemap = Level.Layers[Level.PHYSICS_LAYER];
            if (positions == null)
            {
                _SolidityMap = new TileSolidity[Level.Width * Tileset.TILE_SIZE, Level.Height * Tileset.TILE_SIZE];
                for (int y = 0; y < Level.Height; y++)
                {
                    for (int x = 0; x < Level.Width; x++)
                    {
                        KeenTileInfo info = solidityTilemap.GetTileInfo(x, y);
                        InternalUpdateTileOnPixelMap(info, x, y, qed);
                    }
                }
                return;
            }
            foreach (Point position in positions)
            {
                KeenTileInfo info = solidityTilemap.GetTileInfo(position.X, position.Y);
                InternalUpdateTileOnPixelMap(info, position.X, position.Y, qed);
            }
        }

        public void Render(SpriteBatch spriteBatch, Rectangle viewRegion, Texture2D pixelTexture)
        {
            // This clips to the map, so the border pixels the indexer reports are never drawn.
            // Each pixel is drawn at its offset from the view's own origin.
            Point origin = viewRegion.Location;
            viewRegion = Rectangle.Intersect(viewRegion, new Rectangle(0, 0, _SolidityMap.GetLength(0), _SolidityMap.GetLength(1)));
            for (int y = viewRegion.Top; y < viewRegion.Bottom; y++)
            {
                for (int x = viewRegion.Left; x < viewRegion.Right; x++)
                {
                    // Non-solid pixels are drawn transparent, and any solidity other than the
                    // three named values gets the light magenta fallback.
                    spriteBatch.Draw(pixelTexture, new Rectangle(x - origin.X, y - origin.Y, 1, 1), _SolidityMap[x, y] switch
                    {
                        TileSolidity.NonSolid => Color.Transparent,
                        TileSolidity.Solid => Palette.DarkMagenta,
                        TileSolidity.Platform => Palette.Teal,
                        _ => Palette.LightMagenta,
                    });
                }
            }
        }
    }
}
