/*
 * Implements a ledge-watching enemy as a chain of behaviors, each handler replacing the current
 * one with the next: walk until a gap, stand and poll for Keen below, jump toward him, then
 * explode into five fragments. Facing carries over because the walk, stand and jump factories read
 * the current Behavior before it is replaced. CheckCollisions keys its rules off the animation
 * name. The walk and stand states share the walk animation and push Keen aside, while the jump and
 * the explosion kill him on contact. Each fragment is deadly only until it lands.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK5 {
	// Shelley (Standard)
	// Walks back and forth, stopping at ledges to look for Keen
	// within a set distance below, in which case it jumps once
	// and explodes on impact
	internal class ShelleyEntity : GameEnemy {
		private const string ANIMATION_WALK = "Walk";
		private const string ANIMATION_JUMP = "Jump";
		private const string ANIMATION_EXPLODE = "Explode";

		private const int STAND_FRAME = 1;
		private const int WALK_SPEED = 56;
		private const int STAND_MINIMUM_TIME_BEFORE_WALKING = 60;
		private const int STAND_CHECK_FREQUENCY = 20;
		private const int STAND_END_CHANCE = 3; // 1/3
		private const int KEEN_X_CHECK_DISTANCE = 10 * 8 * 64; // ten tiles
		private const int KEEN_Y_CHECK_MIN_DISTANCE = 3 * 8 * 64; // three tiles
		private const int KEEN_Y_CHECK_MAX_DISTANCE = 14 * 8 * 64; // fourteen tiles
		private const int JUMP_SPEED_X = 72;
		private const int JUMP_SPEED_Y = WALK_SPEED * 2;

		public ShelleyEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shelley.txt") {
			Behavior = CreateWalkBehavior();
		}

		private WalkBehavior CreateWalkBehavior() {
			WalkBehavior behavior = new WalkBehavior(this, ANIMATION_WALK, true);
			// In the constructor Behavior is still null, so the first walk picks a random
			// direction, as does any walk that starts from a zero facing.
			int direction = (Behavior == null) ? 0 : Math.Sign(Behavior.AnimationDirection.X);
			if (direction == 0) {
				direction = Randomizer.GetRandomSign();
			}
			behavior.Momentum = direction * WALK_SPEED;
			behavior.OnEncounterGap = this.HandleWalkEncounterGap;
			return behavior;
		}

		/// <summary>
		/// The gap size is unused, and any gap ends the walk.
		/// </summary>
		private BehaviorEventResult HandleWalkEncounterGap(int gap) {
			Behavior = CreateStandBehavior();
			return BehaviorEventResult.Terminate;
		}

		private IdleBehavior CreateStandBehavior() {
			IdleBehavior behavior = new IdleBehavior(this, ANIMATION_WALK, 2);
			behavior.SetAnimationDirection(Behavior.AnimationDirection);
			// Standing reuses the walk animation frozen on one frame, so CheckCollisions treats it
			// the same as walking.
			behavior.SetFrameIndex(STAND_FRAME);
			behavior.TimerDuration = STAND_CHECK_FREQUENCY;
			behavior.OnTimer = this.HandleStandTimer;
			return behavior;
		}

		private BehaviorEventResult HandleStandTimer() {
			IdleBehavior behavior = (IdleBehavior)Behavior;
			Point diff = Keen.InternalPosition - InternalPosition;
			// Keen must be on the side the Shelley faces, and equal X never matches. He must also
			// be three to fourteen tiles below, with Y growing downward. For example, when it
			// faces left and Keen is five tiles left and six tiles below, all four checks pass.
			if (Math.Sign(diff.X) == Math.Sign(behavior.AnimationDirection.X)
				&& Math.Abs(diff.X) <= KEEN_X_CHECK_DISTANCE
				&& diff.Y >= KEEN_Y_CHECK_MIN_DISTANCE
				&& diff.Y <= KEEN_Y_CHECK_MAX_DISTANCE) {
				Behavior = CreateJumpBehavior();
				return BehaviorEventResult.Terminate;
			}
			// Once the minimum stand time is reached, each poll has a one-in-three chance to turn
			// around and walk. The facing is flipped before CreateWalkBehavior reads it.
			if (behavior.UpdatesRun >= STAND_MINIMUM_TIME_BEFORE_WALKING
				&& Randomizer.GetOneInXChance(STAND_END_CHANCE)) {
				behavior.SetAnimationDirection(new Point(behavior.AnimationDirection.X * -1, behavior.AnimationDirection.Y));
				Behavior = CreateWalkBehavior();
				return BehaviorEventResult.Terminate;
			}
			behavior.TimerDuration = STAND_CHECK_FREQUENCY;
			return BehaviorEventResult.Continue;
		}

		private MomentumBehavior CreateJumpBehavior() {
			// The upward speed of 112 loses 8 per acceleration step, so it reaches zero after 14
			// steps. Landing anywhere explodes.
			return new MomentumBehavior(this, ANIMATION_JUMP, 8) {
				HorizontalTolerance = AxisTolerance.Fallback,
				VerticalTolerance = AxisTolerance.Fallback,
				Momentum = new Point(JUMP_SPEED_X * Math.Sign(Behavior.AnimationDirection.X), -JUMP_SPEED_Y),
				Acceleration = new Point(0, 8),
				OnHitFloor = this.HandleJumpHitFloor,
				PlatformHandling = true
			};
		}

		private BehaviorEventResult HandleJumpHitFloor() {
			Explode();
			return BehaviorEventResult.Terminate;
		}

		private void Explode() {
			// Setting the explode behavior first makes CheckCollisions skip its shot check, so one
			// update cannot explode twice.
			Behavior = CreateExplodeBehavior();
			PlaySound("data/sound/shelley_explode.ogg");
			for (int i = -2; i <= 2; i++) {
				(new ShelleyShrapnelEntity(ViewManager, View, i) { InternalPosition = InternalPosition }).SetParent(Parent);
			}
		}

		private IdleBehavior CreateExplodeBehavior() {
			return new IdleBehavior(this, ANIMATION_EXPLODE, 0) {
				OnAnimationEnd = () => {
					Remove = true;
					return BehaviorEventResult.Terminate;
				}
			};
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
			if (Behavior.BaseAnimationName == ANIMATION_WALK) {
				// Keen is pushed in steps of 64 away from the single edge the Shelley overlaps,
				// until the overlap clears or that side is obstructed. When both of his edges are
				// overlapped, he is not pushed at all.
				if (Keen.ApplyClipping
					&& !(AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left))
						&& AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right)))) {
					while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left))
						&& !Keen.IsObstructed(EntityHitboxEdge.Right)) {
						Keen.InternalPosition = new Point(Keen.InternalPosition.X + 64, Keen.InternalPosition.Y);
					}
					while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right))
						&& !Keen.IsObstructed(EntityHitboxEdge.Left)) {
						Keen.InternalPosition = new Point(Keen.InternalPosition.X - 64, Keen.InternalPosition.Y);
					}
				}
			} else if (IsCollidingWith(Keen)) {
				// A jump that touches a living Keen also explodes, and the explosion itself still
				// kills him on contact.
				if (Behavior.BaseAnimationName == ANIMATION_JUMP && !Keen.IsDying) {
					Explode();
				}
				Keen.Die(KeenDeathForceLevel.None);
			}
			if (Behavior.BaseAnimationName != ANIMATION_EXPLODE && DestroyAllCollidingKeenShots()) {
				Explode();
				return BehaviorEventResult.Terminate;
			}
			return base.CheckCollisions(isFinalCheck);
		}
	}

	/// <summary>
	/// Index 0 falls straight down as debris, and the other four fly outward.
	/// </summary>
	internal class ShelleyShrapnelEntity : BaseEntity {
		private const string ANIMATION_DEBRIS = "Debris";
		private const string ANIMATION_SHRAPNEL = "Shrapnel";

		private const int MAX_SPEED_X = 18 * 8;
		private const int MAX_SPEED_Y = 22 * 8;
		public const int INDEX_CAP = 2;

		public override bool SuspendWhenOutsideView => false;

		public ShelleyShrapnelEntity(ViewManager viewManager, BaseView view, int index) : base(viewManager, view, "data/sprites/shelley_remains.txt") {
			MomentumBehavior behavior = new MomentumBehavior(this, (index == 0) ? ANIMATION_DEBRIS : ANIMATION_SHRAPNEL);
			if (index == 0) {
				behavior.Momentum = new Point(0, 11 * 8);
			} else {
				// Index 2 gives (144*2/2, -176*3/5) = (144, -105), and index 1 gives (72, -140).
				// Negative indices mirror X, so the outer pieces fly wider and lower.
				behavior.Momentum = new Point((MAX_SPEED_X * index) / INDEX_CAP, (-MAX_SPEED_Y * (5 - Math.Abs(index))) / 5);
			}
			behavior.Acceleration.Y = 8;
			behavior.OnHitFloor = () => {
				behavior.Momentum = new Point(0, 0);
				behavior.Acceleration = new Point(0, 0);
				return BehaviorEventResult.Terminate;
			};
			Behavior = behavior;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
			// Landing zeroes the momentum, after which the fragment is harmless.
			if (((MomentumBehavior)Behavior).Momentum != new Point(0, 0) && IsCollidingWith(Keen)) {
				Keen.Die(KeenDeathForceLevel.None);
			}
			return base.CheckCollisions(isFinalCheck);
		}
	}
}
