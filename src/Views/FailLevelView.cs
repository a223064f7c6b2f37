/*
 * Defines the popup shown after a level is failed. Its message wraps the level title, for example
 * "Keen didn't make it past " + title + ".". It lists three retry and exit options when a
 * checkpoint was reached, and two otherwise.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Views
{
    class FailLevelView : OptionPopupView
    {
        private const string TEXT_BEFORE_LEVEL_TITLE = "Keen didn't make it past ";
        private const string TEXT_AFTER_LEVEL_TITLE = ".";

        private const string TRY_AGAIN_CHECKPOINT = "Try again from checkpoint";
        private const string TRY_AGAIN_BEGINNING = "Try again from start of level";
        private const string TRY_AGAIN_NO_CHECKPOINT = "Try again";
        private const string EXIT_TO_MAP = "Exit to map";

        /// <summary>
        /// Set from the constructor and read each time GetOptions builds the list.
        /// </summary>
        public bool HasCheckpointOption;

        public FailLevelView(ViewManager viewManager, Texture2D background, string levelTitle, bool hasCheckpointOption)
            : base(viewManager, background, TEXT_BEFORE_LEVEL_TITLE + levelTitle + TEXT_AFTER_LEVEL_TITLE)
        {
            HasCheckpointOption = hasCheckpointOption;
        }

        protected override string[] GetOptions()
        {
            // With a checkpoint, separate retry choices are offered; without one, a single "Try
            // again" choice replaces both.
            return HasCheckpointOption ?
                [TRY_AGAIN_CHECKPOINT, TRY_AGAIN_BEGINNING, EXIT_TO_MAP] : [TRY_AGAIN_NO_CHECKPOINT, EXIT_TO_MAP];
        }
    }
}
