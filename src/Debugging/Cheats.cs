/*
 * Reads the keyboard on each call to unlock and toggle cheat switches, which the rest of the game
 * reads as shared static flags. Holding A, 2 and Enter together unlocks cheats. After that, every
 * key below is only examined while F10 is held, and A, 3 and Enter with F10 also unlock the
 * developer-only keys. Each call returns the text of the last cheat that produced one, and plays
 * the cheat sound once whenever that text is non-empty.
 */
using GalaxyReimagined.Audio;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Debugging
{
    static class Cheats
    {
        /// <summary>
        /// Master gate for the whole F10 block; nothing in this class ever clears it again.
        /// </summary>
        public static bool EnableCheats = false;
        /// <summary>
        /// Can only turn on while EnableCheats is already true, because it is set inside the F10
        /// branch.
        /// </summary>
        public static bool EnableDevCheats = false;

        public static bool TileEditor = false;

        /// <summary>
        /// Flags toggled with ! flip on each press, while those assigned true are only ever raised
        /// here; nothing in this class lowers them.
        /// </summary>
        public static bool JumpCheat = false;
        public static bool ShowSolidity = false;
        public static bool InstantDie = false;
        public static bool WarpCheat = false;
        public static bool ToolCheat = false;
        public static bool GemCheat = false;
        public static bool GodMode = false;
        public static bool LifeCheat = false;
        public static bool EndLevel = false;
        public static bool CheckpointCheat = false;
        public static bool AmmoCheat = false;
        public static bool ItemCheat = false;
        public static bool SecretUnlock = false;
        public static bool StatsDump = false;
        public static bool MapDumpMode = false;
        public static bool RecordDemoMode = false;

        public static string UpdateCheats(Input.KeyboardInput keyboard, AudioManager audio)
        {
            var message = "";

            // The unlock and the F10 block are joined by else, so on the call that unlocks cheats
            // no toggle can fire.
            if (!EnableCheats && keyboard.IsKeyDown(Keys.A) && keyboard.IsKeyDown(Keys.D2) && keyboard.IsKeyDown(Keys.Enter))
            {
                EnableCheats = true;
                message = "Cheats enabled";
            }
            else if (EnableCheats && keyboard.IsKeyDown(Keys.F10))
            {
                // Checked before the individual keys so the dev-only keys further down see
                // EnableDevCheats on the same call. Because A is part of this combination, a fresh
                // press of A here also reaches the ammo toggle just below.
                if (!EnableDevCheats && keyboard.IsKeyDown(Keys.A) && keyboard.IsKeyDown(Keys.D3) && keyboard.IsKeyDown(Keys.Enter))
                {
                    EnableDevCheats = true;
                    message = "Dev cheats enabled";
                }

                // Every test is a separate if, so several keys pressed together all apply, but the
                // message keeps only the last one; G and L together leave the life cheat text.
                if (keyboard.GetKeyStatus(Keys.A) == ButtonStatus.Pressed)
                {
                    AmmoCheat = !AmmoCheat;
                    message = "Ammo cheat " + (AmmoCheat ? "on" : "off");
                }

                if (keyboard.GetKeyStatus(Keys.C) == ButtonStatus.Pressed)
                {
                    CheckpointCheat = true;
                    message = "Checkpoint cheat";
                }

                // D, E, W, X and Y change their flag without writing a message, so alone they
                // return an empty string and play no sound.
                if (keyboard.GetKeyStatus(Keys.D) == ButtonStatus.Pressed)
                {
                    InstantDie = true;
                }

                if (keyboard.GetKeyStatus(Keys.E) == ButtonStatus.Pressed)
                {
                    EndLevel = true;
                }

                if (keyboard.GetKeyStatus(Keys.G) == ButtonStatus.Pressed)
                {
                    GodMode = !GodMode;
                    message = "God mode " + (GodMode ? "on" : "off");
                }

                if (keyboard.GetKeyStatus(Keys.I) == ButtonStatus.Pressed)
                {
                    ItemCheat = true;
                    message = "Item cheat";
                }

                if (keyboard.GetKeyStatus(Keys.J) == ButtonStatus.Pressed)
                {
                    JumpCheat = !JumpCheat;
                    message = "Jump cheat " + (JumpCheat ? "on" : "off");
                }

                if (keyboard.GetKeyStatus(Keys.K) == ButtonStatus.Pressed)
                {
                    GemCheat = true;
                    message = "Gem cheat";
                }

                if (keyboard.GetKeyStatus(Keys.L) == ButtonStatus.Pressed)
                {
                    LifeCheat = !LifeCheat;
                    message = "Life cheat " + (LifeCheat ? "on" : "off");
                }

                // Ignored unless EnableDevCheats is set, the same check used for R, S and X.
                if (keyboard.GetKeyStatus(Keys.M) == ButtonStatus.Pressed && EnableDevCheats)
                {
                    MapDumpMode = !MapDumpMode;
                    message = "Map dump mode " + (MapDumpMode ? "on" : "off");
                }

                if (keyboard.GetKeyStatus(Keys.R) == ButtonStatus.Pressed && EnableDevCheats)
                {
                    RecordDemoMode = !RecordDemoMode;
                    message = "Record demo mode " + (RecordDemoMode ? "on" : "off");
                }

                if (keyboard.GetKeyStatus(Keys.S) == ButtonStatus.Pressed && EnableDevCheats)
                {
                    StatsDump = true;
                    message = "Stats dump";
                }

                if (keyboard.GetKeyStatus(Keys.T) == ButtonStatus.Pressed)
                {
                    ToolCheat = true;
                    message = "Tool cheat";
                }

                if (keyboard.GetKeyStatus(Keys.U) == ButtonStatus.Pressed)
                {
                    SecretUnlock = true;
                    message = "Unlock secret levels";
                }

                if (keyboard.GetKeyStatus(Keys.W) == ButtonStatus.Pressed)
                {
                    WarpCheat = true;
                }

                if (keyboard.GetKeyStatus(Keys.X) == ButtonStatus.Pressed && EnableDevCheats)
                {
                    TileEditor = true;
                }

                if (keyboard.GetKeyStatus(Keys.Y) == ButtonStatus.Pressed)
                {
                    ShowSolidity = !ShowSolidity;
                }
            }

            // At most one sound per call, however many cheats fired.
            if (message != "")
            {
                audio.Sound.PlaySound(PathConstants.CHEAT_ACTIVATE_SOUND);
            }

            // Empty when no message-producing key fired.
            return message;
        }
    }
}
