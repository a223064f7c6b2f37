/*
 * Defines a fixed 16-color table and named shortcuts into it, so code can use either
 * Palette.Yellow or Palette.Colors[7]. Each channel takes one of four levels: 0, 84, 168 or 252.
 */
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Misc
{
    internal static class Palette
    {
        /// <summary>
        /// Each named property reads the array on every access, so it returns whatever that element
        /// holds at that moment.
        /// </summary>
        public static Color Black => Colors[0];
        public static Color DarkGrey => Colors[1];
        public static Color LightGrey => Colors[2];
        public static Color White => Colors[3];
        public static Color DarkRed => Colors[4];
        public static Color Brown => Colors[5];
        public static Color LightRed => Colors[6];
        public static Color Yellow => Colors[7];
        public static Color DarkGreen => Colors[8];
        public static Color LightGreen => Colors[9];
        public static Color DarkBlue => Colors[10];
        public static Color Teal => Colors[11];
        public static Color LightBlue => Colors[12];
        public static Color Cyan => Colors[13];
        public static Color DarkMagenta => Colors[14];
        public static Color LightMagenta => Colors[15];

        /// <summary>
        /// The named properties above index into this array by position, so inserting or reordering
        /// entries changes which color each name returns.
        /// </summary>
        public static readonly Color[] Colors = new Color[]
        {
            new Color(   0,   0,   0), // 0 - black
            new Color(  84,  84,  84), // 1 - dark grey
            new Color( 168, 168, 168), // 2 - light grey
            new Color( 252, 252, 252), // 3 - white
            new Color( 168,   0,   0), // 4 - dark red
            new Color( 168,  84,   0), // 5 - brown
            new Color( 252,  84,  84), // 6 - light red
            new Color( 252, 252,  84), // 7 - yellow
            new Color(   0, 168,   0), // 8 - dark green
            new Color(  84, 252,  84), // 9 - light green
            new Color(   0,   0, 168), // 10 - dark blue
            new Color(   0, 168, 168), // 11 - teal
            new Color(  84,  84, 252), // 12 - light blue
            new Color(  84, 252, 252), // 13 - cyan
            new Color( 168,   0, 168), // 14 - dark magenta
            new Color( 252,  84, 252), // 15 - light magenta
        };
    }
}
