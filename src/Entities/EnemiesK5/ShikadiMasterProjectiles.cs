/*
 * Defines two projectiles for the Shikadi Master. The air spark lives for EXIST_TIME updates,
 * kills Keen on contact and absorbs his shots. The ball charges in place, then steers toward a
 * point above Keen, re-aiming on a timer or on arrival. It detonates when Keen comes near, when
 * tracking runs too long, on contact, or when shot. A detonation fans out six or thirteen statics
 * depending on its kind, then plays a vanishing animation and removes the ball.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK5 {
	// Shikadi Master (Air) Spark
	// Standard air sparks, but they persist longer
	// and can destroy both Keen and Keen's shots
	internal class ShikadiMasterAirSparkEntity : BaseEntity {
		private const string ANIMATION_SPARK = "AirSpark";

		private const int EXIST_TIME = 24;

		public override bool ApplyClipping => false;

		public override bool SuspendWhenOutsideView => false;

		public ShikadiMasterAirSparkEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shikadi_master_projectiles.txt") {
			Behavior = new IdleBehavior(this, ANIMATION_SPARK, 0);
			Behavior.TimerDuration = EXIST_TIME;
			Behavior.OnTimer = () => {
				Remove = true;
				return BehaviorEventResult.Terminate;
			};
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
			// Contact kills Keen for the whole of the spark's life.
			if (IsCollidingWith(Keen)) {
				Keen.Die(KeenDeathForceLevel.None);
			}
			// Where is deferred, so Any and the foreach each run the filter over Parent.Children.
			// The hit sound plays once however many shots are caught.
			var shots = Parent.Children.Where(
				(c) => {
					ShotEntity e = c as ShotEntity;
					return (e != null && !e.IsDisappearing && e.Origin == ShotOrigin.Keen && this.IsCollidingWith(e));
				}
			).Cast<ShotEntity>();
			if (shots.Any()) {
				PlaySound("data/sound/shot_hit.ogg");
				foreach (var shot in shots) {
					shot.Destroy(false);
				}
			}
			return base.CheckCollisions(isFinalCheck);
		}
	}

	// Shikadi Master (Electric) Ball
	// Floats around a bit before detonating; can be destroyed by Keen shots
	// Two types of detonation: small pattern or large pattern
	// Also can detonate upon contact
	internal class ShikadiMasterBallEntity : BaseEntity {
		private const string ANIMATION_BALL = "Ball";
		private const string ANIMATION_DISAPPEAR = "SparkDisappear";

		public const int CHARGE_TIME = 45;
		private const int OVERHEAD_TARGET = 72 * 64;
		private const int SPEED = 72;
		private const int RETARGET_FREQUENCY = 75;
		private const int OVERHEAD_TARGET_VARIANCE = 12 * 64;
		private const int DETONATE_TOLERANCE_X = 32 * 64;
		private const int DETONATE_TOLERANCE_Y_BELOW = 16 * 64;
		private const int DETONATE_TOLERANCE_Y_ABOVE = 8 * 16 * 64;
		private const int MAX_DETONATE_TIME = 6 * 60;
		private const int DETONATE_WARNING_TIME = 45;

		public override bool SuspendWhenOutsideView => false;

		enum DetonationKind { Delayed, Instant, Strong };

		public ShikadiMasterBallEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shikadi_master_projectiles.txt") {
			Behavior = CreateChargeBehavior();
		}

		// CHARGE
		private IdleBehavior CreateChargeBehavior() {
			// After CHARGE_TIME updates in place, the ball starts tracking.
			return new IdleBehavior(this, ANIMATION_BALL, 0) {
				TimerDuration = CHARGE_TIME,
				OnTimer = () => {
					Behavior = CreateTrackKeenBehavior();
					return BehaviorEventResult.Terminate;
				}
			};
		}

		/// <summary>
		/// Aims OVERHEAD_TARGET above Keen, shifted up or down by up to OVERHEAD_TARGET_VARIANCE.
		/// While that cell is solid and the target is still above Keen, the target steps down. For
		/// example, a Y of 20*64 snaps to ((1+1)*16+8)*64 = 40*64, and from there each further step
		/// adds 16*64.
		/// </summary>
		private Point GetKeenTargetPoint() {
			Point target = Keen.InternalPosition - new Point(0, OVERHEAD_TARGET);
			target.Y += Randomizer.GetRandomValue(-OVERHEAD_TARGET_VARIANCE, OVERHEAD_TARGET_VARIANCE);
			while (target.Y < Keen.InternalPosition.Y) {
				if (SolidityMap[Utils.DivideAlwaysDown(target.X, 64), Utils.DivideAlwaysDown(target.Y, 64)] != TileSolidity.Solid) {
					break;
				}
				if (target.Y % (16 * 64) == 1 * 8 * 64) {
					target.Y += 16 * 64;
				} else {
					target.Y = (((Utils.DivideAlwaysDown(Utils.DivideAlwaysDown(target.Y, 64), 16) + 1) * 16) + 8) * 64;
				}
			}
			return target;
		}

		// TRACK KEEN
		private TargetBehavior CreateTrackKeenBehavior() {
			return new TargetBehavior(this, ANIMATION_BALL, 0) {
				Speed = SPEED,
				Target = GetKeenTargetPoint(),
				TimerDuration = RETARGET_FREQUENCY,
				OnTimer = this.HandleTrackReachTarget,
				OnReachTarget = this.HandleTrackReachTarget,
				OnUpdate = this.HandleTrackUpdate
			};
		}

		private BehaviorEventResult HandleTrackUpdate() {
			// Retargets edit this same TargetBehavior rather than replacing it, so UpdatesRun caps
			// the total tracking time at MAX_DETONATE_TIME.
			if (Behavior.UpdatesRun >= MAX_DETONATE_TIME) {
				Detonate(DetonationKind.Delayed);
				return BehaviorEventResult.Terminate;
			}
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleTrackReachTarget() {
			// Runs on both the retarget timer and arrival. Keen counts as near when he is within
			// DETONATE_TOLERANCE_X sideways, up to DETONATE_TOLERANCE_Y_BELOW above the ball and
			// up to DETONATE_TOLERANCE_Y_ABOVE below it. Otherwise a fresh target is picked and
			// the timer is re-armed.
			Point diff = Keen.InternalPosition - InternalPosition;
			if (Math.Abs(diff.X) <= DETONATE_TOLERANCE_X && diff.Y <= DETONATE_TOLERANCE_Y_ABOVE && diff.Y >= -DETONATE_TOLERANCE_Y_BELOW) {
				Detonate(DetonationKind.Delayed);
				return BehaviorEventResult.Terminate;
			}
			((TargetBehavior)Behavior).Target = GetKeenTargetPoint();
			Behavior.TimerDuration = RETARGET_FREQUENCY;
			return BehaviorEventResult.Terminate;
		}

		private void Detonate(DetonationKind kind) {
			// The ball stops but keeps its animation, so contact and shots still act during the
			// wait. Instant and strong kinds fire after a one-update timer.
			Behavior = new IdleBehavior(this, ANIMATION_BALL, 0);
			Behavior.TimerDuration = (kind == DetonationKind.Delayed) ? DETONATE_WARNING_TIME : 1;
			Behavior.OnTimer = () => {
				return HandleDetonateTimer(kind == DetonationKind.Strong);
			};
		}

		private BehaviorEventResult HandleDetonateTimer(bool strong) {
			// Offsets run from -5 to 5 in steps of 2, giving six statics, or from -6 to 6 in steps
			// of 1, giving thirteen. Each static spawns at the ball's X, half its collision height
			// times 64 above InternalPosition.
			int maxOffset = (strong ? 6 : 5);
			int offset = -maxOffset;
			while (offset <= maxOffset) {
				(new ShikadiMasterStaticEntity(ViewManager, View, offset) { InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - ((CollisionRectangle.Height * 64) / 2)) }).SetParent(Parent);
				offset += strong ? 1 : 2;
			}
			// Removal waits for the disappear animation to finish.
			Behavior = new IdleBehavior(this, ANIMATION_DISAPPEAR, 0);
			Behavior.OnAnimationEnd = () => {
				Remove = true;
				return BehaviorEventResult.Terminate;
			};
			ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_spark.ogg", 0, 1.0f);
			ViewManager.AudioManager.Sound.PlaySound("data/sound/shelley_explode.ogg", 0, 1.0f);
			return BehaviorEventResult.Terminate;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
			if (Behavior.BaseAnimationName == ANIMATION_BALL) {
				// Contact counts from charging until the detonation fires, while the ball
				// animation shows.
				if (IsCollidingWith(Keen)) {
					Detonate(DetonationKind.Instant);
					Keen.Die(KeenDeathForceLevel.None);
				}
			}
			var shots = Parent.Children.Where(
				(c) => {
					ShotEntity e = c as ShotEntity;
					return (e != null && !e.IsDisappearing && e.Origin == ShotOrigin.Keen && this.IsCollidingWith(e));
				}
			).Cast<ShotEntity>();
			if (shots.Any()) {
				PlaySound("data/sound/shot_hit.ogg");
				foreach (var shot in shots) {
					shot.Destroy(false);
				}
				// A shot turns the ball into the strong pattern, and repeat hits during the wait
				// simply rebuild the one-update timer; once it disappears, a shot is only absorbed.
				if (Behavior.BaseAnimationName == ANIMATION_BALL)
					Detonate(DetonationKind.Strong);
			}
			return base.CheckCollisions(isFinalCheck);
		}
	}
}
