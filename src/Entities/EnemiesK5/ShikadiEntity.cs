/*
 * Cycles a pole-sparking enemy through stand, walk and spark behaviors. Walking usually heads
 * toward Keen. On each update it probes a point ahead for a pole tile, where it may start the
 * attack, and _SparkedPole stops the same pole from firing twice in a row. The spark behavior
 * re-arms its own timer, first spawning sparks and then returning to a walk. Contact kills Keen,
 * and a shot stuns the Shikadi, after which GetPostStunBehavior restarts it standing.
 */
using Microsoft.Xna.Framework;
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK5 {
	// Shikadi (Standard)
	// Stands and walks, directs itself towards Keen, and occasionally
	// attacks by sending out a spark along a pole it has reached
	internal class ShikadiEntity : GameEnemy {
		private const string ANIMATION_STAND = "Stand";
		private const string ANIMATION_WALK = "Walk";
		private const string ANIMATION_SHOCK = "Shock";

		private const int STAND_TIME = 30;
		private const int WALK_AWAY_FROM_KEEN_CHANCE = 3; // 1/3
		private const int MIN_WALK_TIME = 45;
		private const int MAX_WALK_TIME = 135;
		private const int WALK_SPEED = 56;
		private const int SPARK_CHANCE = 3; // 1/3
		private const int SPARK_DELAY = 9;
		private const int SPARK_HOLD_TIME = 21;
		private static readonly Point SPARK_OFFSET = new Point(1 * 8, -3 * 8 - 1);
		private const int REVIVE_TIME = 480;

		/// <summary>
		/// Set on sparking and cleared only when an aligned probe finds no pole.
		/// </summary>
		private bool _SparkedPole = false;

		public override Point? StunStarsOffset => new Point(64, -26 * 64);

		public ShikadiEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shikadi.txt") {
			Behavior = CreateStandBehavior();
		}

		/// <summary>
		/// Any stun ends in the stand state.
		/// </summary>
		protected override BaseBehavior GetPostStunBehavior() {
			return CreateStandBehavior();
		}

		// STAND
		private IdleBehavior CreateStandBehavior() {
			return new IdleBehavior(this, ANIMATION_STAND, 0) {
				TimerDuration = STAND_TIME,
				OnTimer = () => {
					Behavior = CreateWalkBehavior();
					return BehaviorEventResult.Terminate;
				}
			};
		}

		// WALK
		private WalkBehavior CreateWalkBehavior(int direction = 0) {
			WalkBehavior behavior = new WalkBehavior(this, ANIMATION_WALK, true);
			int targetDirection;
			// Direction 0 means toward Keen, or +1 when they are level in X. In either case a
			// one-in-three roll reverses the direction.
			if (direction == 0) {
				targetDirection = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
			} else {
				targetDirection = Math.Sign(direction);
			}
			if (targetDirection == 0) {
				targetDirection = 1;
			}
			behavior.Momentum = (WALK_SPEED * (Randomizer.GetOneInXChance(WALK_AWAY_FROM_KEEN_CHANCE) ? -targetDirection : targetDirection));
			behavior.OnUpdate = this.HandleWalkUpdate;
			// Walk length is random between MIN_WALK_TIME and MAX_WALK_TIME, and then it stands
			// again.
			behavior.TimerDuration = Randomizer.GetRandomValue(MIN_WALK_TIME, MAX_WALK_TIME);
			behavior.OnTimer = () => {
				Behavior = CreateStandBehavior();
				return BehaviorEventResult.Terminate;
			};
			return behavior;
		}

		private BehaviorEventResult HandleWalkUpdate() {
			if (Behavior.UpdatesRun > 0) {
				// The probe is SPARK_OFFSET mirrored to the walk direction. The tile is checked
				// only when the probe's X is 8 mod 16, so X = 40 is checked but 41 is not.
				Point checkPosition = AbsolutePosition + new Point(SPARK_OFFSET.X * Math.Sign(((WalkBehavior)Behavior).Momentum), SPARK_OFFSET.Y);
				if (Utils.ModuloPositive(checkPosition.X, 16) == 8) {
					if (((GameplayView)View).Level.Layers[1].GetTileInfoAtPixel(checkPosition.X, checkPosition.Y).Special == TileSpecial.Pole) {
						if (!_SparkedPole && Randomizer.GetOneInXChance(SPARK_CHANCE)) {
							_SparkedPole = true;
							Behavior = CreateSparkBehavior();
							PlaySound("data/sound/shikadi_spark.ogg");
							return BehaviorEventResult.Terminate;
						}
					} else if (_SparkedPole) {
						_SparkedPole = false;
					}
				}
			}
			return BehaviorEventResult.Continue;
		}

		// SPARK
		private IdleBehavior CreateSparkBehavior() {
			// Holds the shock animation in the facing it walked with, and the first timer fires
			// after SPARK_DELAY.
			IdleBehavior behavior = new IdleBehavior(this, ANIMATION_SHOCK, 2);
			behavior.SetAnimationDirection(Behavior.AnimationDirection);
			behavior.TimerDuration = SPARK_DELAY;
			behavior.OnTimer = this.HandleSparkSpawnTimer;
			return behavior;
		}

		private BehaviorEventResult HandleSparkSpawnTimer() {
			PlaySound("data/sound/shikadi_spark.ogg");
			// Re-arming the same behavior makes the release fire 9 + 12 = 21 updates after the
			// attack began.
			Behavior.TimerDuration = SPARK_HOLD_TIME - SPARK_DELAY;
			Behavior.OnTimer = this.HandleSparkReleaseTimer;
			bool spawnPositive = true;
			bool spawnNegative = true;
			// On Easy only one spark spawns. If the SolidityMap entry 32 below the probe is solid,
			// only the -1 spark spawns; otherwise a coin flip picks one.
			if (Difficulty == UserData.GameDifficulty.Easy) {
				Point checkPosition = Position + new Point(SPARK_OFFSET.X * Math.Sign(Behavior.AnimationDirection.X), SPARK_OFFSET.Y);
				if (SolidityMap[checkPosition.X, checkPosition.Y + 32] == TileSolidity.Solid) {
					spawnNegative = false;
				} else if (Randomizer.GetHalfChance()) {
					spawnNegative = false;
				} else {
					spawnPositive = false;
				}
			}
			if (spawnPositive) {
				(new ShikadiSparkEntity(ViewManager, View, -1) { Position = Position + new Point(SPARK_OFFSET.X * Math.Sign(Behavior.AnimationDirection.X), SPARK_OFFSET.Y) }).SetParent(Parent);
			}
			if (spawnNegative) {
				(new ShikadiSparkEntity(ViewManager, View, 1) { Position = Position + new Point(SPARK_OFFSET.X * Math.Sign(Behavior.AnimationDirection.X), SPARK_OFFSET.Y) }).SetParent(Parent);
			}
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleSparkReleaseTimer() {
			// Resumes walking the way it faced, though the one-in-three reversal still applies,
			// and a zero facing sends it toward Keen.
			Behavior = CreateWalkBehavior(Behavior.AnimationDirection.X);
			return BehaviorEventResult.Terminate;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
			// While stunned it neither hurts Keen nor reacts to shots, and a hit stuns it for
			// REVIVE_TIME.
			if (!Stunned) {
				if (IsCollidingWith(Keen)) {
					Keen.Die(KeenDeathForceLevel.None);
				}
				if (DestroyAllCollidingKeenShots()) {
					Stun(REVIVE_TIME);
				}
			}
			return base.CheckCollisions(isFinalCheck);
		}
	}
}
