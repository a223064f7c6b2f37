/*
 * Converts Tiled map files into levels and saves them. ImportAllTiledLevels creates the levels
 * folder, builds a level for each .tmx in data/raw/Maps, fills it through ImportTiledLevel and
 * writes it to a .txt file of the same base name. ImportTiledLevel loads the first three map
 * layers into the level's tile layers and takes the level size from the first. It turns every
 * nonzero tile of any later layer into an icon, sorts the icons, and reads optional metadata from
 * a .txt file beside the map.
 */
using GalaxyReimagined.Entities;
using GalaxyReimagined.Files;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Linq;

namespace GalaxyReimagined.Import
{
    static class KeenTiledImport
    {
        public static void ImportAllTiledLevels(Tileset tileset)
        {
            Directory.CreateDirectory(PathConstants.LEVELS_FOLDER);
            foreach (string file in Directory.GetFiles("data/raw/Maps", "*.tmx"))
            {
                Level level = new(tileset);
                ImportTiledLevel(file, level);
                LevelFile.SaveLevelToFile($"{PathConstants.LEVELS_FOLDER}{Path.GetFileNameWithoutExtension(file)}.txt", level);
            }
        }

        public static void ImportTiledLevel(string levelFilename, Level level)
        {
            int layerCount = TiledImport.GetTiledMapLayerCount(levelFilename);

            // Tiled layers are numbered from 1 here. At most three go into Layers[0] to Layers[2],
            // so a map with fewer layers leaves the remaining level layers unloaded.
            for (int i = 1; i <= Math.Min(3, layerCount); i++)
            {
                TiledImport.LoadTiledMap(levelFilename, i, level.Layers[i - 1]);
            }
            // The size is taken after loading because the first layer only has its dimensions once
            // the map has been read; the icon tilemaps below are sized from it.
            level.SetSize(level.Layers[0].Width, level.Layers[0].Height);

            // Every layer past the third is an icon layer, and each one gets a fresh tilemap on
            // the first layer's tileset, sized to the level.
            for (int i = 4; i <= layerCount; i++)
            {
                Tilemap icons = new(level.Layers[0].Tileset);
                icons.SetSize(level.Width, level.Height);
                TiledImport.LoadTiledMap(levelFilename, i, icons);

                for (int y = 0; y < icons.Height; y++)
                {
                    for (int x = 0; x < icons.Width; x++)
                    {
                        int iconValue = icons.TileIndices[x, y];
                        // Zero is an empty cell. Any other tile index is cast straight to
                        // IconValues, so icon layers must place tiles whose indices match that
                        // enum.
                        if (iconValue > 0)
                        {
                            LevelIcon icon = new LevelIcon()
                            {
                                Position = new Point(x, y),
                                Value = (IconValues)iconValue
                            };
                            level.Icons.Add(icon);
                        }
                    }
                }
            }
            // The comparison returns b minus a, so icons end up in descending order: by Y, then X,
            // then value. For icons at (2,5) and (7,3), 3 - 5 = -2, so (2,5) sorts first.
            level.Icons.Sort((LevelIcon a, LevelIcon b) =>
            {
                int spacialDiff = b.Position.Y - a.Position.Y;
                if (spacialDiff == 0)
                {
                    spacialDiff = b.Position.X - a.Position.X;
                }
                if (spacialDiff == 0)
                {
                    spacialDiff = (int)b.Value - (int)a.Value;
                }
                return spacialDiff;
            });

            // Metadata is optional; without the .txt the level keeps its existing values. Missing
            // keys fall back to the defaults shown, for example SET_MAP_LEVEL becomes -1.
            if (File.Exists(Path.ChangeExtension(levelFilename, ".txt")))
            {
                DataItem data = DataItemReader.LoadFromFile(Path.ChangeExtension(levelFilename, ".txt"));
                level.Name = data.GetChildValue("NAME", "");
                level.EntranceText = data.GetChildValue("ENTRANCE_TEXT", "");
                level.Music = data.GetChildValue("MUSIC", "");
                level.Difficulty = data.GetChildValueInt("DIFFICULTY", 0);
                level.SetMapLevel = data.GetChildValueInt("SET_MAP_LEVEL", -1);
                level.StatusBoxCollectibleType = data.GetChildValueEnum<CollectibleType>("STATUS_BOX_COLLECTIBLE", CollectibleType.None);
            }
        }
    }
}
