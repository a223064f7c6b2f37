/*
 * Controls a hovering robot that patrols and answers Keen with bursts of recoiling shots. While
 * patrolling, an update handler lowers it to ground level before the walk moves it and a
 * post-update handler raises it again, sharing the captured local hoverHeight; a timer checks
 * every KEEN_CHECK_FREQUENCY ticks whether Keen is in range. Shooting runs from a warning pose
 * into a TargetBehavior that returns to the starting spot after each recoil and fires on arrival
 * until the shot count runs out, then patrol resumes.
 */
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class RoboRedEntity : GameEnemy
	{
		private const string ANIMATION_PATROL = "Patrol";
		private const string ANIMATION_SHOOT = "Shoot";

		private const int SPEED = 32;
		private const int HOVER_HEIGHT = 512;
		private const int HOVER_HEIGHT_CORRECTION_SPEED = 32;
		private const int RECOIL_DISTANCE = 384;
		private const int RECOIL_RETURN_SPEED = 64;

		private const int KEEN_Y_CHECK_ABOVE = 3584;
		private const int KEEN_Y_CHECK_BELOW = 1024;
		private const int KEEN_X_CHECK = 256 * 36;
		private const int KEEN_CHECK_FREQUENCY = 30;
		private const int SHOOT_CHANCE_AHEAD = 6;
		private const int SHOOT_CHANCE_BEHIND = 14;
		private const int SHOOT_WARNING_TIME = 36;
		private const int SHOT_COUNT_EASY = 7;
		private const int SHOT_COUNT_NORMAL = 13;
		private const int SHOT_COUNT_HARD = 25;

		public override bool ApplyClipping => _Clipping;

		/// <summary>
		/// Starts true; BeginShooting switches it off.
		/// </summary>
		private bool _Clipping = true;
		private int _ShotsToFire;
		/// <summary>
		/// Muzzle offset in internal units for a right-facing robot; X is mirrored by the firing
		/// direction.
		/// </summary>
		private static readonly Point SHOT_OFFSET = new(25 * 64, -21 * 64);

		#region Init
		public RoboRedEntity(ViewManager viewManager, BaseView view)
			: base(viewManager, view, "data/sprites/robo_red.txt")
		{
			Behavior = CreatePatrolBehavior();
		}
		#endregion

		private WalkBehavior CreatePatrolBehavior()
		{
			WalkBehavior behavior = new(this, ANIMATION_PATROL, true);
			// Keeps the facing of the behavior being replaced; at construction, or with zero
			// facing, the side is random.
			int direction = Behavior == null ? 0 : Math.Sign(Behavior.AnimationDirection.X);
			if (direction == 0)
			{
				direction = Randomizer.GetRandomSign();
			}

			behavior.Momentum = direction * SPEED;
			behavior.TimerDuration = KEEN_CHECK_FREQUENCY;
			behavior.OnTimer = HandlePatrolTimer;
			int hoverHeight = 0;
			// Both lambdas take the same captured variable by reference, so post-update corrects
			// the value update set; each new patrol behavior starts a fresh one at zero.
			behavior.OnUpdate = () => HandlePatrolUpdate(ref hoverHeight);
			behavior.OnPostUpdate = () => HandlePatrolPostUpdate(ref hoverHeight);
			// The walk's own wall handler is kept and wrapped, and gaps go through the same
			// wrapper.
			var oldOnEncounterWall = behavior.OnEncounterWall;
			behavior.OnEncounterWall = wallDirection => HandlePatrolEncounterWall(oldOnEncounterWall, wallDirection);
			behavior.OnEncounterGap = behavior.OnEncounterWall;
			return behavior;
		}

		#region Patrolling behavior
		private BehaviorEventResult HandlePatrolTimer()
		{
			Point distance = Keen.InternalPosition - InternalPosition;
			// Keen is in range inside a box: within KEEN_X_CHECK sideways, and from
			// KEEN_Y_CHECK_ABOVE above to KEEN_Y_CHECK_BELOW below.
			if (Math.Abs(distance.X) < KEEN_X_CHECK
				&& distance.Y > -KEEN_Y_CHECK_ABOVE && distance.Y < KEEN_Y_CHECK_BELOW)
			{
				// Keen on the facing side or straight above or below counts as ahead (one in six);
				// facing right with Keen to the left compares -1 with -1, so behind (one in
				// fourteen).
				int chance = Math.Sign(distance.X) != -Math.Sign(Behavior.AnimationDirection.X)
					? SHOOT_CHANCE_AHEAD : SHOOT_CHANCE_BEHIND;

				if (Randomizer.GetOneInXChance(chance))
				{
					Behavior = CreateShootPrepareBehavior();
					return BehaviorEventResult.Terminate;
				}
			}

			Behavior.TimerDuration = KEEN_CHECK_FREQUENCY;
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandlePatrolEncounterWall(Func<int, BehaviorEventResult> oldFunc, int direction)
		{
			if (oldFunc != null)
			{
				BehaviorEventResult result = oldFunc.Invoke(direction);

				// When the wrapped handler ends the behavior, post-update runs first so the robot
				// is lifted back by hoverHeight before the behavior ends.
				if (result != BehaviorEventResult.Continue)
				{
					((WalkBehavior)Behavior).OnPostUpdate?.Invoke();
					return result;
				}
			}

			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandlePatrolUpdate(ref int hoverHeight)
		{
			// Y grows downward, so adding the hover height moves the robot down to the ground it
			// found and the walk logic runs as if it stood there.
			hoverHeight = GetHoverHeight();
			InternalPosition = new(
				InternalPosition.X,
				InternalPosition.Y + hoverHeight);
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandlePatrolPostUpdate(ref int hoverHeight)
		{
			// Eases toward HOVER_HEIGHT by 32 per update: ground found 300 below gives 332, a net
			// rise of 32. The no-ground value 513 snaps to 512, so this pair alone lowers the
			// robot by one unit per update.
			if (hoverHeight != HOVER_HEIGHT)
			{
				int difference = HOVER_HEIGHT - hoverHeight;
				if (Math.Abs(difference) < HOVER_HEIGHT_CORRECTION_SPEED)
				{
					hoverHeight = HOVER_HEIGHT;
				}
				else
				{
					hoverHeight += HOVER_HEIGHT_CORRECTION_SPEED * Math.Sign(difference);
				}
			}

			InternalPosition = new(
				InternalPosition.X,
				InternalPosition.Y - hoverHeight);
			return BehaviorEventResult.Continue;
		}
		#endregion

		#region Shooting behavior
		private IdleBehavior CreateShootPrepareBehavior()
		{
			IdleBehavior behavior = new(this, ANIMATION_SHOOT, 2);
			// Faces Keen, falling back to the current facing and then to a random side when Keen
			// is directly above or below.
			int direction = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
			if (direction == 0)
			{
				direction = Math.Sign(Behavior.AnimationDirection.X);
			}
			if (direction == 0)
			{
				direction = Randomizer.GetRandomSign();
			}
			behavior.SetAnimationDirection(new(direction, 0));
			behavior.TimerDuration = SHOOT_WARNING_TIME;
			behavior.OnTimer = delegate
			{
				BeginShooting();
				return BehaviorEventResult.Terminate;
			};
			return behavior;
		}

		private void BeginShooting()
		{
			// The facing is read before Behavior is replaced and handed to the first shot, so that
			// shot does not rely on the new behavior's facing.
			int direction = Behavior.AnimationDirection.X;
			_Clipping = false;
			_ShotsToFire = Difficulty switch
			{
				GameDifficulty.Easy => SHOT_COUNT_EASY,
				GameDifficulty.Normal => SHOT_COUNT_NORMAL,
				GameDifficulty.Hard => SHOT_COUNT_HARD,
				_ => SHOT_COUNT_NORMAL,
			};
			Behavior = CreateShootBehavior();
			HandleFireShot(direction);
		}

		private TargetBehavior CreateShootBehavior()
		{
			// The target is where the burst starts; after each recoil the robot moves back at
			// RECOIL_RETURN_SPEED and fires again on arrival.
			return new(this, ANIMATION_SHOOT, 2)
			{
				Target = InternalPosition,
				Speed = RECOIL_RETURN_SPEED,
				OnReachTarget = () => HandleFireShot(),
			};
		}

		private BehaviorEventResult HandleFireShot(int direction = 0)
		{
			if (_ShotsToFire <= 0)
			{
				Behavior = CreatePatrolBehavior();
			}
			else
			{
				if (direction == 0)
				{
					direction = Math.Sign(Behavior.AnimationDirection.X);
				}

				// The vertical step comes from the remaining count: with 13 shots the first three
				// use 13%8=5 giving -1, 12%8=4 giving 2, 11%8=3 giving 1.
				int y = (_ShotsToFire % 8) switch
				{
					0 => -2,
					1 => -1,
					2 => 0,
					3 => 1,
					4 => 2,
					5 => -1,
					6 => 0,
					7 => -1,
					_ => 0,
				};

				new RoboRedShotEntity(ViewManager, View, new(direction, y))
				{
					InternalPosition = InternalPosition + new Point(SHOT_OFFSET.X * direction, SHOT_OFFSET.Y),
				}.SetParent(Parent);
				PlaySound("data/sound/robo_red_shoot.ogg");
				// Recoil pushes the robot RECOIL_DISTANCE away from the shot's direction.
				InternalPosition = new(InternalPosition.X + RECOIL_DISTANCE * -direction, InternalPosition.Y);
				_ShotsToFire--;
			}

			return BehaviorEventResult.Terminate;
		}

		#endregion

		/// <summary>
		/// A pixel can be stood on if it is solid, or a platform pixel on its tile's top row or
		/// with empty space above; without a solidity map none can.
		/// </summary>
		private bool CanStandOn(Point location)
		{
			if (SolidityMap == null)
			{
				return false;
			}

			if (SolidityMap[location.X, location.Y] == Tilemaps.TileSolidity.Solid)
			{
				return true;
			}

			return SolidityMap[location.X, location.Y] == Tilemaps.TileSolidity.Platform
				&& (location.Y.ModuloPositive(16) == 0
					|| SolidityMap[location.X, location.Y - 1] == Tilemaps.TileSolidity.NonSolid);
		}

		private int GetHoverHeight()
		{
			Point levelPixel;
			{
				// Probing starts at the bottom point of the hitbox, in pixels.
				Rectangle nose = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				levelPixel = nose.Location;
			}

			if (CanStandOn(levelPixel))
			{
				return 0;
			}

			// The probe moves down one pixel per step while testHeight counts internal units from
			// the next pixel boundary: Y%64 = 20 tests 44, 108 up to 492 in the loop and 556 after
			// it. Finding nothing returns HOVER_HEIGHT + 1.
			int testHeight = 64 - InternalPosition.Y.ModuloPositive(64);
			levelPixel.Y++;
			while (testHeight < HOVER_HEIGHT)
			{
				if (CanStandOn(levelPixel))
				{
					return testHeight;
				}
				testHeight += 64;
				levelPixel.Y++;
			}

			if (CanStandOn(levelPixel))
			{
				return testHeight;
			}

			return HOVER_HEIGHT + 1;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// Always checked
			if (IsCollidingWith(Keen))
			{
				Keen.Die();
			}

			// A hit from Keen's shots never stuns the robot; during a patrol it starts the
			// shooting warning instead.
			if (DestroyAllCollidingKeenShots(true) && Behavior.BaseAnimationName == ANIMATION_PATROL)
			{
				Behavior = CreateShootPrepareBehavior();
				return BehaviorEventResult.Terminate;
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
