/*
 * Wraps System.Random behind an inclusive min-to-max API, with a shared GlobalRandomizer and a way
 * to reseed from a level's contents, so the same level and difficulty always give the same
 * sequence.
 */
using System;
using GalaxyReimagined.Levels;
using GalaxyReimagined.UserData;

namespace GalaxyReimagined.Misc
{
    internal class Randomizer
    {
        /// <summary>
        /// Seeded with 0 through the default argument, so its sequence is the same on each run
        /// until Reseed is called.
        /// </summary>
        public static readonly Randomizer GlobalRandomizer = new Randomizer();

        private Random _RNG;

        public Randomizer(int seed = 0)
        {
            _RNG = new Random(seed);
        }

        public void Reseed(int seed)
        {
            _RNG = new Random(seed);
        }

        /// <summary>
        /// Starts from a per-difficulty constant, folds in the size, every tile index of the first
        /// three layers and each icon, and then passes the low 32 bits to Random.
        /// </summary>
        public void Reseed(Level level, GameDifficulty difficulty)
        {
            long seed = difficulty switch
            {
                GameDifficulty.Easy => 2863227917975366150L,
                GameDifficulty.Normal => 0,
                GameDifficulty.Hard => 6963266589536013170L,
                _ => throw new NotImplementedException(),
            };

            void Apply(long value)
            {
                // Zero values are skipped, so a tile index of 0 leaves the seed unchanged; with
                // Normal's starting seed of 0, the first nonzero value v rotates 0 to 0 and then
                // sets the seed to v XOR the constant.
                if (value != 0)
                {
                    // Rotates the 64-bit seed left by 19 bits.
                    seed = (seed << 19) | (long)((ulong)seed >> 45);
                    seed += value ^ 4220378038964405068L;
                }
            }

            Apply(level.Width);
            Apply(level.Height);
            for (int y = 0; y < level.Height; y++)
            {
                for (int x = 0; x < level.Width; x++)
                {
                    Apply(level.Layers[0].TileIndices[x, y]);
                    Apply(level.Layers[1].TileIndices[x, y]);
                    Apply(level.Layers[2].TileIndices[x, y]);
                }
            }
            foreach (var icon in level.Icons)
            {
                // The coordinates and the value are summed, so icons with equal sums contribute
                // the same amount.
                Apply(icon.Position.X + icon.Position.Y + (int)icon.Value);
            }

            Reseed((int)seed);
        }

        public bool GetHalfChance()
        {
            return GetRandomValue(1, 2) == 1;
        }

        public bool GetOneInXChance(int x)
        {
            return GetRandomValue(1, x) == 1;
        }

        public bool GetXInYChance(int x, int y)
        {
            // Rolls 1 to y and succeeds on the lowest x outcomes; e.g. x=3, y=4 is true for rolls
            // 1, 2 and 3, a 3-in-4 chance.
            return GetRandomValue(1, y) <= x;
        }

        public int GetRandomValue(int min, int max)
        {
            // Random.Next excludes its upper bound, so adding 1 makes max reachable:
            // GetRandomValue(1, 2) returns 1 or 2.
            return _RNG.Next(min, max + 1);
        }

        public int GetRandomSign()
        {
            return GetHalfChance() ? -1 : 1;
        }
    }
}
