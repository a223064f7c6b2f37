/*
 * Runs a dog-like enemy whose behaviors pass control to each other. It stands until a random roll
 * starts a walk, and while walking it may randomly stand, jump toward a higher Keen, shoot when
 * heading his way, or turn. It walks again after a jump lands or a shot ends. Contact kills Keen
 * while it is not stunned, and a player shot stuns it, after which it stands again.
 */
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.UserData;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class ShockshundEntity : GameEnemy
	{
		private static readonly Point SPARK_OFFSET = new(512, -320);
        private const string ANIMATION_STAND = "Stand";
		private const string ANIMATION_WALK = "Walk";
		private const string ANIMATION_SHOOT = "Shoot";
		private const string ANIMATION_JUMP = "Jump";

		private const int STAND_END_CHECK_TIME = 50;
		private const int STAND_END_RECHECK_TIME = 10;
		private const int STAND_END_CHANCE = 5;
		private const int NO_FACE_KEEN_CHANCE = 3;
		private const int WALK_SPEED = 104;
		private const int MINIMUM_TIME_BEFORE_STAND = 60;
		private const int STAND_CHANCE = 80;
		private const int MINIMUM_HIGHER_TO_JUMP = 256 * 4;
		private const int JUMP_CHANCE = 50;
		private const int TURN_CHANCE = 90;
		private const int SHOOT_CHANCE = 60;
		private const int MINIMUM_TIME_BEFORE_ACTION = 40;
		private const int JUMP_SPEED_X = 140;
		private const int JUMP_SPEED_Y = 176;

		private const int REVIVE_TIME = 750;

		public override Point? StunStarsOffset => new Point(64, -960);

		public ShockshundEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shockshund.txt")
		{
			Behavior = CreateStandBehavior();
		}

		private IdleBehavior CreateStandBehavior()
		{
			IdleBehavior result = new IdleBehavior(this, ANIMATION_STAND, 0)
			{
				TimerDuration = STAND_END_CHECK_TIME,
				OnTimer = HandleStandTimer,
			};

			// The first stand faces (0, 1), whose zero X makes the first walk head toward Keen;
			// later stands keep the previous facing.
			if (Behavior == null)
				result.SetAnimationDirection(new Point(0, 1));
			else
				result.SetAnimationDirection(Behavior.AnimationDirection);

			return result;
		}

		private BehaviorEventResult HandleStandTimer()
		{
			// After the first 50 updates each timer roll has a one-in-5 chance to start walking; a
			// failed roll sets the timer to 10 for the next try.
			if (Randomizer.GetOneInXChance(STAND_END_CHANCE))
			{
				Behavior = CreateWalkBehavior(0);
				return BehaviorEventResult.Terminate;
			}
			else
			{
				Behavior.TimerDuration = STAND_END_RECHECK_TIME;
				return BehaviorEventResult.Terminate;
			}
		}

		/// <summary>
		/// With forceFaceKeen 1 it always faces Keen; with 0 it faces him unless a one-in-3 roll
		/// keeps the current facing; with -1 it keeps the current facing. A zero facing X always
		/// faces Keen, and Keen at the same X counts as being to the right.
		/// </summary>
		private WalkBehavior CreateWalkBehavior(int forceFaceKeen)
		{
			WalkBehavior result = new WalkBehavior(this, ANIMATION_WALK, true);
			int direction;
			if (Behavior.AnimationDirection.X == 0 || (!Randomizer.GetOneInXChance(NO_FACE_KEEN_CHANCE) && forceFaceKeen >= 0) || forceFaceKeen > 0)
			{
				direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;
			}
			else
			{
				direction = Math.Sign(Behavior.AnimationDirection.X);
			}
			result.Momentum = direction * WALK_SPEED;
			result.OnUpdate = HandleWalkUpdate;
			result.OnEncounterGap = HandleWalkEncounterGap;
			return result;
		}

		private BehaviorEventResult HandleWalkUpdate()
		{
			// The one-in-80 stand roll, allowed after 60 updates, is tried before any action;
			// actions start only after 40 updates.
			if (Behavior.UpdatesRun >= MINIMUM_TIME_BEFORE_STAND
				&& Randomizer.GetOneInXChance(STAND_CHANCE))
			{
				Behavior = CreateStandBehavior();
				return BehaviorEventResult.Terminate;
			}

			if (Behavior.UpdatesRun >= MINIMUM_TIME_BEFORE_ACTION)
			{
				// Keen more than 1024 units above (a smaller Y) allows a one-in-50 jump.
				if (Keen.InternalPosition.Y - InternalPosition.Y < -MINIMUM_HIGHER_TO_JUMP
					&& Randomizer.GetOneInXChance(JUMP_CHANCE))
				{
					Behavior = CreateJumpBehavior();
					return BehaviorEventResult.Terminate;
				}

				if (Math.Sign(Keen.InternalPosition.X - InternalPosition.X)
					== Math.Sign(((WalkBehavior)Behavior).Momentum)
					&& Randomizer.GetOneInXChance(SHOOT_CHANCE))
				{
					Shoot();
					return BehaviorEventResult.Terminate;
				}

				// A one-in-90 roll turns the walk toward Keen without replacing the behavior.
				if (Randomizer.GetOneInXChance(TURN_CHANCE))
				{
					int direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;
					((WalkBehavior)Behavior).Momentum = WALK_SPEED * direction;
				}
			}

			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleWalkEncounterGap(int direction)
		{
			// At a ledge it jumps if Keen lies past it and otherwise turns back.
			if (Math.Sign(Keen.InternalPosition.X - InternalPosition.X) == direction)
			{
				Behavior = CreateJumpBehavior();
				return BehaviorEventResult.Terminate;
			}

			((WalkBehavior)Behavior).Momentum = WALK_SPEED * -direction;
			return BehaviorEventResult.Terminate;
		}

		private MomentumBehavior CreateJumpBehavior()
		{
			MomentumBehavior result = new MomentumBehavior(this, ANIMATION_JUMP, 2)
			{
				PlatformHandling = true,
			};

			int direction;
			// Jumps along the current facing, or toward Keen when there is no horizontal facing,
			// starting at (±140, -176) with 8 added to the Y speed per update.
			if (Behavior.AnimationDirection.X != 0)
				direction = Math.Sign(Behavior.AnimationDirection.X);
			else
				direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;

			result.Momentum = new Point(JUMP_SPEED_X * direction, -JUMP_SPEED_Y);
			result.Acceleration = new Point(0, 8);
			result.OnHitFloor = () =>
			{
				// Landing resumes walking without forcing a turn toward Keen.
				Behavior = CreateWalkBehavior(-1);
				return BehaviorEventResult.Terminate;
			};
			return result;
		}

		private void Shoot()
		{
			// Must come before the spark: the shoot behavior turns toward Keen, and the spark's
			// direction and offset are read from it.
			Behavior = CreateShootBehavior();

			PlaySound("data/sound/shockshund_bark.ogg");

			new ShockshundSparkEntity(ViewManager, View, Math.Sign(Behavior.AnimationDirection.X))
			{
				InternalPosition = InternalPosition + new Point(
					SPARK_OFFSET.X * Math.Sign(Behavior.AnimationDirection.X),
					SPARK_OFFSET.Y)
			}.SetParent(Parent, true, false);
		}

		private IdleBehavior CreateShootBehavior()
		{
			IdleBehavior result = new IdleBehavior(this, ANIMATION_SHOOT, 2);
			int direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;
			result.SetAnimationDirection(new Point(direction, 0));
			result.OnAnimationEnd = () =>
			{
				// After the shot, the walk always faces Keen.
				Behavior = CreateWalkBehavior(1);
				return BehaviorEventResult.Terminate;
			};
			return result;
		}

		protected override BaseBehavior GetPostStunBehavior()
		{
			return CreateStandBehavior();
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			if (!Stunned && IsCollidingWith(Keen))
				Keen.Die(KeenDeathForceLevel.None);

			if (!Stunned && DestroyAllCollidingKeenShots(true))
				Stun(Difficulty == GameDifficulty.Hard ? REVIVE_TIME : 0);

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
