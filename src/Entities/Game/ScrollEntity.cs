using System;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework; // Okay to include for Point and Rectangle

namespace GalaxyReimagined.Entities.Game
{
	internal class ScrollEntity : BaseEntity
	{
		/// <summary>
		/// Specifies how many pixels Keen can move from the middle of the screen
		/// horizontally before the screen starts to scroll.
		/// </summary>
		private const int HORIZONTAL_TOLERANCE_DISTANCE = 1280;

		/// <summary>
		/// Specifies how many pixels Keen can move from the middle of the screen
		/// vertically before the screen starts to scroll.
		/// </summary>
		private const int VERTICAL_TOLERANCE_DISTANCE = 1024;

		/// <summary>
		/// Specifies how many extra pixels may be scrolled upward beyond
		/// VERTICAL_TOLERANCE_DISTANCE.
		/// </summary>
		private const int ABOVE_EXTRA_TOLERANCE = 1536;

		private const int SWIMMING_HORIZONTAL_TOLERANCE_DISTANCE = 768;
		private const int SWIMMING_VERTICAL_TOLERANCE_DISTANCE = 256;
		private const int SWIMMING_ABOVE_EXTRA_TOLERANCE = 768;

		private const int MAP_TOLERANCE_DISTANCE = 1024;
		private const int MAP_ABOVE_EXTRA_TOLERANCE = 1024;

		private const int TOLERANCE_ADJUST_SPEED = 8;

		public bool InstantJumpAlways;
		public bool InstantJumpNextUpdate = true;
		private Point? _LastKeenPos;

		private enum BoundsSetType
		{
			Standard,
			Swimming,
			Map
		}

