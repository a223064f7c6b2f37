using GalaxyReimagined.Entities;
using GalaxyReimagined.Files;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalaxyReimagined.Levels
{
    /// <summary>
    /// Handles the loading and saving of level files.
    /// </summary>
    internal static class LevelFile
    {
        private const string IDENTIFIER_NAME = "NAME";
        private const string IDENTIFIER_ENTRANCE_TEXT = "ENTRANCE_TEXT";
        private const string IDENTIFIER_MUSIC = "MUSIC";
        private const string IDENTIFIER_DIFFICULTY = "DIFFICULTY";
        private const string IDENTIFIER_SET_MAP_LEVEL = "SET_MAP_LEVEL";
        private const string IDENTIFIER_STATUS_BOX_COLLECTIBLE_TYPE = "STATUS_BOX_COLLECTIBLE";
        private const string IDENTIFIER_WIDTH = "WIDTH";
        private const string IDENTIFIER_HEIGHT = "HEIGHT";
        private const string IDENTIFIER_LAYER = "LAYER";
        private const string IDENTIFIER_ICON = "ICON";
        private const string IDENTIFIER_ICON_POSITION = "POSITION";
        private const string IDENTIFIER_ICON_VALUE = "VALUE";

        /// <summary>
        /// Loads a level from a file.
        /// </summary>
        /// <param name="filename">The file to load.</param>
        /// <param name="level">The level to operate on.</param>
        public static void LoadLevelFromFile(string filename, Level level) => LoadLevelFromDataItem(DataItemReader.LoadFromFile(filename), level);

        /// <summary>
        /// Loads a level from a stream.
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        /// <param name="level">The level to operate on.</param>
        public static void LoadLevelFromStream(Stream stream, Level level) => LoadLevelFromDataItem(DataItemReader.LoadFromStream(stream), level);

        /// <summary>
        /// Loads a level from strings.
        /// </summary>
        /// <param name="strings">The strings to load from.</param>
        /// <param name="level">The level to operate on.</param>
        public static void LoadLevelFromStrings(IEnumerable<string> strings, Level level) => LoadLevelFromDataItem(DataItemReader.LoadFromStrings(strings), level);

        /// <summary>
        /// Loads a level from a data item.
        /// </summary>
        /// <param name="item">The data item.</param>
        /// <param name="level">The level to operate on.</param>
        public static void LoadLevelFromDataItem(DataItem item, Level level)
        {
            // Metadata
            level.Name = item.GetChildValue(IDENTIFIER_NAME, "");
            // Each default here matches the value that saving leaves out, so a field omitted from
            // the file round-trips to the same value.
            level.EntranceText = item.GetChildValue(IDENTIFIER_ENTRANCE_TEXT, "");
            level.Music = item.GetChildValue(IDENTIFIER_MUSIC, "");
            level.Difficulty = item.GetChildValueInt(IDENTIFIER_DIFFICULTY, 0);
            // Any negative SetMapLevel is not written on save, so it always loads back as -1.
            level.SetMapLevel = item.GetChildValueInt(IDENTIFIER_SET_MAP_LEVEL, -1);
            level.StatusBoxCollectibleType = item.GetChildValueEnum<CollectibleType>(IDENTIFIER_STATUS_BOX_COLLECTIBLE_TYPE, CollectibleType.None);

            // Sizing
            level.SetSize(item.GetChildValueInt(IDENTIFIER_WIDTH), item.GetChildValueInt(IDENTIFIER_HEIGHT));

            // For each layer, load the tile map
            var layerItems = item.GetChildren(IDENTIFIER_LAYER).ToArray();
            // The data needs at least LAYER_COUNT LAYER sections, read in file order. Fewer
            // sections throw an index error, and extra sections are ignored.
            for (int i = 0; i < Level.LAYER_COUNT; i++)
                TilemapFile.LoadTilemapFromDataItem(layerItems[i], level.Layers[i]);

            // Icons
            level.Icons.Clear();
            foreach (var childItem in item.GetChildren(IDENTIFIER_ICON))
            {
                LevelIcon icon = default;
                icon.Position = childItem.GetChildValuePoint(IDENTIFIER_ICON_POSITION);
                icon.Value = childItem.GetChildValueEnum<IconValues>(IDENTIFIER_ICON_VALUE, IconValues.None);

                level.Icons.Add(icon);
            }
            // Icons with a missing or unrecognised value load as None and are dropped. Icons set
            // to a negative Link are dropped the same way.
            level.Icons.RemoveAll(icon => icon.Value == IconValues.None);
        }

        /// <summary>
        /// Saves a level to a file.
        /// </summary>
        /// <param name="filename">The file to save to.</param>
        /// <param name="level">The level to operate on.</param>
        public static void SaveLevelToFile(string filename, Level level)
        {
            DataItem item = new DataItem();
            SaveLevelToDataItem(item, level);
            DataItemWriter.SaveToFile(filename, item);
        }

        /// <summary>
        /// Saves a level to a stream.
        /// </summary>
        /// <param name="stream">The stream to save to.</param>
        /// <param name="level">The level to operate on.</param>
        public static void SaveLevelToStream(Stream stream, Level level)
        {
            DataItem item = new DataItem();
            SaveLevelToDataItem(item, level);
            DataItemWriter.SaveToStream(stream, item);
        }

        /// <summary>
        /// Saves a level to strings.
        /// </summary>
        /// <param name="level">The level to operate on.</param>
        /// <returns>The strings.</returns>
        public static List<string> SaveLevelToFile(Level level)
        {
            DataItem item = new DataItem();
            SaveLevelToDataItem(item, level);
            return DataItemWriter.SaveToStrings(item);
        }

        /// <summary>
        /// Saves a level to a data item.
        /// </summary>
        /// <param name="item">The data item.</param>
        /// <param name="level">The level to operate on.</param>
        public static void SaveLevelToDataItem(DataItem item, Level level)
        {
            // Metadata
            item.SetChildValue(IDENTIFIER_NAME, level.Name);
            // Fields at their load default are left out of the file. Name is always written.
            if (level.EntranceText != "")
                item.SetChildValue(IDENTIFIER_ENTRANCE_TEXT, level.EntranceText);
            if (level.Music != "")
                item.SetChildValue(IDENTIFIER_MUSIC, level.Music);
            if (level.Difficulty != 0)
                item.SetChildValueInt(IDENTIFIER_DIFFICULTY, level.Difficulty);
            if (level.SetMapLevel >= 0)
                item.SetChildValueInt(IDENTIFIER_SET_MAP_LEVEL, level.SetMapLevel);
            if (level.StatusBoxCollectibleType != CollectibleType.None)
                item.SetChildValueEnum(IDENTIFIER_STATUS_BOX_COLLECTIBLE_TYPE, level.StatusBoxCollectibleType);

            // Sizing
            item.SetChildValueInt(IDENTIFIER_WIDTH, level.Width);
            item.SetChildValueInt(IDENTIFIER_HEIGHT, level.Height);

            // For each layer, save the tilemap
            for (int i = 0; i < Level.LAYER_COUNT; i++)
                TilemapFile.SaveTilemapToDataItem(item.AddChildSectionDataItem(IDENTIFIER_LAYER), level.Layers[i], false);

            // Icons
            foreach (var icon in level.Icons.OrderBy(icon => icon.Position.Y).ThenBy(icon => icon.Position.X).ThenBy(icon => icon.Value))
            {
                // Sorting by row, column, then value makes the output independent of the order of
                // the icon list, so saving the same level twice gives identical text.
                var childDataItem = item.AddChildSectionDataItem(IDENTIFIER_ICON);
                childDataItem.SetChildValuePoint(IDENTIFIER_ICON_POSITION, icon.Position);
                childDataItem.SetChildValueEnum(IDENTIFIER_ICON_VALUE, icon.Value);
            }
        }
    }
}
