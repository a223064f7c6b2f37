/*
 * Projectile fired by Keen, dart guns, plasma guns or spritefish: the origin picks the sprite
 * file, animation direction count and hit sound, and a MomentumBehavior moves it. Hitting a solid
 * surface, drifting too far from Keen or striking Keen ends it through Destroy, which switches to
 * a disappear animation when the sprite has one and otherwise flags the shot for removal. Keen's
 * own shots only harm him after LastReflectEntity has been set.
 */
using System;
using System.Linq;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game
{
	internal class ShotEntity : BaseEntity
	{
		/// <summary>
		/// Momentum is direction times 256, so a direction of (1, 0) gives momentum (256, 0).
		/// </summary>
		private const int SHOT_SPEED = 256;
		/// <summary>
		/// Compared against Position - Keen.Position in DoUpdate; a shot more than 320 away
		/// horizontally or 200 vertically from Keen is removed.
		/// </summary>
		private const int MAX_DISTANCE_X = 320;
		private const int MAX_DISTANCE_Y = 200;
		private const string ANIMATION_MOVING = "Moving";
		private const string ANIMATION_DISAPPEARING = "Disappearing";

		public readonly ShotOrigin Origin;
		/// <summary>
		/// Non-null marks a reflected shot; for Keen's own shots this is what lets CheckCollisions
		/// kill Keen.
		/// </summary>
		public BaseEntity LastReflectEntity = null;
		/// <summary>
		/// Set once Destroy starts the disappear animation, after which later Destroy calls do
		/// nothing.
		/// </summary>
		public bool IsDisappearing;

		public override bool SuspendWhenOutsideView
		{
			get
			{
				return false;
			}
		}

		public override bool ApplyClipping
		{
			get
			{
				return false;
			}
		}

		public ShotEntity(ViewManager viewManager, BaseView view, ShotOrigin origin, Point direction)
			: base(viewManager, view, GetShotGraphicFile(origin))
		{
			Origin = origin;
			Behavior = MakeMoveBehavior(direction);
		}

		private static string GetShotGraphicFile(ShotOrigin origin)
		{
			switch (origin)
			{
				case ShotOrigin.Keen:
					return "data/sprites/shot.txt";
				case ShotOrigin.DartGun:
					return "data/sprites/dart.txt";
				case ShotOrigin.PlasmaGun:
					return "data/sprites/plasma_shot.txt";
				case ShotOrigin.Spritefish:
					return "data/sprites/spritefish_shot.txt";
				default:
					throw new ArgumentOutOfRangeException(nameof(origin));
			}
		}

		/// <summary>
		/// Passed to MomentumBehavior as the animation direction count: 4 for darts, 0 for every
		/// other origin.
		/// </summary>
		private int GetAnimationDirections()
		{
			switch (Origin)
			{
				case ShotOrigin.Keen:
					return 0;
				case ShotOrigin.DartGun:
					return 4;
				case ShotOrigin.PlasmaGun:
					return 0;
				case ShotOrigin.Spritefish:
					return 0;
				default:
					throw new ArgumentOutOfRangeException(nameof(Origin));
			}
		}

		private MomentumBehavior MakeMoveBehavior(Point direction)
		{
			// Wall hits discard their argument and share the ceiling and floor handler; slope
			// handling is off.
			return new MomentumBehavior(this, ANIMATION_MOVING, GetAnimationDirections()) {
				Momentum = new Point(direction.X * SHOT_SPEED, direction.Y * SHOT_SPEED),
				OnHitWall = _ => HandleMovingHitSolid(),
				OnHitCeiling = HandleMovingHitSolid,
				OnHitFloor = HandleMovingHitSolid,
				SlopeHandling = false
			};
		}

		private BehaviorEventResult HandleMovingHitSolid()
		{
			var moveBehavior = (MomentumBehavior)Behavior;
			// Check for being blocked by a pole.
			if (moveBehavior.Momentum.Y != 0)
			{
				// For vertical movement, takes the edge rectangle on the side the shot is
				// travelling toward and tests the tile at its location.
				var location = GetEdgeCheckRectangle(moveBehavior.Momentum.Y < 0 ? EntityHitboxEdge.Top : EntityHitboxEdge.Bottom).Location;
				// Make sure the tile is solid (the shared conditions in the following are for all directions).
				if (SolidityMap[location.X, location.Y] == TileSolidity.Solid)
				{
					// See if we are being blocked by a pole.
					bool ignore = false;
					// A pole one tile to either side (platform solidity and pole special on layer
					// 1) with solid again two tiles over counts as the shot being blocked by a
					// pole, so it keeps flying instead of being destroyed.
					if (SolidityMap[location.X + Tileset.TILE_SIZE, location.Y] == TileSolidity.Platform &&
						SolidityMap[location.X + 2 * Tileset.TILE_SIZE, location.Y] == TileSolidity.Solid &&
						((GameplayView)View).Level.Layers[1].GetTileInfoAtPixel(location.X + Tileset.TILE_SIZE, location.Y).Special == TileSpecial.Pole)
					{
						ignore = true;
					}
					if (SolidityMap[location.X - Tileset.TILE_SIZE, location.Y] == TileSolidity.Platform &&
						SolidityMap[location.X - 2 * Tileset.TILE_SIZE, location.Y] == TileSolidity.Solid &&
						((GameplayView)View).Level.Layers[1].GetTileInfoAtPixel(location.X - Tileset.TILE_SIZE, location.Y).Special == TileSpecial.Pole)
					{
						ignore = true;
					}
					if (ignore)
						return BehaviorEventResult.Continue;
				}
			}
			// A shot that touches solid before its behavior has run any update survives that
			// contact.
			if (Behavior.UpdatesRun > 0)
			{
				Destroy(true);
				return BehaviorEventResult.Terminate;
			}
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Plays the sound of the shot hitting something.
		/// </summary>
		private void PlayHitSound()
		{
			// Keen and plasma shots share one hit sound; spritefish and dart shots are silent.
			switch (Origin)
			{
				case ShotOrigin.Keen:
					PlaySound("data/sound/shot_hit.ogg");
					break;
				case ShotOrigin.Spritefish:
					// No sound.
					break;
				case ShotOrigin.PlasmaGun:
					PlaySound("data/sound/shot_hit.ogg");
					break;
				case ShotOrigin.DartGun:
					// No sound.
					break;
			}
		}

		/// <summary>
		/// Removes the entity from the game when it has finished moving.
		/// </summary>
		public void Destroy(bool playSound)
		{
			// Once the disappear animation has begun, further calls play no sound and do not
			// restart it.
			if (!IsDisappearing)
			{
				if (playSound)
					PlayHitSound();

				// Only display the disappear animation if it exists.
				if (Sprite.Animations.Any(a => a.Name == ANIMATION_DISAPPEARING))
				{
					// Disappear!
					Behavior = MakeDisappearBehavior();
					IsDisappearing = true;
				}
				else
				{
					Remove = true;
				}
			}
		}

		private IdleBehavior MakeDisappearBehavior()
		{
			return new IdleBehavior(this, ANIMATION_DISAPPEARING, 0) {
				OnAnimationEnd = HandleDisappearingEnd
			};
		}

		private BehaviorEventResult HandleDisappearingEnd()
		{
			// Removal waits until the disappear animation ends.
			Remove = true;
			return BehaviorEventResult.Terminate;
		}

		/// <summary>
		/// Updates the entity.
		/// </summary>
		protected override void DoUpdate()
		{
			base.DoUpdate();

			var offset = Position - Keen.Position;
			if (Math.Abs(offset.X) > MAX_DISTANCE_X || Math.Abs(offset.Y) > MAX_DISTANCE_Y)
			{
				// Autodelete if it's too far away.
				Remove = true;
			}
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// Keen's own shots only hurt him once they have been reflected.
			if (Origin != ShotOrigin.Keen || LastReflectEntity != null)
			{
				// Only a shot still in its moving animation can hit Keen, so a disappearing shot
				// is harmless.
				if (IsCollidingWith(Keen) && Behavior.BaseAnimationName == ANIMATION_MOVING)
				{
					// Sound plays here for these origins, so Destroy plays none.
					if (Origin == ShotOrigin.Keen || Origin == ShotOrigin.PlasmaGun)
					{
						PlaySound("data/sound/shot_hit.ogg");
					}

					Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
					Destroy(false);
					// Returning here skips base.CheckCollisions for this check.
					return BehaviorEventResult.Terminate;
				}
			}
			return base.CheckCollisions(isFinalCheck);
		}
	}
}