		private BoundsSetType BoundsSet
		{
			get
			{
				if (Keen == null)
				{
					return BoundsSetType.Standard;
				}
				else
				{
					if (Keen.IsMapKeen)
					{
						return BoundsSetType.Map;
					}
					else if (Keen.IsSwimming)
					{
						return BoundsSetType.Swimming;
					}
					else
					{
						return BoundsSetType.Standard;
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the bounds representing where the top-left corner of the
		/// screen can scroll freely, representing the view rectangle area keen
		/// cannot exit without the screen scrolling.
		/// </summary>
		public Rectangle MarginBounds
		{
			// For a level narrower than the view the rectangle collapses to its centre line with
			// zero width, so the camera is pinned there.
			get
			{
				Rectangle rect = Bounds;
				rect.X += View.ViewRectangle.Width / 2;
				rect.Y += View.ViewRectangle.Height / 2;
				rect.Width -= View.ViewRectangle.Width;
				rect.Height -= View.ViewRectangle.Height;
				if (rect.Width < 0)
				{
					// Simply center horizontally if the view is too narrow.
					rect.X = (rect.Left + rect.Right) / 2;
					rect.Width = 0;
				}
				if (rect.Height < 0)
				{
					// Simply center vertically if the view is too short.
					rect.Y = (rect.Top + rect.Bottom) / 2;
					rect.Height = 0;
				}
				return rect;
			}
		}

		/// <summary>
		/// Retrieves the rectangle corresponding to the game level.
		/// </summary>
		public Rectangle Bounds;

		/// <summary>
		/// Retrieves the current given position of the screen the last time
		/// update() was called.
		/// </summary>
		private Rectangle RelativeTargetBounds;

		public override bool SuspendWhenOutsideView
		{
			get
			{
				return false;
			}
		}

		protected override int UpdatePriority
		{
			get
			{
				return 1;
			}
		}

		public override bool ApplyClipping
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Creates a new scroll entity and associates it with a parent.
		/// </summary>
		/// <param name="viewManager">
		/// The view manager containing this entity.
		/// </param>
		/// <param name="view">
		/// The view containing this entity.
		/// </param>
		public ScrollEntity(ViewManager viewManager, BaseView view)
			: base(viewManager, view)
		{
			// Until the first RecalculateBounds the level bounds are just one view at the origin.
			Bounds = new Rectangle(0, 0, view.ViewRectangle.Width, view.ViewRectangle.Height);
		}

		protected override void DoUpdate()
		{
			if (Keen == null || Keen.Suspended || (Keen.IsDying && Keen.Lives <= 0))
				return;

			var source = InternalPosition;
			// Bounds are refreshed before tolerance and target so that a jump flagged in
			// RecalculateBounds applies in this same update.
			RecalculateBounds();
			UpdateTolerance();
			var target = RelativeTargetBounds;
			target.Offset(Keen.InternalPosition + Keen.ScrollTargetOffset);

			if (InstantJumpAlways || InstantJumpNextUpdate)
			{
				// On a jump the camera lands on the box edge on the side Keen faces away from,
				// e.g. facing left with width 2561 puts it at target.Left, 1280 pixels left of the
				// target point.
				source = new Point(Keen.Direction < 0 ? target.Left : target.Right, target.Center.Y);
			}
			else
			{
				// Catch-up only pulls the camera to the nearest edge of the tolerance box around
				// Keen, so within the box it stays still; Right - 1 and Bottom - 1 keep the point
				// inside the rectangle.
				source.X = Math.Clamp(source.X, target.X, target.Right - 1);
				source.Y = Math.Clamp(source.Y, target.Y, target.Bottom - 1);
			}

			Point? keenPosition;
			// Keen's vertical movement is added to the camera only while he stands or climbs, two
			// grounded frames in a row, so small steps and slopes scroll with him; pogoing,
			// swimming or dying breaks the chain.
			if ((Keen.IsObstructed(EntityHitboxEdge.Bottom, true, true) || Keen.IsClimbing) && !(Keen.IsPogoing || Keen.IsSwimming || Keen.IsDying))
				keenPosition = Keen.InternalPosition;
			else
				keenPosition = null;

			if (_LastKeenPos.HasValue && keenPosition.HasValue)
			{
				source.Y += keenPosition.Value.Y - _LastKeenPos.Value.Y;
			}
			// Storing null while airborne means the first grounded frame after a jump adds no
			// delta.
			_LastKeenPos = keenPosition;
			InternalPosition = source;

			// Clamping to MarginBounds comes last so the level and scroll-block limits override
			// every tolerance and jump rule above.
			var pos = Position;
			pos.X = Math.Clamp(pos.X, MarginBounds.Left, MarginBounds.Right);
			pos.Y = Math.Clamp(pos.Y, MarginBounds.Top, MarginBounds.Bottom);
			if (pos != Position)
				Position = pos;

			InstantJumpNextUpdate = false;
		}

		/// <summary>
		/// Adjusts the screen's level bounds based on the position of Keen and
		/// the position of scroll blocks in the level.
		/// </summary>
		private void UpdateTolerance()
		{
			Rectangle wantedBounds;
			switch (BoundsSet)
			{
				case BoundsSetType.Standard:
					// Each box is centred on the target, with the extra margin added above only,
					// so more scroll is allowed upward; Standard spans -1280 to 1280 across and
					// -2560 to 1024 down, 2561 by 3585.
					wantedBounds = new Rectangle(
						-HORIZONTAL_TOLERANCE_DISTANCE,
						-VERTICAL_TOLERANCE_DISTANCE - ABOVE_EXTRA_TOLERANCE,
						HORIZONTAL_TOLERANCE_DISTANCE * 2 + 1,
						VERTICAL_TOLERANCE_DISTANCE * 2 + ABOVE_EXTRA_TOLERANCE + 1);
					break;
				case BoundsSetType.Map:
					wantedBounds = new Rectangle(
						-MAP_TOLERANCE_DISTANCE,
						-MAP_TOLERANCE_DISTANCE - MAP_ABOVE_EXTRA_TOLERANCE,
						MAP_TOLERANCE_DISTANCE * 2 + 1,
						MAP_TOLERANCE_DISTANCE * 2 + MAP_ABOVE_EXTRA_TOLERANCE + 1);
					break;
				case BoundsSetType.Swimming:
					wantedBounds = new Rectangle(
						-SWIMMING_HORIZONTAL_TOLERANCE_DISTANCE,
						-SWIMMING_VERTICAL_TOLERANCE_DISTANCE - SWIMMING_ABOVE_EXTRA_TOLERANCE,
						SWIMMING_HORIZONTAL_TOLERANCE_DISTANCE * 2 + 1,
						SWIMMING_VERTICAL_TOLERANCE_DISTANCE * 2 + SWIMMING_ABOVE_EXTRA_TOLERANCE + 1);
					break;
				default:
					throw new ArgumentException();
			}
			// An empty rectangle means not yet set, so the first call takes the wanted box at once
			// instead of growing from zero.
			if (RelativeTargetBounds.Width <= 0 || RelativeTargetBounds.Height <= 0)
			{
				RelativeTargetBounds = wantedBounds;
			}
			else
			{
				if (RelativeTargetBounds != wantedBounds)
				{
					// The box grows or shrinks by 8 per side each update, keeping its centre, e.g.
					// 2561 wide narrowing toward 1537 loses 16 a step; it can step past the wanted
					// size and then step back.
					var sign = new Point(
						Math.Sign(wantedBounds.Width - RelativeTargetBounds.Width),
						Math.Sign(wantedBounds.Height - RelativeTargetBounds.Height));
					RelativeTargetBounds.X -= sign.X * TOLERANCE_ADJUST_SPEED;
					RelativeTargetBounds.Width += sign.X * 2 * TOLERANCE_ADJUST_SPEED;
					RelativeTargetBounds.Y -= sign.Y * TOLERANCE_ADJUST_SPEED;
					RelativeTargetBounds.Height += sign.Y * 2 * TOLERANCE_ADJUST_SPEED;
				}
			}
		}

		/// <summary>
		/// Calculates the size of the screen based on the level size and the
		/// position of scroll blocks.
		/// </summary>
		private void RecalculateBounds()
		{
			if (Keen == null || Keen.Suspended || (Keen.IsDying && Keen.Lives <= 0))
				return;

			var gameplayView = View as GameplayView;
			if (gameplayView == null)
				return;

			// The level limits leave a 16-pixel border, one tile, off every side, e.g. a
			// 100-tile-wide level gives X from 16 to 1584.
			var left = new Point(Tileset.TILE_SIZE, Tileset.TILE_SIZE);
			var right = new Point((gameplayView.Level.Width - 1) * Tileset.TILE_SIZE, (gameplayView.Level.Height - 1) * Tileset.TILE_SIZE);
			var rect = new Rectangle(left.X, left.Y, right.X - left.X, right.Y - left.Y);
			// Keen inside the level but outside the current bounds has crossed a scroll block, so
			// the camera jumps instead of sliding.
			if (rect.Contains(Keen.Position) && !Bounds.Contains(Keen.Position))
				InstantJumpNextUpdate = true;

			foreach (var scrollBlock in gameplayView.ScrollBlocksX)
			{
				int coordinate = scrollBlock.Coordinate;
				// A negative cutoff makes a block apply at every height; otherwise only while
				// Keen's Y is inside the inclusive cutoff range.
				if (scrollBlock.CutoffLow < 0 || scrollBlock.CutoffHigh < 0 ||
					(Keen.Position.Y >= scrollBlock.CutoffLow && Keen.Position.Y <= scrollBlock.CutoffHigh))
				{
					// Only the nearest block on each side of Keen is kept, since each must lie
					// inside the limits found so far.
					if (coordinate > left.X && Keen.Position.X > coordinate)
						left.X = coordinate;
					if (coordinate < right.X && Keen.Position.X < coordinate)
						right.X = coordinate;
				}
			}
			foreach (var scrollBlock in gameplayView.ScrollBlocksY)
			{
				int coordinate = scrollBlock.Coordinate;
				if (scrollBlock.CutoffLow < 0 || scrollBlock.CutoffHigh < 0 ||
					(Keen.Position.X >= scrollBlock.CutoffLow && Keen.Position.X <= scrollBlock.CutoffHigh))
				{
					if (coordinate > left.Y && Keen.Position.Y > coordinate)
						left.Y = coordinate;
					if (coordinate < right.Y && Keen.Position.Y < coordinate)
						right.Y = coordinate;
				}
			}
			var value = new Rectangle(left.X, left.Y, right.X - left.X, right.Y - left.Y);
			// Crossing blocks can give a negative size, so it is clipped to zero.
			value.Width = Math.Max(value.Width, 0);
			value.Height = Math.Max(value.Height, 0);
			Bounds = value;
		}
	}
}
