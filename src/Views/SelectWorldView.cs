/*
 * Popup for choosing a destination world from a fixed list, where each entry appears only once its
 * required save event is set. Option names come from loading each level file. TransformResult maps
 * the chosen visible position back to a level number by recounting the available entries.
 */
using GalaxyReimagined.Levels;
using GalaxyReimagined.UserData;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace GalaxyReimagined.Views
{
    internal class SelectWorldView : OptionPopupView
    {
        private const string POPUP_TEXT = "Select a world to travel to.";

        /// <summary>
        /// Parallel to REQUIRED_EVENTS; a negative event index there means the entry is always
        /// available.
        /// </summary>
        public static readonly int[] SELECTABLE_LEVELS = [58, 60, 59];

        public static readonly int[] REQUIRED_EVENTS = [-1, 0, 1];

        /// <summary>
        /// Cancel closes the popup without invoking OnConfirmOption.
        /// </summary>
        protected override int TreatExitAs => -2;

        public SelectWorldView(ViewManager viewManager, Texture2D background) : base(viewManager, background, POPUP_TEXT)
        {
        }

        protected override string[] GetOptions()
        {
            List<string> names = [];

            for (int i = 0; i < SELECTABLE_LEVELS.Length; i++)
                if (REQUIRED_EVENTS[i] < 0 || ViewManager.SaveData.Events[REQUIRED_EVENTS[i]])
                {
                    Level level = new(Tileset);
                    LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(SELECTABLE_LEVELS[i]), level);

                    // A level that names a map level is listed under that map level's name.
                    if (level.SetMapLevel >= 0)
                    {
                        Level mapLevel = new(Tileset);
                        LevelFile.LoadLevelFromFile(LoadLevelView.FindLevelFilename(level.SetMapLevel), mapLevel);

                        names.Add(mapLevel.Name);
                    }
                    else
                        names.Add(level.Name);
                }

            return [.. names];
        }

        /// <summary>
        /// Applies the same availability rule as GetOptions, so for the same save data it equals
        /// the number of options shown.
        /// </summary>
        public static int GetAvailableDestinationCount(SaveData saveData)
        {
            int result = 0;

            for (int i = 0; i < SELECTABLE_LEVELS.Length; i++)
                if (REQUIRED_EVENTS[i] < 0 || saveData.Events[REQUIRED_EVENTS[i]])
                    result++;

            return result;
        }

        protected override int TransformResult(int result)
        {
            if (result < 0)
                return result;

            int result_countable = -1;
            int result_searcher = -1;
            // Walks entries until the visible count reaches the chosen position. Example: with
            // event 0 unset and event 1 set, position 1 skips level 60 and returns 59.
            while (result_countable < result)
            {
                result_searcher++;
                if (REQUIRED_EVENTS[result_searcher] < 0 || ViewManager.SaveData.Events[REQUIRED_EVENTS[result_searcher]])
                    result_countable++;
            }

            return SELECTABLE_LEVELS[result_searcher];
        }
    }
}
