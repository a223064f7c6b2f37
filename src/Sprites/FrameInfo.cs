/*
 * One frame: its sheet, source region, draw hotspot, and a hitbox relative to that hotspot.
 */
namespace GalaxyReimagined.Sprites
{
	using Microsoft.Xna.Framework;

	internal class FrameInfo
	{
		public int SheetIndex;
		public Rectangle SourceRectangle;
		public Point Hotspot;
		public Rectangle Hitbox;

	}
}
