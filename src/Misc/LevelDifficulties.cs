/*
 * Caches each level's difficulty by level index, loading the whole level file into a throwaway
 * Level on first request. The indexer loads on a miss, and LoadLevelDifficulty forces a fresh read
 * that replaces any cached value.
 */
using System.Collections.Generic;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Misc
{
    internal class LevelDifficulties
    {
        private readonly Tileset _Tileset;
        private readonly Dictionary<int, int> _Difficulties = new();

        public LevelDifficulties(Tileset tileset)
        {
            _Tileset = tileset;
        }

        public int this[int index]
        {
            get
            {
                if (!_Difficulties.ContainsKey(index))
                {
                    LoadLevelDifficulty(index);
                }
                return _Difficulties[index];
            }
        }

        public void LoadLevelDifficulty(int index)
        {
            if (_Difficulties.ContainsKey(index))
            {
                _Difficulties.Remove(index);
            }
            Level level = new Level(_Tileset);
            // If loading throws, nothing is added, so the next read for that index tries the file
            // again.
            LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(index, false), level);
            _Difficulties.Add(index, level.Difficulty);
        }
    }
}
