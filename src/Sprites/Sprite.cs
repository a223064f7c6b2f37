/*
 * Bundles one or more spritesheet textures with named animations whose frames point into them.
 * Each Render overload resolves an animation, either the first one or the first whose name matches
 * without regard to case, and hands it to the last overload. That overload draws the chosen frame
 * with its hotspot as origin, so the hotspot lands on the given position. First() throws when the
 * list is empty or no name matches.
 */
namespace GalaxyReimagined.Sprites
{
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

#pragma warning disable CA1822 // Mark members as static

	internal class Sprite
	{
		private readonly GraphicsDevice _GraphicsDevice;

		public readonly Texture2D[] Spritesheets;
		public readonly List<AnimationInfo> Animations = [];

		public Sprite(GraphicsDevice graphicsDevice, Texture2D spritesheet) : this(graphicsDevice, [spritesheet])
		{

		}

		public Sprite(GraphicsDevice graphicsDevice, Texture2D[] spritesheets)
		{
			this._GraphicsDevice = graphicsDevice;
			this.Spritesheets = spritesheets;
		}

		public void Render(SpriteBatch spriteBatch, Point position, int frame,
			bool flipHorizontal = false, bool flipVertical = false, float rotation = 0, float scale = 1, float depth = 0)
		{
			this.Render(spriteBatch, position, this.Animations.First(), frame, flipHorizontal, flipVertical, rotation, scale, depth);
		}

		public void Render(SpriteBatch spriteBatch, Point position, string animationName, int frame,
			bool flipHorizontal = false, bool flipVertical = false, float rotation = 0, float scale = 1, float depth = 0)
		{
			this.Render(spriteBatch, position, this.Animations.First(a => string.Compare(a.Name, animationName, true) == 0), frame,
				flipHorizontal, flipVertical, rotation, scale, depth);
		}

		public void Render(SpriteBatch spriteBatch, Point position, AnimationInfo animation, int frame,
			bool flipHorizontal = false, bool flipVertical = false, float rotation = 0, float scale = 1, float depth = 0)
		{
			// Turns the caller's running frame number into a valid index into Frames, using the
			// animation's own rule.
			frame = animation.DetermineActualFrame(frame);
			FrameInfo frameInfo = animation.Frames[frame];

			Point hotspot = frameInfo.Hotspot;
			// The hotspot is mirrored inside the source rectangle so the same pixel of the flipped
			// image stays on the position; e.g. width 16 and hotspot X 3 give 12.
			if (flipHorizontal)
			{
				hotspot.X = frameInfo.SourceRectangle.Width - hotspot.X - 1;
			}
			if (flipVertical)
			{
				hotspot.Y = frameInfo.SourceRectangle.Height - hotspot.Y - 1;
			}

			// SheetIndex selects which texture the source rectangle refers to.
			spriteBatch.Draw(this.Spritesheets[frameInfo.SheetIndex], new Vector2(position.X, position.Y), frameInfo.SourceRectangle,
				Color.White, rotation, new Vector2(hotspot.X, hotspot.Y), scale,
				(flipHorizontal ? SpriteEffects.FlipHorizontally : SpriteEffects.None) |
				(flipVertical ? SpriteEffects.FlipVertically : SpriteEffects.None), depth);
		}

	}

}
