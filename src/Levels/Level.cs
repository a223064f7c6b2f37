using GalaxyReimagined.Entities;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Levels
{
    /// <summary>
    /// Contains data for a level.
    /// </summary>
    internal class Level
    {
        /// <summary>
        /// How many tilemap layers a level has.
        /// </summary>
        public const int LAYER_COUNT = 3;

        /// <summary>
        /// Which tilemap layer physics are in.
        /// </summary>
        public const int PHYSICS_LAYER = 1;

        /// <summary>
        /// The width of the level (through all tilemaps).
        /// </summary>
        public int Width
        {
            // All layers are kept the same size by SetSize, so layer 0 stands in for the level.
            get => Layers[0].Width;
            // Setting one dimension resizes every layer and preserves content inside the new
            // bounds.
            set => SetSize(value, Layers[0].Height, true);
        }

        /// <summary>
        /// The height of the level (through all tilemaps).
        /// </summary>
        public int Height
        {
            get => Layers[0].Height;
            set => SetSize(Layers[0].Width, value, true);
        }

        /// <summary>
        /// The different tilemap layers that make up this level.
        /// </summary>
        public readonly Tilemap[] Layers = new Tilemap[LAYER_COUNT];

        /// <summary>
        /// The icons in this level, such as level links.
        /// </summary>
        public readonly List<LevelIcon> Icons = new List<LevelIcon>();

        /// <summary>
        /// The display name of the level.
        /// </summary>
        public string Name = "";

        /// <summary>
        /// The extra text to display on the entrance icon.
        /// </summary>
        public string EntranceText = "";

        /// <summary>
        /// The music track to play when heading to this level.
        /// </summary>
        public string Music = "";

        /// <summary>
        /// An arbitrary difficulty value to help show in level previews.
        /// </summary>
        public int Difficulty;

        /// <summary>
        /// Sets the icon on the overworld map.
        /// </summary>
        public int SetMapLevel = -1;

        /// <summary>
        /// What collectible type to display in the status box.
        /// </summary>
        public CollectibleType StatusBoxCollectibleType;

        /// <summary>
        /// Initializes the level.
        /// </summary>
        /// <param name="tileset">The level's tileset.</param>
        public Level(Tileset tileset)
        {
            // Every layer shares the one tileset passed in.
            for (int i = 0; i < LAYER_COUNT; i++)
                Layers[i] = new Tilemap(tileset);
        }

        /// <summary>
        /// Gets the first level link icon on the given tile position.
        /// </summary>
        /// <param name="x">The X position, in tiles.</param>
        /// <param name="y">The Y position, in tiles.</param>
        public int GetLinkAtTile(int x, int y)
        {
            // Only icons with a non-negative Link count. The first match in list order wins, and
            // -1 means no link on that tile.
            if (Icons.Any(icon => icon.Link >= 0 && icon.Position == new Point(x, y)))
                return Icons.First(icon => icon.Link >= 0 && icon.Position == new Point(x, y)).Link;
            return -1;
        }

        /// <summary>
        /// Gets the first level link icon on the given pixel position.
        /// </summary>
        /// <param name="x">The X position, in pixels.</param>
        /// <param name="y">The Y position, in pixels.</param>
        public int GetLinkAtPixel(int x, int y) => GetLinkAtTile(Utils.DivideAlwaysDown(x, Tileset.TILE_SIZE), Utils.DivideAlwaysDown(y, Tileset.TILE_SIZE));

        /// <summary>
        /// Gets the first level link icon on the given internal position.
        /// </summary>
        /// <param name="x">The external X position.</param>
        /// <param name="y">The external Y position.</param>
        public int GetLinkAtInternalPosition(int x, int y) => GetLinkAtPixel(Utils.DivideAlwaysDown(x, BaseEntity.POSITION_FACTOR), Utils.DivideAlwaysDown(y, BaseEntity.POSITION_FACTOR));

        /// <summary>
        /// Sets the size of the level (through all tilemaps).
        /// </summary>
        /// <param name="width">The width of the level.</param>
        /// <param name="height">The height of the level.</param>
        /// <param name="preserveContents">If true, preserves existing content within the bounds of the new size.</param>
        public void SetSize(int width, int height, bool preserveContents = true)
        {
            foreach (var layer in Layers) 
                layer.SetSize(width, height, preserveContents);
        }

        /// <summary>
        /// Renders this level.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="viewRectangle">The visible area (in internal position).</param>
        /// <param name="foregroundLayers">If true, the foreground layers are rendered. Otherwise, the foreground layers are not rendered.</param>
        public void Render(SpriteBatch spriteBatch, Rectangle viewRectangle, bool foregroundLayers)
        {
            // The physics layer is drawn in both passes, filtered by whether its tiles have a
            // foreground shape; layer 0 is drawn in the background pass and layer 2 in the
            // foreground pass.
            for (int l = foregroundLayers ? 1 : 0, lMax = foregroundLayers ? 2 : 1; l <= lMax; l++)
            {
                // The pass range is 0..1 for the background or 1..2 for the foreground, and only
                // layer 1 falls in both. The XOR makes the background pass take tiles without a
                // foreground shape and the foreground pass take the rest, so each tile is drawn
                // exactly once.
                if (l == PHYSICS_LAYER)
                    Layers[l].Render(spriteBatch, viewRectangle, (ti => (ti.ForegroundShape == TileForeground.None) ^ (foregroundLayers)), false);
                else
                    Layers[l].Render(spriteBatch, viewRectangle);
            }
        }
    }
}
