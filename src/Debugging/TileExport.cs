/*
 * Renders the tileset's sheet into an offscreen target of the same size and saves it as a PNG,
 * optionally leaving tiles out and drawing an overlay cell on some tiles. Each tile is copied to
 * the same rectangle it occupies in the sheet, so the layout is kept and skipped tiles stay
 * transparent. The PNG is written to the given file name, and a same-named file in the relative
 * Tiled Tilesets folder is overwritten too, but only if it already exists.
 */
using System;
using System.IO;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Debugging;

static class TileExport
{
    public static void ExportTileset(string filename, GraphicsDevice graphicsDevice, Tileset tileset,
        Texture2D solidityOverlay, Func<KeenTileInfo, bool> includeFunction = null)
    {
        using RenderTarget2D target = new RenderTarget2D(graphicsDevice, tileset.Tiles.Width, tileset.Tiles.Height);
        using SpriteBatch batch = new SpriteBatch(graphicsDevice);

        // The target is cleared to transparent so empty areas and filtered-out tiles are saved
        // with zero alpha.
        graphicsDevice.SetRenderTarget(target);
        graphicsDevice.Clear(Color.Transparent);

        batch.Begin(blendState: BlendState.NonPremultiplied, samplerState: SamplerState.PointClamp);
        for (int row = 0; row < tileset.Tiles.Height / Tileset.TILE_SIZE; ++row)
        {
            int startID = row * (tileset.Tiles.Width / Tileset.TILE_SIZE);
            for (int col = 0; col < tileset.Tiles.Width / Tileset.TILE_SIZE; ++col)
            {
                int id = startID + col;
                Rectangle tileRect = tileset.GetTileRect(id);
                KeenTileInfo tileInfo = tileset.GetTileInfo(id);

                // A null filter includes every tile; otherwise tiles for which it returns false
                // are skipped.
                if (includeFunction != null && !includeFunction(tileInfo)) continue;

                batch.Draw(tileset.Tiles, tileRect, tileRect, Color.White);

                // The overlay cell at (16, 0) is drawn only on pole tiles that also have a
                // foreground shape.
                if (solidityOverlay != null && tileInfo.ForegroundShape != TileForeground.None &&
                    tileInfo.Special == TileSpecial.Pole)
                {
                    batch.Draw(solidityOverlay, tileRect, new Rectangle(16, 0, 16, 16), Color.White);
                }
            }
        }
        batch.End();

        // Unbinds the target so drawing returns to the back buffer before the target's pixels are
        // saved.
        graphicsDevice.SetRenderTarget(null);
            
        using (FileStream stream = new FileStream(filename, FileMode.Create))
        {
            target.SaveAsPng(stream, target.Width, target.Height);
        }
        if (File.Exists("../../../EditResources/Tiled Tilesets/" + filename))
        {
            using (FileStream stream = new FileStream("../../../EditResources/Tiled Tilesets/" + filename, FileMode.Create))
            {
                target.SaveAsPng(stream, target.Width, target.Height);
            }
        }
    }
}
