/*
 * Keeps the playback state of one object over a shared Sprite: the current animation, a frame
 * counter and elapsed ticks, and its position, flips, rotation, scale and layer. Update advances
 * the counter once per tick at the animation's FPS measured against FRAMES_PER_SECOND. Render,
 * GetIsOnScreen and Hitbox map the counter through DetermineActualFrame to get the frame. Position
 * is in world space, and Render subtracts the view origin to get screen space. Setting FrameIndex
 * or switching Animation resets the elapsed time.
 */
namespace GalaxyReimagined.Sprites
{
	using System;
	using System.Linq;
	using GalaxyReimagined.Misc;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal class SpriteInstance
	{
		public readonly Sprite Sprite;
		private AnimationInfo _Animation;
		/// <summary>
		/// A raw counter that Update only increases; the animation's loop rule turns it into an
		/// actual frame.
		/// </summary>
		private int _FrameIndex;
		/// <summary>
		/// Ticks since the last advance, with fractional leftovers carried over.
		/// </summary>
		private float _FrameElapsedTime;
		public bool Animating = true;
		public bool Visible = true;
		public Point Position;
		public bool FlipHorizontal;
		public bool FlipVertical;
		public float Rotation = 0;
		public float Scale = 1;
		public float Layer;

		public int FrameIndex
		{
			get => this._FrameIndex;
			// Resets the elapsed time so the new frame gets its full duration.
			set
			{
				this._FrameIndex = value;
				this._FrameElapsedTime = 0;
			}
		}

		public int RawFrameCount => this._Animation.Frames.Count;

		/// <summary>
		/// Steps in one play-through under the loop rule. With 5 frames: StopOnFinalFrame gives 5,
		/// StopOnFirstFrame gives 6, ReverseAndStop gives 9 (1 to 5 and back), and the looping
		/// rules give -1 because they have no end.
		/// </summary>
		public int AdjustedFrameCount => this._Animation.LoopBehavior switch
		{
			SpriteLoopBehavior.StopOnFinalFrame => this.RawFrameCount,
			SpriteLoopBehavior.StopOnFirstFrame => this.RawFrameCount + 1,
			SpriteLoopBehavior.ReverseAndStop => this.RawFrameCount * 2 - 1,
			SpriteLoopBehavior.Loop or SpriteLoopBehavior.ReverseAndLoop => -1,
			_ => throw new NotImplementedException()
		};

		public SpriteInstance(Sprite sprite)
		{
			this.Sprite = sprite;
			this._Animation = this.Sprite.Animations.First();
		}

		public void Update()
		{
			if (this.Animating)
			{
				this._FrameElapsedTime++;

				// 60 / 24 gives 2.5 ticks; an FPS of 0 gives an endless delay, so the frame holds.
				float delayPerFrame = (float)Constants.FRAMES_PER_SECOND / this._Animation.IdealFramesPerSecond;

				// The leftover carries over, so at 24 FPS frames advance on ticks 3, 6, 8 and 11,
				// averaging 2.5. The loop allows several advances in one tick when the delay is
				// under one tick.
				while (this._FrameElapsedTime > delayPerFrame)
				{
					this._FrameElapsedTime -= delayPerFrame;
					this._FrameIndex++;
				}
			}
		}

		public void Render(SpriteBatch spriteBatch, Rectangle viewArea)
		{
			if (this.Visible && this.GetIsOnScreen(viewArea))
			{
				// Converts world position to screen position by subtracting the view origin.
				this.Sprite.Render(spriteBatch, this.Position - new Point(viewArea.X, viewArea.Y),
					this._Animation, this.FrameIndex, this.FlipHorizontal, this.FlipVertical, this.Rotation, this.Scale, this.Layer);
			}
		}

		/// <summary>
		/// True when the position lies inside the view area widened by the frame's extent around
		/// its hotspot, so a sprite that is only partly on screen still counts.
		/// </summary>
		public bool GetIsOnScreen(Rectangle viewArea)
		{
			if (viewArea.Contains(this.Position))
			{
				return true;
			}

			FrameInfo frame = this._Animation.Frames[this._Animation.DetermineActualFrame(this.FrameIndex)];

			Rectangle enlargedArea;
			if (this.Rotation != 0)
			{
				// With rotation the frame can point any way, so the farthest corner distance from
				// the hotspot, times scale, widens every side; e.g. extents 3 and 4 give 5.
				int maxWidth = Math.Max(frame.Hotspot.X, frame.SourceRectangle.Width - frame.Hotspot.X - 1) + 1;
				int maxHeight = Math.Max(frame.Hotspot.Y, frame.SourceRectangle.Height - frame.Hotspot.Y - 1) + 1;
				int maxLength = (int)Math.Ceiling(Math.Sqrt(maxWidth * maxWidth + maxHeight * maxHeight) * this.Scale);

				enlargedArea = new Rectangle(
					viewArea.X - maxLength, viewArea.Y - maxLength,
					viewArea.Width + maxLength * 2, viewArea.Height + maxLength * 2);
			}
			else
			{
				int left = (int)Math.Ceiling(frame.Hotspot.X * this.Scale);
				int right = (int)Math.Ceiling((frame.SourceRectangle.Width - frame.Hotspot.X - 1) * this.Scale);
				int up = (int)Math.Ceiling(frame.Hotspot.Y * this.Scale);
				int down = (int)Math.Ceiling((frame.SourceRectangle.Height - frame.Hotspot.Y - 1) * this.Scale);
				// Flipping mirrors the image about the hotspot, so the left and right extents
				// trade places.
				if (this.FlipHorizontal)
				{
					Utils.SwapValues(ref left, ref right);
				}
				if (this.FlipVertical)
				{
					Utils.SwapValues(ref up, ref down);
				}

				// The view is widened on the left by the right extent, because a sprite whose
				// position lies up to that far left of the view still shows its right part; the
				// other sides work the same way.
				enlargedArea = new Rectangle(
					viewArea.X - right, viewArea.Y - down,
					viewArea.Width + left + right, viewArea.Height + up + down);
			}

			return enlargedArea.Contains(this.Position);
		}

		/// <summary>
		/// World-space hitbox of the current frame. It is mirrored about the hotspot when flipped,
		/// scaled about the hotspot, and then offset by Position. Rotated sprites throw.
		/// </summary>
		public Rectangle Hitbox
		{
			get
			{
				if (this.Rotation != 0)
				{
					throw new NotImplementedException("GetHitboxRelative for rotated sprites is not implemented");
				}

				Rectangle hitbox = this._Animation.Frames[this._Animation.DetermineActualFrame(this._FrameIndex)].Hitbox;

				if (this.FlipHorizontal)
				{
					// Mirrors around the hotspot pixel as drawing does: a box over pixels 2 to 9
					// covers -9 to -2, keeping its width.
					hitbox.X = -hitbox.Right + 1;
				}
				if (this.FlipVertical)
				{
					// Mirrors vertically in the same way as the horizontal case above.
					hitbox.Y = -hitbox.Bottom + 1;
				}

				if (this.Scale != 1)
				{
					// Each part is rounded on its own with Math.Round, which rounds halves to
					// even; e.g. X 3 at scale 1.5 gives 4.5, which becomes 4.
					hitbox.X = (int)Math.Round(hitbox.X * this.Scale);
					hitbox.Y = (int)Math.Round(hitbox.Y * this.Scale);
					hitbox.Width = (int)Math.Round(hitbox.Width * this.Scale);
					hitbox.Height = (int)Math.Round(hitbox.Height * this.Scale);
				}

				hitbox.Location += this.Position;

				return hitbox;
			}
		}

		public string Animation
		{
			get => this._Animation.Name;
			set
			{
				var current = this._Animation;
				// Names match without regard to case; an unknown name throws instead of leaving
				// the old animation.
				var overwrite = this.Sprite.Animations.FirstOrDefault(a => string.Compare(a.Name, value, true) == 0) ??
					throw new ArgumentException("Tried to load an animation that doesn't exist");
				// Setting the animation that is already current keeps frame progress; only a real
				// change restarts at frame 0 with zero elapsed time.
				if (overwrite != current)
				{
					this._Animation = overwrite;
					this.FrameIndex = 0;
				}
			}
		}

	}

}
