/*
 * Collects the game's file and folder paths. Read-only game data uses relative "data/..." paths,
 * while saves and config live in a per-user folder under local application data. Most paths are
 * built at compile time from folder and prefix constants, and two scene backgrounds reuse
 * Graphics.GRAPHICS_FOLDER.
 */
using System;
using System.IO;

namespace GalaxyReimagined.Misc
{
    internal static class PathConstants
    {
        /// <summary>
        /// Computed once, when the class is first used; SpecialFolderOption.Create makes the base
        /// folder exist, but the "GalaxyReimagined" subfolder is created only by the methods below.
        /// </summary>
        public static string APPDATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GalaxyReimagined");

        public const string EXTERNAL_CONSTANTS_FILE = "data/constants.txt";

        public const string HINTS_FILE = "data/hints.txt";

        public const string TEXT_FOLDER = "data/text/";
        public const string PLAINTEXT_FILE_PREFIX = "pt_";
        /// <summary>
        /// Expands to "data/text/pt_intro.txt".
        /// </summary>
        public const string NEW_GAME_TEXT = $"{TEXT_FOLDER}{PLAINTEXT_FILE_PREFIX}intro.txt";
        public const string NEW_GAME_TEXT_BACKGROUND = $"{Graphics.GRAPHICS_FOLDER}scene_backyard.png";
        public const string ENDING_TEXT = $"{TEXT_FOLDER}{PLAINTEXT_FILE_PREFIX}ending.txt";
        public const string ENDING_TEXT_BACKGROUND = $"{Graphics.GRAPHICS_FOLDER}scene_omegamatic.png";
        public const string CREDITS_TEXT = $"{TEXT_FOLDER}{PLAINTEXT_FILE_PREFIX}credits.txt";

        public const string TILESET_FOLDER = "data/tileset/";
        public const string TILESET_FILE = $"{TILESET_FOLDER}tileset.txt";
        public const string LEVELS_FOLDER = "data/levels/";

        public const string MUSIC_FOLDER = "data/music/";
        public const string TITLE_MUSIC = $"{MUSIC_FOLDER}ampton.ogg";

        public const string SOUND_FOLDER = "data/sound/";
        public const string CHEAT_ACTIVATE_SOUND = $"{SOUND_FOLDER}status_close.ogg";

        public const string FONT_FOLDER = "data/font/";
        public const string SMALL_FONT_FILE = $"{FONT_FOLDER}small.txt";
        public const string MEDIUM_FONT_FILE = $"{FONT_FOLDER}medium.txt";
        public const string LARGE_FONT_FILE = $"{FONT_FOLDER}large.txt";

        public const string DEMO_FOLDER = "data/demo/";

        /// <summary>
        /// Creates the folder on each call, which does nothing when it already exists; slot 2 gives
        /// "save2.txt" inside APPDATA_PATH, and any int, including a negative one, is formatted
        /// straight into the name.
        /// </summary>
        public static string GetSaveFilePath(int slot)
        {
            Directory.CreateDirectory(APPDATA_PATH);
            return Path.Combine(APPDATA_PATH, $"save{slot}.txt");
        }

        public static string GetConfigFilePath()
        {
            Directory.CreateDirectory(APPDATA_PATH);
            return Path.Combine(APPDATA_PATH, "config.txt");
        }
    }
}
