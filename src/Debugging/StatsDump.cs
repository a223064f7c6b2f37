/*
 * Builds a spreadsheet of per-level statistics by loading every level file found for indices 0 to
 * 98 into a fresh Level and counting its icons. Point items are turned into a score, and the first
 * tool pickup found is named. Checkpoints and enemies are counted separately for each difficulty,
 * using difficulty marker icons placed on the same tile. The LevelStats fields are then written by
 * reflection to stats.csv in the working directory, one column per field, with the field names as
 * the header row.
 */
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GalaxyReimagined.Debugging
{
    static class StatsDump
    {
        /// <summary>
        /// Order matters: each item's index divided by Constants.POINT_ITEM_VARIANTS picks its
        /// score tier in Dump, so items must stay grouped by tier from cheapest to most valuable.
        /// </summary>
        internal static readonly IconValues[] POINT_ICONS =
        {
            IconValues.CandyStick, IconValues.Gum, IconValues.Marshmallow, IconValues.Lolly, IconValues.Jawbreaker, IconValues.Chocolate, IconValues.Cereal, IconValues.Cocoa, IconValues.Float, IconValues.RedSoda, IconValues.GreenSoda, IconValues.Pizza, IconValues.Donut, IconValues.IceBlock, IconValues.IceCream, IconValues.Sugar, IconValues.Dessert, IconValues.Sundae,
        };
        private static readonly IconValues[] LIFE_ICONS = { IconValues.LifewaterFlask, IconValues.VitalinKeg, IconValues.BigViva };
        private static readonly IconValues[] ENEMY_ICONS =
        {
            IconValues.LickUnderwater, IconValues.Berkeloid, IconValues.Wormouth, IconValues.Skypest, IconValues.Thundercloud, IconValues.Inchworm, IconValues.Bounder, IconValues.Egg, IconValues.Lick, IconValues.Dopefish, IconValues.Schoolfish, IconValues.Spritefish, IconValues.Mimrock, IconValues.Arachnut, IconValues.Mushroom, IconValues.Slug, IconValues.Bird, IconValues.Mine, IconValues.Shelley, IconValues.Spindred, IconValues.ShikadiMaster, IconValues.Sparky, IconValues.ShikadiMine, IconValues.Ampton, IconValues.RoboRed, IconValues.Spirogrip, IconValues.Slicestar, IconValues.Shikadi, IconValues.Shockshund, IconValues.Sphereful, IconValues.Korath, IconValues.Volteface, IconValues.Ceilick, IconValues.Blooguard, IconValues.Babobba, IconValues.Bloog, IconValues.Blooglet, IconValues.Fleex, IconValues.Bobba, IconValues.Nospike, IconValues.Gik, IconValues.Orbatrix, IconValues.Bipship, IconValues.Flect, IconValues.BloogletRedGem, IconValues.BloogletYellowGem, IconValues.BloogletBlueGem, IconValues.BloogletGreenGem, IconValues.Blorb, IconValues.Bip, IconValues.VariableBloogEasyNormalSplit, IconValues.VariableBloogNormalHardSplit
        };
        /// <summary>
        /// Markers that restrict an icon on the same position to certain difficulties; IsValid
        /// interprets them.
        /// </summary>
        private static readonly IconValues[] DIFFICULTY_ICONS = { IconValues.EasyOnly, IconValues.EasyNormalOnly, IconValues.NormalHardOnly, IconValues.HardOnly };

        /// <summary>
        /// Difficulties 0, 1 and 2 are treated as easy, normal and hard. NormalHardOnly accepts 1
        /// and 2 but rejects 0, and any value that is not one of the four markers accepts every
        /// difficulty.
        /// </summary>
        private static bool IsValid(IconValues difficultyIcon, int difficulty)
        {
            switch (difficultyIcon)
            {
                case IconValues.EasyOnly:
                    return difficulty == 0;
                case IconValues.EasyNormalOnly:
                    return difficulty <= 1;
                case IconValues.NormalHardOnly:
                    return difficulty >= 1;
                case IconValues.HardOnly:
                    return difficulty == 2;
                default:
                    return true;
            }
        }

        public static void Dump(Tileset tileset)
        {
            var stats = new List<LevelStats>();

            // Indices with no level file are skipped, so the CSV holds rows only for existing
            // levels, in index order.
            for (int i = 0; i < 99; i++)
            {
                var path = Views.LoadLevelView.FindLevelFilename(i);
                if (path == "")
                {
                    continue;
                }

                // A new Level per index keeps the icons of one file out of the next; only the
                // tileset is shared.
                var level = new Level(tileset);
                LevelFile.LoadLevelFromFile(path, level);

                var levelStats = new LevelStats
                {
                    LevelIndex = i,
                    Name = level.Name,
                    Difficulty = level.Difficulty,
                    Width = level.Width,
                    Height = level.Height,
                    Size = level.Width * level.Height,
                    ExtraLives = level.Icons.Count(icon => LIFE_ICONS.Contains(icon.Value)),
                    ExtraAmmo = level.Icons.Count(icon => icon.Value == IconValues.StunnerAmmo),
                    Gnosticene = level.Icons.Any(icon => icon.Value == IconValues.Gnosticene),
                    Fuse = level.Icons.Any(icon => icon.Value == IconValues.Fuse),
                    Batteries = level.Icons.Count(icon => icon.Value == IconValues.Battery)
                };

                levelStats.TotalScore = 0;
                foreach (var pointIcon in level.Icons.Where(icon => POINT_ICONS.Contains(icon.Value)))
                {
                    // The tier uses integer division; if POINT_ITEM_VARIANTS were 3, Cocoa at
                    // index 7 would land in tier 2 and add 500. Tiers past 5 add nothing.
                    levelStats.TotalScore +=
                        (Array.IndexOf(POINT_ICONS, pointIcon.Value) / Constants.POINT_ITEM_VARIANTS) switch
                        {
                            0 => 100,
                            1 => 200,
                            2 => 500,
                            3 => 1000,
                            4 => 2000,
                            5 => 5000,
                            _ => 0
                        };
                }

                // Only one pickup is reported per level, chosen by this fixed priority, so a level
                // with both Pogo and Stunner shows Pogo.
                if (level.Icons.Any(icon => icon.Value == IconValues.Pogo))
                {
                    levelStats.Pickup = "Pogo";
                }
                else if (level.Icons.Any(icon => icon.Value == IconValues.Stunner))
                {
                    levelStats.Pickup = "Stunner";
                }
                else if (level.Icons.Any(icon => icon.Value == IconValues.Wetsuit))
                {
                    levelStats.Pickup = "Wetsuit";
                }
                else if (level.Icons.Any(icon => icon.Value == IconValues.GrapplingHook))
                {
                    levelStats.Pickup = "Grappling Hook";
                }
                else if (level.Icons.Any(icon => icon.Value == IconValues.RadarChip))
                {
                    levelStats.Pickup = "Radar Chip";
                }
                else
                {
                    levelStats.Pickup = "(none)";
                }

                foreach (var checkpointIcon in level.Icons.Where(icon => icon.Value == IconValues.Lindsey))
                {
                    // Only the first difficulty marker on the same position is used. One
                    // checkpoint can add to one, two or all three counters; an EasyNormalOnly
                    // marker adds to easy and normal.
                    var difficultyIcon = level.Icons.FirstOrDefault(icon => icon.Position == checkpointIcon.Position && DIFFICULTY_ICONS.Contains(icon.Value));
                    if (IsValid(difficultyIcon.Value, 0)) { levelStats.CheckpointsEasy++; }
                    if (IsValid(difficultyIcon.Value, 1)) { levelStats.CheckpointsNormal++; }
                    if (IsValid(difficultyIcon.Value, 2)) { levelStats.CheckpointsHard++; }
                }

                foreach (var enemyIcon in level.Icons.Where(icon => ENEMY_ICONS.Contains(icon.Value)))
                {
                    // Same per-difficulty counting as for checkpoints, applied to every enemy
                    // icon.
                    var difficultyIcon = level.Icons.FirstOrDefault(icon => icon.Position == enemyIcon.Position && DIFFICULTY_ICONS.Contains(icon.Value));
                    if (IsValid(difficultyIcon.Value, 0)) { levelStats.EnemiesEasy++; }
                    if (IsValid(difficultyIcon.Value, 1)) { levelStats.EnemiesNormal++; }
                    if (IsValid(difficultyIcon.Value, 2)) { levelStats.EnemiesHard++; }
                }

                stats.Add(levelStats);
            }

            var records = new List<string>();

            // Reflection supplies both the header and the value order, so adding a field to
            // LevelStats adds a column without touching this code.
            var fields = typeof(LevelStats).GetFields();
            records.Add(string.Join(',', fields.Select(f => f.Name).ToArray()));

            foreach (var levelStats in stats)
            {
                records.Add(string.Join(
                    ',',
                    fields.Select(fi => fi.FieldType == typeof(bool) ? (((bool)fi.GetValue(levelStats)!) ? "Yes" : "No") : (fi.GetValue(levelStats)?.ToString() ?? ""))
                ));
            }

            File.WriteAllLines("stats.csv", records.ToArray());
        }

        /// <summary>
        /// Public fields rather than properties, because GetFields above only sees fields; the
        /// counters start at zero from the struct default.
        /// </summary>
        private struct LevelStats
        {
            public int LevelIndex;
            public string Name;
            public int Difficulty;
            public int Width;
            public int Height;
            public int Size;
            public int TotalScore;
            public int ExtraLives;
            public int ExtraAmmo;
            public string Pickup;
            public bool Gnosticene;
            public bool Fuse;
            public int Batteries;
            public int CheckpointsEasy;
            public int CheckpointsNormal;
            public int CheckpointsHard;
            public int EnemiesEasy;
            public int EnemiesNormal;
            public int EnemiesHard;
        }
    }
}
