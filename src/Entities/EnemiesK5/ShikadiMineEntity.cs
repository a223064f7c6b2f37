/*
 * Drives a mine that moves in straight cardinal lines, uses a child eye sprite to signal each
 * turn, and explodes near Keen. Its behaviors form a cycle: initialize, then set direction (the
 * eye slides out toward the new heading), then move, then prepare (the eye slides back), then set
 * direction again. The eye's offset from EYE_OFFSET is the shared state: the move and prepare
 * steps read its sign as the current heading. Coming close to Keen or touching him starts a
 * pre-explode delay, and the explosion then scatters shrapnel and removes the mine.
 */
using GalaxyReimagined.Views;
using GalaxyReimagined.Behaviors;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Tilemaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class ShikadiMineEntity : GameEnemy
	{
		/// <summary>
		/// Resting position of the eye relative to the mine; the sign of the eye's displacement
		/// from here encodes the heading.
		/// </summary>
		private static readonly Point EYE_OFFSET = new(-64, -640);
		private const string ANIMATION_MINE = "Mine";
		private const string ANIMATION_EYE = "Eye";
		private const string ANIMATION_PRE_EXPLODE = "PreExplode";
		private const string ANIMATION_EXPLODE = "Explode";

		private DecorationEntity _Eye;
		/// <summary>
		/// These match the eye's slide per phase: 20 updates × 32 = 640 horizontally and 14 × 32 =
		/// 448 vertically.
		/// </summary>
		private const int EYE_TRAVEL_HORIZONTAL = 640;
		private const int EYE_TRAVEL_VERTICAL = 448;
		private const int EYE_TRAVEL_HORIZONTAL_TIME = 20;
		private const int EYE_TRAVEL_VERTICAL_TIME = 14;
		private const int EYE_SPEED = 32;

		private const int MOVEMENT_SPEED = 48;
		private const int REDIRECT_RATIO = 3;
		private const int IGNORE_RATIO_REDIRECT_DISTANCE = 256 * 10;
		private const int REDIRECT_CLEAR_DISTANCE_NEEDED = 36;

		/// <summary>
		/// 32 × 64 = 2048 units; Keen within this on both axes triggers the explosion.
		/// </summary>
		private const int EXPLODE_DISTANCE = 32 * 64;
		private const int PRE_EXPLODE_TIME = 24;

		/// <summary>
		/// Clipping is dropped only while the explosion animation plays.
		/// </summary>
		public override bool ApplyClipping => Behavior.BaseAnimationName != ANIMATION_EXPLODE;
		public override bool WideVerticalCollisionDetection => true;

		public ShikadiMineEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shikadi_mine.txt")
		{
			_Eye = new DecorationEntity(ViewManager, View, "data/sprites/shikadi_mine.txt");
			_Eye.Behavior = new IdleBehavior(_Eye, ANIMATION_EYE, 0);
			// Set before parenting; the rest of the class treats this position as an offset
			// measured against EYE_OFFSET.
			_Eye.InternalPosition = EYE_OFFSET;
			_Eye.SetParent(this, true, false);

			Behavior = CreateInitializeBehavior();
		}

		private IdleBehavior CreateInitializeBehavior()
		{
			return new IdleBehavior(this, ANIMATION_MINE, 0)
			{
				OnUpdate = () =>
				{
					// Leaves after its first update and hands over to choosing a direction.
					Behavior = CreateSetDirectionBehavior();
					return BehaviorEventResult.Terminate;
				},
			};
		}

		/// <summary>
		/// Reads the heading from the still-current set-direction behavior, so this must run before
		/// Behavior is replaced; each nonzero axis gets speed 48.
		/// </summary>
		private MomentumBehavior CreateMoveBehavior()
		{
			return new MomentumBehavior(this, ANIMATION_MINE, 0)
			{
				Momentum = new Point(
					MOVEMENT_SPEED * Math.Sign(Behavior.AnimationDirection.X),
					MOVEMENT_SPEED * Math.Sign(Behavior.AnimationDirection.Y)),
				OnUpdate = HandleMoveUpdate,
				OnHitCeiling = HandleMoveHit,
				OnHitFloor = HandleMoveHit,
				OnHitWall = _ => HandleMoveHit(),
				SlopeHandling = false,
			};
		}

		/// <summary>
		/// Each move update either explodes when Keen is close or checks whether the heading has
		/// turned away from Keen. If it has and the way toward him is clear, the mine stops to
		/// turn.
		/// </summary>
		private BehaviorEventResult HandleMoveUpdate()
		{
			Point keenDelta = Keen.InternalPosition - InternalPosition;
			if (Math.Abs(keenDelta.X) < EXPLODE_DISTANCE && Math.Abs(keenDelta.Y) < EXPLODE_DISTANCE)
			{
				Explode();
				return BehaviorEventResult.Terminate;
			}

			// Heading recovered from the eye's displacement, e.g. eye at (576, -640) gives (1, 0).
			Point targetDirection = new Point(
				Math.Sign(_Eye.InternalPosition.X - EYE_OFFSET.X),
				Math.Sign(_Eye.InternalPosition.Y - EYE_OFFSET.Y));
			bool attemptRedirect = false;

			// Beyond 2560 units on either axis, a heading that still points toward Keen is also
			// dropped when the other axis's gap, divided by 3 with integer division, exceeds the
			// heading axis's gap. For example, with delta (300, 3000) while moving right, 3000 / 3
			// = 1000 > 300, so the mine redirects.
			bool ignoreRatioRedirect = Math.Abs(keenDelta.X) > IGNORE_RATIO_REDIRECT_DISTANCE
				|| Math.Abs(keenDelta.Y) > IGNORE_RATIO_REDIRECT_DISTANCE;
			if (targetDirection.X != 0)
			{
				// A zero gap on the heading axis also counts as the wrong side, since Math.Sign
				// gives 0.
				if (Math.Sign(keenDelta.X) != targetDirection.X)
					attemptRedirect = true;
				else if (ignoreRatioRedirect && Math.Abs(keenDelta.Y) / REDIRECT_RATIO > Math.Abs(keenDelta.X))
					attemptRedirect = true;
			}
			else
			{
				if (Math.Sign(keenDelta.Y) != targetDirection.Y)
					attemptRedirect = true;
				else if (ignoreRatioRedirect && Math.Abs(keenDelta.X) / REDIRECT_RATIO > Math.Abs(keenDelta.Y))
					attemptRedirect = true;
			}

			if (attemptRedirect)
			{
				EntityHitboxEdge edge;
				// The edge faces Keen along his larger axis; ties pick the vertical edge.
				if (Math.Abs(keenDelta.X) > Math.Abs(keenDelta.Y))
					edge = (Math.Sign(keenDelta.X) < 0) ? EntityHitboxEdge.Left : EntityHitboxEdge.Right;
				else
					edge = (Math.Sign(keenDelta.Y) < 0) ? EntityHitboxEdge.Top : EntityHitboxEdge.Bottom;

				// Turns only if both the adjacent edge and the 36-unit band beyond it are free;
				// otherwise keeps moving and retries on the next update.
				if (!IsObstructed(edge) && !IsObstructedAtDistance(edge))
				{
					Behavior = CreatePrepareSetDirectionBehavior();
					return BehaviorEventResult.Terminate;
				}
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Tests a band just beyond the given edge, extended 36 units outward, for solid cells;
		/// platforms block only the bottom edge, and any edge other than the four sides throws.
		/// </summary>
		private bool IsObstructedAtDistance(EntityHitboxEdge edge)
		{
			Rectangle checkRect;
			switch (edge)
			{
				case EntityHitboxEdge.Left:
					checkRect = GetEdgeCheckRectangle(EntityHitboxEdge.Left);
					checkRect.X -= REDIRECT_CLEAR_DISTANCE_NEEDED;
					checkRect.Width += REDIRECT_CLEAR_DISTANCE_NEEDED;
					break;

				case EntityHitboxEdge.Right:
					checkRect = GetEdgeCheckRectangle(EntityHitboxEdge.Right);
					checkRect.Width += REDIRECT_CLEAR_DISTANCE_NEEDED;
					break;

				case EntityHitboxEdge.Top:
					checkRect = GetEdgeCheckRectangle(EntityHitboxEdge.TopPoint);
					// Top and bottom start from the point check and widen it by 30% of the hitbox
					// width on each side; e.g. width 100 moves X left by 30 and adds 60 to Width.
					checkRect.X -= CollisionRectangle.Width * 3 / 10;
					checkRect.Width += CollisionRectangle.Width * 6 / 10;
					checkRect.Y -= REDIRECT_CLEAR_DISTANCE_NEEDED;
					checkRect.Height += REDIRECT_CLEAR_DISTANCE_NEEDED;
					break;

				case EntityHitboxEdge.Bottom:
					checkRect = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
					checkRect.X -= CollisionRectangle.Width * 3 / 10;
					checkRect.Width += CollisionRectangle.Width * 6 / 10;
					checkRect.Height += REDIRECT_CLEAR_DISTANCE_NEEDED;
					break;

				default:
					throw new ArgumentException();
			}

			// Scans every cell of the rectangle and stops at the first blocking one.
			for (int y = checkRect.Y; y < checkRect.Bottom; y++)
			{
				for (int x = checkRect.X; x < checkRect.Right; x++)
				{
					if (SolidityMap[x, y] == TileSolidity.Solid || (edge == EntityHitboxEdge.Bottom
						&& SolidityMap[x, y] == TileSolidity.Platform))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Any wall, floor or ceiling hit ends the move, and the eye returns before a new heading
		/// is picked.
		/// </summary>
		private BehaviorEventResult HandleMoveHit()
		{
			Behavior = CreatePrepareSetDirectionBehavior();
			return BehaviorEventResult.Terminate;
		}

		private IdleBehavior CreatePrepareSetDirectionBehavior()
		{
			IdleBehavior result = new IdleBehavior(this, ANIMATION_MINE, 0);
			// Uses the current eye displacement as the direction, so the subtraction in the update
			// slides the eye back toward EYE_OFFSET.
			result.SetAnimationDirection(new Point(
				Math.Sign(_Eye.InternalPosition.X - EYE_OFFSET.X),
				Math.Sign(_Eye.InternalPosition.Y - EYE_OFFSET.Y)));
			result.OnUpdate = HandlePrepareSetDirectionUpdate;
			// Vertical headings use the shorter 14-update timer.
			result.TimerDuration = (result.AnimationDirection.Y == 0
				? EYE_TRAVEL_HORIZONTAL_TIME : EYE_TRAVEL_VERTICAL_TIME);
			result.OnTimer = () =>
			{
				Behavior = CreateSetDirectionBehavior();
				return BehaviorEventResult.Terminate;
			};
			return result;
		}

		private BehaviorEventResult HandlePrepareSetDirectionUpdate()
		{
			_Eye.InternalPosition -= new Point(
				EYE_SPEED * Math.Sign(Behavior.AnimationDirection.X),
				EYE_SPEED * Math.Sign(Behavior.AnimationDirection.Y));
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Picks the next heading from the unobstructed cardinal directions, narrowing the options
		/// by preference rules and then at random.
		/// </summary>
		private Point GetNewDirection()
		{
			List<Point> directions = new(4);

			Point currentDirection = new(
				Math.Sign(Behavior.AnimationDirection.X),
				Math.Sign(Behavior.AnimationDirection.Y));

			if (!IsObstructed(EntityHitboxEdge.Top))
				directions.Add(new Point(0, -1));
			if (!IsObstructed(EntityHitboxEdge.Bottom))
				directions.Add(new Point(0, 1));
			if (!IsObstructed(EntityHitboxEdge.Left))
				directions.Add(new Point(-1, 0));
			if (!IsObstructed(EntityHitboxEdge.Right))
				directions.Add(new Point(1, 0));

			// Drops the current heading while another option exists, so the mine tends to turn.
			if (directions.Count > 1 && directions.Contains(currentDirection))
				directions.Remove(currentDirection);

			if (directions.Count > 1)
			{
				Point[] directionsPriorToObstructedByDistance = directions.ToArray();

				if (directions.Contains(new Point(0, -1)) && IsObstructedAtDistance(EntityHitboxEdge.Top))
					directions.Remove(new Point(0, -1));
				if (directions.Contains(new Point(0, 1)) && IsObstructedAtDistance(EntityHitboxEdge.Bottom))
					directions.Remove(new Point(0, 1));
				if (directions.Contains(new Point(-1, 0)) && IsObstructedAtDistance(EntityHitboxEdge.Left))
					directions.Remove(new Point(-1, 0));
				if (directions.Contains(new Point(1, 0)) && IsObstructedAtDistance(EntityHitboxEdge.Right))
					directions.Remove(new Point(1, 0));

				// The distance filter is undone if it leaves nothing, or leaves only a reversal of
				// the current heading when several options existed before it.
				if (directions.Count == 0
					|| (directions.Count == 1 && directionsPriorToObstructedByDistance.Length > 1
					&& directions[0] == new Point(currentDirection.X * -1, currentDirection.Y * -1)))
				{
					directions.Clear();
					directions.AddRange(directionsPriorToObstructedByDistance);
				}
			}

			if (directions.Count > 1)
			{
				// Prunes options one at a time, each only while two or more remain: first away
				// from Keen on his larger axis, then away on the other axis, then toward him on
				// the other axis. For example, delta (500, -100) with {up, left, right} removes
				// left, then up, leaving right.
				int deltaX = Keen.InternalPosition.X - InternalPosition.X;
				int deltaY = Keen.InternalPosition.Y - InternalPosition.Y;
				Point redirectHorizontal = new(-Math.Sign(deltaX), 0);
				Point redirectVertical = new(0, -Math.Sign(deltaY));
				Point preferredRedirect = Math.Abs(deltaX) > Math.Abs(deltaY) ? redirectHorizontal : redirectVertical;
				Point nonPreferredRedirect = Math.Abs(deltaX) > Math.Abs(deltaY) ? redirectVertical : redirectHorizontal;
				Point oppositeNonPreferredRedirect = new(-nonPreferredRedirect.X, -nonPreferredRedirect.Y);

				if (directions.Contains(preferredRedirect))
					directions.Remove(preferredRedirect);

				if (directions.Count > 1 && directions.Contains(nonPreferredRedirect))
					directions.Remove(nonPreferredRedirect);

				if (directions.Count > 1 && directions.Contains(oppositeNonPreferredRedirect))
					directions.Remove(oppositeNonPreferredRedirect);
			}

			// Any remaining tie is broken by removing random entries.
			while (directions.Count > 1)
				directions.RemoveAt(Randomizer.GetRandomValue(0, directions.Count - 1));

			// All four sides are blocked, so the current heading is kept.
			if (directions.Count == 0)
			{
				directions.Add(new Point(
				Math.Sign(Behavior.AnimationDirection.X),
				Math.Sign(Behavior.AnimationDirection.Y)));
			}

			Point result = directions.First();
			// Only that fallback can give (0, 0); it becomes a unit step with a random sign on a
			// random axis.
			if (result.X == 0 && result.Y == 0)
			{
				if (Randomizer.GetHalfChance())
					result.X = Randomizer.GetRandomSign();
				else
					result.Y = Randomizer.GetRandomSign();
			}

			return result;
		}

		private IdleBehavior CreateSetDirectionBehavior()
		{
			IdleBehavior result = new IdleBehavior(this, ANIMATION_MINE, 0);
			// The chosen heading becomes this behavior's animation direction, which
			// CreateMoveBehavior reads afterwards.
			result.SetAnimationDirection(GetNewDirection());
			result.OnUpdate = HandleSetDirectionUpdate;
			result.TimerDuration = (result.AnimationDirection.Y == 0
				? EYE_TRAVEL_HORIZONTAL_TIME : EYE_TRAVEL_VERTICAL_TIME);
			result.OnTimer = () =>
			{
				Behavior = CreateMoveBehavior();
				return BehaviorEventResult.Terminate;
			};
			return result;
		}

		private BehaviorEventResult HandleSetDirectionUpdate()
		{
			_Eye.InternalPosition += new Point(
				EYE_SPEED * Math.Sign(Behavior.AnimationDirection.X),
				EYE_SPEED * Math.Sign(Behavior.AnimationDirection.Y));
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Removes the eye and starts the 24-update fuse; the same sound plays again when the blast
		/// begins.
		/// </summary>
		private void Explode()
		{
			_Eye.Remove = true;
			Behavior = CreatePreExplodeBehavior();
			PlaySound("data/sound/shikadi_mine_explode.ogg");
		}

		private IdleBehavior CreatePreExplodeBehavior()
		{
			return new IdleBehavior(this, ANIMATION_PRE_EXPLODE, 0)
			{
				TimerDuration = PRE_EXPLODE_TIME,
				OnTimer = HandlePreExplodeTimer,
			};
		}

		private BehaviorEventResult HandlePreExplodeTimer()
		{
			Behavior = CreateExplodeBehavior();
			PlaySound("data/sound/shikadi_mine_explode.ogg");
			return BehaviorEventResult.Terminate;
		}

		private IdleBehavior CreateExplodeBehavior()
		{
			IdleBehavior result = new IdleBehavior(this, ANIMATION_EXPLODE, 0)
			{
				OnAnimationEnd = () =>
				{
					Remove = true;
					return BehaviorEventResult.Terminate;
				},
			};

			// Seven pieces, indices -3 to 3, spawn at the mine's position and are attached to the
			// mine's parent rather than to the mine.
			for (int i = -3; i <= 3; i++)
			{
				new ShikadiMineShrapnelEntity(ViewManager, View, i)
				{
					InternalPosition = InternalPosition,
				}.SetParent(Parent, true, false);
			}

			return result;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// After Explode the animation is PreExplode, so the kill check below cannot fire on
			// the same call; only the blast animation kills.
			if (Behavior.BaseAnimationName == ANIMATION_MINE && IsCollidingWith(Keen))
				Explode();
			if (Behavior.BaseAnimationName == ANIMATION_EXPLODE && IsCollidingWith(Keen))
				Keen.Die(KeenDeathForceLevel.InstantKill);

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
