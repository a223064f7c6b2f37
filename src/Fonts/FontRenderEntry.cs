/*
 * Holds one character's source and destination rectangles with skip and whitespace flags.
 */
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Fonts;

internal struct FontRenderEntry
{
   public bool Ignore;
   public bool Whitespace;
   public char Character;
   public Rectangle Source;
   public Rectangle Destination;
}
