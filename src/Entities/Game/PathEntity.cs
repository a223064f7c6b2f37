/*
 * Base for entities that move one tile at a time along arrow icons placed in the level. A
 * TargetBehavior carries the entity toward a target, and each time it arrives GetNextTarget reads
 * the icons on the current tile to choose the next step, so the route is decided tile by tile.
 * _DirectionsInverse persists between calls: a Block icon flips it, and while it is set, primary
 * arrows are followed backwards or secondary arrows take over.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System.Linq;

namespace GalaxyReimagined.Entities.Game
{
	internal abstract class PathEntity : BaseEntity
	{
		private bool _DirectionsInverse;

		protected abstract string MoveAnimation { get; }
		protected abstract int MoveSpeed { get; }
		protected virtual int MoveAnimationDirections => 0;

		public override bool ApplyClipping => false;

		protected PathEntity(ViewManager viewManager, BaseView view, string spriteFile, Point internalPosition) : base(viewManager, view, spriteFile)
		{
			// Assigned before the behavior is built because GetNextTarget computes the first
			// target from the current position.
			InternalPosition = internalPosition;
			Behavior = MakeMovementBehavior();
		}

		private TargetBehavior MakeMovementBehavior()
		{
			TargetBehavior movement = new(this, MoveAnimation, MoveAnimationDirections)
			{
				Speed = MoveSpeed,
				Target = GetNextTarget(true),
			};

			// On arrival the next target is chosen with initialSetDirection false, so NegateArrow
			// tiles now take effect.
			movement.OnReachTarget = () =>
			{
				movement.Target = GetNextTarget(false);
				return BehaviorEventResult.Continue;
			};

			return movement;
		}

		private Point GetNextTarget(bool initialSetDirection)
		{
			if (View is not GameplayView gameView)
				return new Point(0, 0);

			// Icons are looked up one tile row above the tile that contains Position.
			Point tilePosition = new(Position.X.DivideAlwaysDown(Tileset.TILE_SIZE), Position.Y.DivideAlwaysDown(Tileset.TILE_SIZE) - 1);

			LevelIcon directionIcon = gameView.Level.Icons
				.Where(icon => icon.Position == tilePosition)
				.FirstOrDefault(icon => GameplayView.DIRECTIONAL_ICONS.Contains(icon.Value) || icon.Value == IconValues.Block);

			LevelIcon secondaryDirectionIcon = gameView.Level.Icons
				.Where(icon => icon.Position == tilePosition)
				.FirstOrDefault(icon => GameplayView.SECONDARY_DIRECTIONAL_ICONS.Contains(icon.Value));

			// A NegateArrow on this tile discards its arrows except on the initial call, so the
			// entity keeps its current heading.
			if (gameView.Level.Icons.Any(icon => icon.Position == tilePosition && icon.Value == IconValues.NegateArrow) && !initialSetDirection)
			{
				directionIcon = default;
				secondaryDirectionIcon = default;
			}

			Point direction;
			int directionSign;
			// While inverted, a secondary arrow is followed as drawn, not negated, and the Block
			// check below is not reached in this branch.
			if (_DirectionsInverse && GameplayView.SECONDARY_DIRECTIONAL_ICONS.Contains(secondaryDirectionIcon.Value))
			{
				direction = secondaryDirectionIcon.Value switch
				{
					IconValues.SecondaryPathLeft => new Point(-1, 0),
					IconValues.SecondaryPathRight => new Point(1, 0),
					IconValues.SecondaryPathUp => new Point(0, -1),
					IconValues.SecondaryPathDown => new Point(0, 1),
					IconValues.SecondaryPathUpLeft => new Point(-1, -1),
					IconValues.SecondaryPathUpRight => new Point(1, -1),
					IconValues.SecondaryPathDownLeft => new Point(-1, 1),
					IconValues.SecondaryPathDownRight => new Point(1, 1),
					_ => Behavior == null ? new Point(0, 0) : new Point(System.Math.Sign(Behavior.AnimationDirection.X), System.Math.Sign(Behavior.AnimationDirection.Y)),
				};
			}
			else
			{
				// Inverted travel negates primary arrows, so a PathRight icon gives (-1, 0).
				directionSign = _DirectionsInverse ? -1 : 1;
				// With no usable arrow the entity continues in the sign of its current animation
				// direction, or stands still when Behavior is null.
				direction = directionIcon.Value switch
				{
					IconValues.PathLeft => new Point(-directionSign, 0),
					IconValues.PathRight => new Point(directionSign, 0),
					IconValues.PathUp => new Point(0, -directionSign),
					IconValues.PathDown => new Point(0, directionSign),
					IconValues.PathUpLeft => new Point(-directionSign, -directionSign),
					IconValues.PathUpRight => new Point(directionSign, -directionSign),
					IconValues.PathDownLeft => new Point(-directionSign, directionSign),
					IconValues.PathDownRight => new Point(directionSign, directionSign),
					_ => Behavior == null ? new Point(0, 0) : new Point(System.Math.Sign(Behavior.AnimationDirection.X), System.Math.Sign(Behavior.AnimationDirection.Y)),
				};

				// Block has no case in the switch, so direction is the current heading here; it is
				// reversed and the inversion toggled.
				if (directionIcon.Value == IconValues.Block)
				{
					direction = new Point(-direction.X, -direction.Y);
					_DirectionsInverse = !_DirectionsInverse;
				}
			}

			// One step is TILE_SIZE * POSITION_FACTOR internal units per axis, so (1, -1) targets
			// one tile right and one tile up.
			return InternalPosition + new Point((Tileset.TILE_SIZE * POSITION_FACTOR) * direction.X, (Tileset.TILE_SIZE * POSITION_FACTOR) * direction.Y);
		}
	}
}
