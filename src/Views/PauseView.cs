/*
 * Pause menu popup whose visible choices depend on whether play is on the map, whether a
 * checkpoint exists and whether leaving to the map is allowed. GetOptions builds the visible list
 * together with a parallel table of OPTION_ constants. TransformResult uses that table, so
 * confirmed choices reach callers as OPTION_ constants rather than list positions.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace GalaxyReimagined.Views
{
    internal class PauseView : OptionPopupView
    {
        private const string POPUP_TEXT = "Game paused.";

        public const int OPTION_UNPAUSE = 0;

        private const string OPTION_UNPAUSE_TEXT = "Continue";

        public const int OPTION_RESTART_CHECKPOINT = 1;

        private const string OPTION_RESTART_CHECKPOINT_TEXT = "Restart from checkpoint";

        public const int OPTION_RESTART_LEVEL = 2;

        private const string OPTION_RESTART_LEVEL_TEXT = "Restart level";

        public const int OPTION_EXIT_TO_MAP = 3;

        private const string OPTION_EXIT_TO_MAP_TEXT = "Exit to map";

        public const int OPTION_EXIT_TO_MENU = 4;

        private const string OPTION_EXIT_TO_MENU_TEXT = "Exit to menu";

        /// <summary>
        /// Maps each displayed position to its OPTION_ constant; filled by GetOptions, which runs
        /// during initialization.
        /// </summary>
        private int[] _OptionInternalIndices = [];

        private readonly bool _IsMap;

        private readonly bool _HasCheckpoint;

        private readonly bool _AllowMapExit;

        /// <summary>
        /// Cancel reports OPTION_UNPAUSE directly, as if Continue had been picked.
        /// </summary>
        protected override int TreatExitAs => OPTION_UNPAUSE;

        public PauseView(ViewManager viewManager, Texture2D background, bool isMap, bool hasCheckpoint, bool allowMapExit) : base(viewManager, background, POPUP_TEXT)
        {
            _IsMap = isMap;
            _HasCheckpoint = hasCheckpoint;
            _AllowMapExit = allowMapExit;
        }

        protected override string[] GetOptions()
        {
            List<string> optionTexts = [];
            List<int> optionInternalIndices = [];

            optionTexts.Add(OPTION_UNPAUSE_TEXT);
            optionInternalIndices.Add(OPTION_UNPAUSE);

            // On the map only Continue and Exit to menu are offered.
            if (!_IsMap)
            {
                if (_HasCheckpoint)
                {
                    optionTexts.Add(OPTION_RESTART_CHECKPOINT_TEXT);
                    optionInternalIndices.Add(OPTION_RESTART_CHECKPOINT);
                }

                optionTexts.Add(OPTION_RESTART_LEVEL_TEXT);
                optionInternalIndices.Add(OPTION_RESTART_LEVEL);

                if (_AllowMapExit)
                {
                    optionTexts.Add(OPTION_EXIT_TO_MAP_TEXT);
                    optionInternalIndices.Add(OPTION_EXIT_TO_MAP);
                }
            }

            optionTexts.Add(OPTION_EXIT_TO_MENU_TEXT);
            optionInternalIndices.Add(OPTION_EXIT_TO_MENU);

            // Example: outside the map, without a checkpoint but with map exit allowed, the list
            // is Continue, Restart level, Exit to map, Exit to menu and this table is [0, 2, 3,
            // 4]. Choosing the second row therefore yields OPTION_RESTART_LEVEL.
            _OptionInternalIndices = [.. optionInternalIndices];

            return [.. optionTexts];
        }

        protected override int TransformResult(int result) => _OptionInternalIndices[result];
    }
}
