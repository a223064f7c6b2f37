/*
 * Loads the fixed game images from data/gfx/ into textures, all at once when constructed with a
 * GraphicsDevice, and keeps them in readonly fields for drawing code to read. It also builds a
 * one-pixel white texture in memory rather than from a file. The path constants are public, and
 * PathConstants builds its scene background paths from GRAPHICS_FOLDER. GetTextureByIdentifier
 * maps a text name onto the six between-level popup textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Misc
{
    internal class Graphics
    {
        public const string GRAPHICS_FOLDER = "data/gfx/";
        /// <summary>
        /// Interpolating a const into a const string happens at compile time, so TITLE_FILENAME is
        /// "data/gfx/title.png"; the paths are relative, so they resolve against the process's
        /// current directory.
        /// </summary>
        public const string TITLE_FILENAME = $"{GRAPHICS_FOLDER}title.png";
        public const string COMPUWRIST_FILENAME = $"{GRAPHICS_FOLDER}compuwrist.png";
        public const string MENU_BORDERS_FILENAME = $"{GRAPHICS_FOLDER}menu_borders.png";
        public const string POPUP_KEEN_1_FILENAME = $"{GRAPHICS_FOLDER}popup_keen_1.png";
        public const string POPUP_KEEN_2_FILENAME = $"{GRAPHICS_FOLDER}popup_keen_2.png";
        public const string POPUP_KEEN_3_FILENAME = $"{GRAPHICS_FOLDER}popup_keen_3.png";
        public const string POPUP_GNOSTICENE_FILENAME = $"{GRAPHICS_FOLDER}popup_gnosticene.png";
        public const string POPUP_GNOSTICENE_2_FILENAME = $"{GRAPHICS_FOLDER}popup_gnosticene_2.png";
        public const string POPUP_LINDSEY_FILENAME = $"{GRAPHICS_FOLDER}popup_lindsey.png";
        public const string STATUS_BOX = $"{GRAPHICS_FOLDER}status_box.png";
        public const string MAP_STATUS_BOX = $"{GRAPHICS_FOLDER}status_box_map.png";
        public const string STATUS_BOX_ICONS = $"{GRAPHICS_FOLDER}status_box_icons.png";
        public const string LEVEL_PROGRESS_ICONS = $"{GRAPHICS_FOLDER}level_progress_icons.png";
        public const string SOLIDITY_OVERLAYS = $"{GRAPHICS_FOLDER}solidity_overlays.png";
        public const string DEMO_GRAPHIC = $"{GRAPHICS_FOLDER}demo.png";

        public readonly Texture2D Pixel; // 1x1 solid white

        // Full-screen
        public readonly Texture2D Title;
        public readonly Texture2D Compuwrist;

        // Menu
        public readonly Texture2D MenuBorders;

        // Popups that appear between levels
        public readonly Texture2D PopupKeen1;
        public readonly Texture2D PopupKeen2;
        public readonly Texture2D PopupKeen3;
        public readonly Texture2D PopupGnosticene;
        public readonly Texture2D PopupGnosticene2;
        public readonly Texture2D PopupLindsey;

        // Status box stuff
        public readonly Texture2D StatusBox;
        public readonly Texture2D StatusBoxMap;
        public readonly Texture2D StatusBoxIcons;
        public readonly Texture2D LevelProgressIcons;
        public readonly Texture2D SolidityOverlays;

        // Other
        public readonly Texture2D DemoGraphic;

        /// <summary>
        /// All files are read eagerly here, so a missing or unreadable image makes the constructor
        /// throw and no Graphics instance is produced.
        /// </summary>
        public Graphics(GraphicsDevice graphicsDevice)
        {
            // Local helper that captures graphicsDevice, so each field assignment below names only
            // its file.
            Texture2D T(string filename)
            {
                return Texture2D.FromFile(graphicsDevice, filename);
            }

            Pixel = MakePixelTexture(graphicsDevice);
            Title = T(TITLE_FILENAME);
            Compuwrist = T(COMPUWRIST_FILENAME);
            MenuBorders = T(MENU_BORDERS_FILENAME);
            PopupKeen1 = T(POPUP_KEEN_1_FILENAME);
            PopupKeen2 = T(POPUP_KEEN_2_FILENAME);
            PopupKeen3 = T(POPUP_KEEN_3_FILENAME);
            PopupGnosticene = T(POPUP_GNOSTICENE_FILENAME);
            PopupGnosticene2 = T(POPUP_GNOSTICENE_2_FILENAME);
            PopupLindsey = T(POPUP_LINDSEY_FILENAME);
            StatusBox = T(STATUS_BOX);
            StatusBoxMap = T(MAP_STATUS_BOX);
            StatusBoxIcons = T(STATUS_BOX_ICONS);
            LevelProgressIcons = T(LEVEL_PROGRESS_ICONS);
            SolidityOverlays = T(SOLIDITY_OVERLAYS);
            DemoGraphic = T(DEMO_GRAPHIC);
        }

        public Texture2D GetTextureByIdentifier(string identifier)
        {
            // Matching is case-insensitive through ToLowerInvariant, so "Keen1" and "KEEN1" both
            // give PopupKeen1; any other name, including those of the non-popup textures, throws
            // ArgumentException, and a null identifier fails on the ToLowerInvariant call.
            return identifier.ToLowerInvariant() switch
            {
                "keen1" => PopupKeen1,
                "keen2" => PopupKeen2,
                "keen3" => PopupKeen3,
                "gnosticene" => PopupGnosticene,
                "gnosticene2" => PopupGnosticene2,
                "lindsey" => PopupLindsey,
                _ => throw new ArgumentException(),
            };
        }

        private Texture2D MakePixelTexture(GraphicsDevice graphicsDevice)
        {
            Texture2D pixel = new Texture2D(graphicsDevice, 1, 1);
            // A 1x1 two-dimensional array holding one opaque white color, with all four channels
            // at 255, which Utils.ArrayToTexture2D writes into the texture.
            Color[,] colors = { { new Color(255, 255, 255, 255) } };
            Utils.ArrayToTexture2D(colors, pixel);
            return pixel;
        }
    }
}
