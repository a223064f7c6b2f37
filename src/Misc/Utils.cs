using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Text;

namespace GalaxyReimagined.Misc
{
    /// <summary>
    /// A static library that holds utility functions used in various places in our project.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Converts a C#-legal enum label to one compatible with level file encoding.<br />
        /// This encoding is as follows:
        /// <list type="bullet">
        /// <item><description>All capital letters are seperated by underscores.</description></item>
        /// </list>
        /// For example: SomeThing -> Some_Thing
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        /// <param name="label">The label.</param>
        public static string ConvertEnumToFileLabel<T>(T label) where T : struct, Enum
        {
            // An underscore goes before every capital except the first character, so a run of
            // capitals is split letter by letter: "ABThing" becomes "A_B_Thing". Digits and
            // lowercase letters never get one.
            StringBuilder sb = new StringBuilder();
            string labelString = label.ToString();

            for (int i = 0; i < labelString.Length; i++)
            {
                char currentChar = labelString[i];

                if (sb.Length > 0 && char.IsUpper(currentChar))
                    sb.Append('_');

                sb.Append(currentChar);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Performs a positive modulo operation in the event that the dividend is negative and the divisor is positive.
        /// </summary>
        /// <param name="dividend">The dividend.</param>
        /// <param name="divisor">The divisor.</param>
        public static int ModuloPositive(this int dividend, int divisor)
        {
            // C# % keeps the sign of the dividend, so -1 % 16 is -1. Adding the divisor once gives
            // 15. This only gives a value in [0, divisor) for a positive divisor, and a zero
            // divisor throws.
            var a = dividend % divisor;
            if (a < 0)
                a += divisor;
            return a;
        }

        /// <summary>
        /// Performs a positive modulo operation in the event that the dividend is negative and the divisor is positive.
        /// </summary>
        /// <param name="dividend">The dividend.</param>
        /// <param name="divisor">The divisor.</param>
        public static float ModuloPositive(float dividend, float divisor)
        {
            // Float % also keeps the dividend's sign: -1.5 % 4 is -1.5, which becomes 2.5. A zero
            // divisor gives NaN rather than throwing.
            var a = dividend % divisor;
            if (a < 0)
                a += divisor;
            return a;
        }

        /// <summary>
        /// A division operation that always divides down.
        /// </summary>
        /// <param name="dividend">The dividend.</param>
        /// <param name="divisor">The divisor.</param>
        public static int DivideAlwaysDown(this int dividend, int divisor)
        {
            // Integer division truncates toward zero, so -17 / 16 is -1. When the signs differ and
            // the division is not exact, one is subtracted to floor it to -2. An exact case such
            // as -32 / 16 stays -2.
            int a = dividend / divisor;
            if ((dividend < 0) ^ (divisor < 0) && (divisor * a) != dividend)
                a--;
            return a;
        }

        /// <summary>
        /// A min function that favours positive numbers instead.
        /// </summary>
        /// <param name="a">Input A.</param>
        /// <param name="b">Input B.</param>
        public static int MinPositive(int a, int b)
        {
            // Negative inputs count as absent. A non-negative input always wins over a negative
            // one, and two negatives give -1.
            if (a < 0 && b < 0)
                return -1;
            else if (a < 0)
                return b;
            else if (b < 0)
                return a;
            else
                return Math.Min(a, b);
        }

        /// <summary>
        /// Gets a list of all possible values in an enumerable.
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        public static T[] GetEnumValues<T>() where T : struct, Enum => (T[]) Enum.GetValues(typeof(T));

        /// <summary>
        /// Gets the enum value before the input, off a list of all values possible for the type.
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        /// <param name="input">The input.</param>
        public static T GetPreviousEnumValue<T>(this T input) where T : struct, Enum
        {
            var requested = GetEnumValues<T>();
            if (requested.Length == 0)
                return default(T);

            // IndexOf returns -1 when the input is not one of the defined values, for example a
            // cast integer. That case falls into the wrap below.
            int index = requested.ToList().IndexOf(input);

            // Index 0 and undefined inputs both wrap around to the last value.
            if (index <= 0)
                return requested[requested.Length - 1];

            return requested[index - 1];
        }

        /// <summary>
        /// Gets the enum value after the input, off a list of all values possible for the type.
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        /// <param name="input">The input.</param>
        public static T GetNextEnumValue<T>(this T input) where T : struct, Enum
        {
            var requested = GetEnumValues<T>();
            if (requested.Length == 0)
                return default(T);

            int index = requested.ToList().IndexOf(input);

            // Undefined inputs and the last value both wrap around to the first value.
            if (index == -1 || index >= requested.Length - 1)
                return requested[0];

            return requested[index + 1];
        }

        /// <summary>
        /// Converts a given texture to a 2D array of colors.
        /// </summary>
        /// <param name="texture">The texture.</param>
        public static Color[,] Texture2DToArray(this Texture2D texture)
        {
            // GetData fills the buffer row by row (index = y * Width + x), while the result is
            // indexed [x, y].
            Color[] data = new Color[texture.Width * texture.Height];
            texture.GetData(data);

            Color[,] arrayData = new Color[texture.Width, texture.Height];

            int iData = 0;
            for (int y = 0; y < texture.Height; y++)
                for (int x = 0; x < texture.Width; x++)
                {
                    arrayData[x, y] = data[iData];
                    iData++;
                }

            return arrayData;
        }

        /// <summary>
        /// Swaps two values.
        /// </summary>
        /// <typeparam name="T">Any type.</typeparam>
        /// <param name="a">First value. After completion, receives the value of <paramref name="b"/> before completion.</param>
        /// <param name="b">Second value. After completion, receives the value of <paramref name="a"/> before completion.</param>
        public static void SwapValues<T>(ref T a, ref T b)
        {
            T oldA = a, oldB = b;
            b = oldA;
            a = oldB;
        }

        /// <summary>
        /// Rounds a given value to the nearest power of 2.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="roundUp">If false, always rounds down.</param>
        public static int RoundToPowerOf2(int value, bool roundUp = true)
        {
            // 0, 1 and 2 come back unchanged, which keeps the loop below away from 0, where it
            // would never reach 1.
            if (value < 0)
                throw new ArgumentException("RoundToPowerOf2 requires a positive number");
            else if (value < 3)
                return value;

            // FNA version but more memes
            int marker = 0;
            bool flagShift = false;

            // Shifts right until only the top bit is left. marker counts the shifts, and flagShift
            // records whether any lower bit was set, meaning the input was not already a power of
            // 2. For 5 (101): marker is 2, the flag is set, the result is 4, or 8 when rounding
            // up. For 8 the flag stays clear and 8 comes back either way. Results are a floor or a
            // ceiling, not the nearest power.
            while (value != 1)
            {
                if ((value & 1) != 0)
                    flagShift = true;
                value >>= 1;
                marker++;
            }

            value <<= marker;

            // For inputs above 2^30, doubling goes past int range under unchecked arithmetic.
            if (roundUp && flagShift)
                value *= 2;

            return value;
        }

        /// <summary>
        /// Returns the text between open and close, excluding both. It returns null when either one
        /// is missing. A null close reuses open, so "|b|" with "|" gives "b".
        /// </summary>
        public static string GetBoundText(string source, string open, string close, bool last = false)
        {
            close ??= open;
            int openIndex, closeIndex;

            if (last)
            {
                closeIndex = source.LastIndexOf(close);
                if (closeIndex < 0)
                    return null;

                // Searching backward from just before close finds an open that starts earlier. For
                // "a|b|c" with "|" in last mode, close is 3 and open is 1, giving "b". A close at
                // index 0 leaves no room for an open.
                openIndex = closeIndex > 0 ? source.LastIndexOf(open, closeIndex - 1) : -1;
                if (openIndex < 0)
                    return null;

                openIndex += open.Length;
            }
            else
            {
                openIndex = source.IndexOf(open);
                if (openIndex < 0)
                    return null;

                openIndex += open.Length;

                // The search starts after the end of open, so an identical close delimiter is not
                // matched at the position of open itself.
                closeIndex = source.IndexOf(close, openIndex);
                if (closeIndex < 0)
                    return null;
            }

            return source.Substring(openIndex, closeIndex - openIndex);
        }

        /// <summary>
        /// Inputs a color array into a texture2D.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="texture">The texture.</param>
        public static void ArrayToTexture2D(this Color[,] data, Texture2D texture)
        {
            // The sizes must match exactly, because the flattening below covers the whole texture.
            if (texture.Width != data.GetLength(0) || texture.Height != data.GetLength(1))
                throw new ArgumentException("Size of data and texture mismatched. Data: " + data.GetLength(0) + "x" + data.GetLength(1) + " / Texture: " + texture.Width + "x" + texture.Height);

            Color[] texData = new Color[texture.Width * texture.Height];
            int iData = 0;
            // Row-major order, matching the layout SetData expects.
            for (int y = 0; y < texture.Height; y++)
                for (int x = 0; x < texture.Width; x++)
                {
                    texData[iData] = data[x, y];
                    iData++;
                }

            texture.SetData(texData);
        }

        /// <summary>
        /// Draws a nine slice texture.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="source">The texture.</param>
        /// <param name="targetRect">The rectangle.</param>
        /// <param name="color">The color.</param>
        public static void DrawNineSlice(SpriteBatch spriteBatch, Texture2D source, Rectangle targetRect, Rectangle centerSliceRect, Color color, NineSliceBehavior nineSliceBehavior = NineSliceBehavior.Tile)
        {
            // Uses the whole texture as the source area.
            DrawNineSlice(spriteBatch, source, targetRect, source.Bounds, centerSliceRect, color, nineSliceBehavior);
        }

        /// <summary>
        /// Draws a nine slice texture.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="source">The texture.</param>
        /// <param name="targetRect">The rectangle.</param>
        /// <param name="color">The color.</param>
        public static void DrawNineSlice(SpriteBatch spriteBatch, Texture2D source, Rectangle targetRect, Rectangle sourceRect, Rectangle centerSliceRect, Color color, NineSliceBehavior nineSliceBehavior = NineSliceBehavior.Tile)
        {
            // Step 1: Split nine slice source into 9 parts
            Rectangle[,] sourceParts = new Rectangle[3, 3];
            Rectangle[,] targetParts = new Rectangle[3, 3];

            sourceParts.Initialize();
            targetParts.Initialize();

            // Step 1: For each row and column for the source rectangle and the center slice rectangle...
            for (int i = 0; i < 3; i++)
            {
                // Step 1: Row X positions and widths
                sourceParts[0, i].X = sourceRect.X;
                // centerSliceRect is relative to sourceRect. Its X is the left border width and
                // its Right is where the right border starts. For a 24x24 source with center (8,
                // 8, 8, 8), every border is 8 pixels and the center is 8 pixels.
                sourceParts[0, i].Width = centerSliceRect.X;
                sourceParts[1, i].X = sourceRect.X + centerSliceRect.X;
                sourceParts[1, i].Width = centerSliceRect.Width;
                sourceParts[2, i].X = sourceRect.X + centerSliceRect.Right;
                sourceParts[2, i].Width = sourceRect.Width - centerSliceRect.Right;

                // Step 2: For column Y position and heights
                sourceParts[i, 0].Y = sourceRect.Y;
                sourceParts[i, 0].Height = centerSliceRect.Y;
                sourceParts[i, 1].Y = sourceRect.Y + centerSliceRect.Y;
                sourceParts[i, 1].Height = centerSliceRect.Height;
                sourceParts[i, 2].Y = sourceRect.Y + centerSliceRect.Bottom;
                sourceParts[i, 2].Height = sourceRect.Height - centerSliceRect.Bottom;
            }

            // Step 2: Replicate the above onto the target rectangle
            for (int i = 0; i < 3; i++)
            {
                targetParts[0, i].X = targetRect.X;
                targetParts[0, i].Width = sourceParts[0, i].Width;
                targetParts[1, i].X = targetRect.X + sourceParts[0, i].Width;
                // The middle column gets whatever the target has left after both fixed borders. If
                // the target is narrower than the borders combined, this is zero or negative, and
                // the draw loop skips the part.
                targetParts[1, i].Width = targetRect.Width - sourceParts[0, i].Width - sourceParts[2, i].Width;
                targetParts[2, i].X = targetRect.Right - sourceParts[2, i].Width;
                targetParts[2, i].Width = sourceParts[2, i].Width;

                targetParts[i, 0].Y = targetRect.Y;
                targetParts[i, 0].Height = sourceParts[i, 0].Height;
                targetParts[i, 1].Y = targetRect.Y + sourceParts[i, 0].Height;
                // Same rule vertically: the middle row takes the leftover height.
                targetParts[i, 1].Height = targetRect.Height - sourceParts[i, 0].Height - sourceParts[i, 2].Height;
                targetParts[i, 2].Y = targetRect.Bottom - sourceParts[i, 2].Height;
                targetParts[i, 2].Height = sourceParts[i, 2].Height;
            }

            // Step 3: Now, starting from top left, draw the borders
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 3; x++)
                {
                    // Corners usually match in size and are drawn once below. The edges and the
                    // center only differ when the target is larger or smaller than the source.
                    var sourcePart = sourceParts[x, y];
                    var targetPart = targetParts[x, y];

                    // Step 1: Skip this section if it has no width/height
                    if (sourcePart.Width <= 0 || sourcePart.Height <= 0 || targetPart.Width <= 0 || targetPart.Height <= 0)
                        continue;

                    // Step 2: Draw this part assuming this part does not need tiling/stretching (calculated as a result of steps 1 and 2)
                    if (sourcePart.Size == targetPart.Size)
                    {
                        spriteBatch.Draw(source, targetPart, sourcePart, color);
                        continue;
                    }

                    // Step 3: Tile/repeat this corner
                    switch (nineSliceBehavior)
                    {
                        case NineSliceBehavior.Tile:
                            // Steps by one source part at a time from the top-left. The last
                            // column and row shrink their destination to whatever remains of the
                            // target, and crop their source to the same size.
                            for (int i = targetPart.Y; i < targetPart.Bottom; i += sourcePart.Height)
                                for (int j = targetPart.X; j < targetPart.Right; j += sourcePart.Width)
                                {
                                    Rectangle iTargetPart = new Rectangle(j, i, Math.Min(sourcePart.Width, targetPart.Right - j), Math.Min(sourcePart.Height, targetPart.Bottom - i));
                                    spriteBatch.Draw(source, iTargetPart, new Rectangle(sourcePart.Location, iTargetPart.Size), color);
                                }
                            break;

                        case NineSliceBehavior.Stretch:
                            spriteBatch.Draw(texture: source, destinationRectangle: targetPart, sourcePart, color);
                            break;

                        default:
                            // Any behaviour other than Tile or Stretch throws here, even though
                            // the parts above have already been drawn.
                            throw new NotImplementedException();
                    }
                }
        }
    }
}
