/*
 * Shows an end-of-game summary screen that types a save-data report onto the screen one character
 * at a time, then returns to the menu. DoInitialize builds the full report text once. Each
 * DoPreEntityUpdate call advances the typing, and any key or gamepad button speeds it up. Once the
 * text is complete, a countdown must run out before a press opens MenuView. DoPreEntityRender
 * draws whatever portion of the text has been revealed so far.
 */
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Globalization;
using System.Linq;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// The view seen when the player completes the main game.
    /// </summary>
    class EndView : BaseView
    {
        /// <summary>
        /// Number of update calls between revealed characters when no input is held.
        /// </summary>
        private const int CHARACTER_APPEAR_FREQUENCY = 3;
        /// <summary>
        /// Number of update calls after the text is fully shown before input is allowed to close
        /// the view.
        /// </summary>
        private const int CLOSE_DELAY = 90;

        private string _FullText = "";
        /// <summary>
        /// Counts down once per update; when it reaches zero, one more character is revealed.
        /// </summary>
        private int _NextCharacterAppearTime = CHARACTER_APPEAR_FREQUENCY;
        private int _TextProgress = 0;
        private int _CloseDelay = CLOSE_DELAY;

        private static readonly Point TextOrigin = new Point(6, 6);

        protected override bool HasFade => false;

        public EndView(ViewManager viewManager)
            : base(viewManager)
        {
            AudioManager.Music.PlayMusic(PathConstants.TITLE_MUSIC);
        }

        protected override void DoPreEntityUpdate()
        {
            // True if any key on the keyboard or any gamepad button is down during this update.
            bool keyIsPressed = Utils.GetEnumValues<Keys>().Any((k) => InputManager.Keyboard.IsKeyDown(k))
                || Utils.GetEnumValues<Buttons>().Any((b) => InputManager.Gamepad.IsButtonDown(b));

            if (_TextProgress < _FullText.Length)
            {
                if (keyIsPressed)
                {
                    // Holding any input zeroes the countdown, so one character appears on every
                    // update instead of every third.
                    _NextCharacterAppearTime = 0;
                }
                else
                {
                    _NextCharacterAppearTime--;
                }

                if (_NextCharacterAppearTime <= 0)
                {
                    _NextCharacterAppearTime = CHARACTER_APPEAR_FREQUENCY;
                    _TextProgress++;
                }
            }

            // The close countdown only starts once every character is visible, so a press held
            // through the typing cannot skip the summary.
            if (_TextProgress >= _FullText.Length && _CloseDelay > 0)
            {
                _CloseDelay--;
            }

            // After the 90-update delay, any held input leaves immediately, including one still
            // held from skipping the text.
            if (keyIsPressed && _CloseDelay <= 0)
            {
                SwitchToNewView(new MenuView(ViewManager));
            }

            base.DoPreEntityUpdate();
        }

        protected override void DoPreEntityRender()
        {
            base.DoPreEntityRender();

            string curText;
            if (_TextProgress < _FullText.Length)
            {
                // The trailing underscore acts as a typing cursor while text is still being
                // revealed.
                curText = _FullText.Substring(0, _TextProgress) + "_";
            }
            else
            {
                curText = _FullText;
            }

            // Point sampling keeps the pixel font's edges sharp when it is scaled.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);
            ViewManager.MediumFont.RenderMultipleLines(SpriteBatch, curText, TextOrigin, -1, -1, Palette.DarkGreen);
            SpriteBatch.End();
        }

        protected override void DoInitialize()
        {
            SaveData saveData = ViewManager.SaveData;
            LevelSaveData dataToDisplay = saveData.GetCombinedData();
            int completeLevels = saveData.GetCompleteLevels(false, false);
            int totalLevels = saveData.GetCompleteLevels(false, true);
            int completeSecretLevels = saveData.GetCompleteLevels(true, false);
            int totalSecretLevels = saveData.GetCompleteLevels(true, true);

            // The maximum possible score sums the ideal high scores of every level not listed in
            // either exclusion set.
            int idealScore = 0;
            foreach ((int level, LevelSaveData values) in SaveData.IdealSaveData)
            {
                if (!SaveData.BEYOND_100_PERCENT_LEVELS.Contains(level) && !SaveData.IGNORE_IN_PERCENT_LEVELS.Contains(level))
                {
                    idealScore += values.HighScore;
                }
            }

#pragma warning disable CA1305 // Specify IFormatProvider
            _FullText = $"Your Completion  (Difficulty: {saveData.Difficulty})\n\n"
                + $"Levels complete: {completeLevels}/{totalLevels}";
            // The secret-level count appears only after at least one secret level has been
            // unlocked.
            if (saveData.UnlockedSecretLevels.Any((usl) => usl))
            {
                _FullText += $" + {completeSecretLevels}/{totalSecretLevels} secret levels";
            }
            _FullText += "\n";
            // Each item slot shows its name when acquired, or "[ ???? ]" otherwise, so both item
            // rows keep a fixed number of slots.
            _FullText += $"{saveData.GetCompleteWithoutCheckpointLevels()}/{totalLevels} completed without checkpoints\n\n"
                + $"Items acquired:\n"
                + $"{(dataToDisplay.Pogo ? "[ Pogo ] " : "[ ???? ] ")}{(dataToDisplay.Stunner ? "[ Neural Stunner ] " : "[ ???? ] ")}{(dataToDisplay.Wetsuit ? "[ Wetsuit ] " : "[ ???? ] ")}\n"
                + $"{(dataToDisplay.GrapplingHook ? "[ Grappling Hook ] " : "[ ???? ] ")}{(dataToDisplay.RadarChip ? "[ Radar Chip ] " : "[ ???? ] ")}\n\n"
                + $"Gnosticenes rescued: {dataToDisplay.GnosticeneCount}/{Constants.TOTAL_GNOSTICENE_COUNT}"
                + $"\nBatteries recovered: {dataToDisplay.BatteryCount}/{Constants.TOTAL_BATTERY_COUNT}"
                + $"\nFuses broken: {dataToDisplay.FuseCount}/{Constants.TOTAL_FUSE_COUNT}\n";
            if (dataToDisplay.HasMooned)
            {
                _FullText += $"You have been mooned.\n";
            }
            // "N0" with the invariant culture adds comma grouping and no decimals, so 1234567
            // prints as "1,234,567" on every system.
            _FullText += $"\nTotal score: {dataToDisplay.HighScore.ToString("N0", CultureInfo.InvariantCulture)} / {idealScore.ToString("N0", CultureInfo.InvariantCulture)}\n\n"
                + $"Overall completion: {saveData.CompletionPercent}%\n"
                + $"Total lives lost: {saveData.LivesLostCount}\n"
                + $"Total deaths: {saveData.DeathCount}";
#pragma warning restore CA1305 // Specify IFormatProvider
        }
    }
}
