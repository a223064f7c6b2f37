/*
 * Caches level names by index, reading each level file in full into a throwaway Level on the first
 * request through the indexer; LoadLevelTitle rereads the file and overwrites the entry.
 */
using System.Collections.Generic;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Misc
{
    internal class LevelTitles
    {
        private readonly Tileset _Tileset;
        private readonly Dictionary<int, string> _Titles = new();

        public LevelTitles(Tileset tileset)
        {
            _Tileset = tileset;
        }

        public string this[int index]
        {
            get
            {
                if (!_Titles.ContainsKey(index))
                {
                    LoadLevelTitle(index);
                }
                return _Titles[index];
            }
        }

        public void LoadLevelTitle(int index)
        {
            // The old entry is removed first because Dictionary.Add throws on an existing key.
            if (_Titles.ContainsKey(index))
            {
                _Titles.Remove(index);
            }
            Level level = new Level(_Tileset);
            LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(index, false), level);
            _Titles.Add(index, level.Name);
        }
    }
}
