/*
 * Runs the player character both on the world map and inside levels as a state machine built from
 * behavior objects. Each state is an IdleBehavior, WalkBehavior, MomentumBehavior or
 * TargetBehavior made by a Create method. Its callbacks (OnUpdate, OnTimer, OnHitFloor, OnNoGround
 * and others) read the mapped input and assign the next state to Behavior. DoUpdate wraps
 * base.DoUpdate with per-update bookkeeping: jump buffering, the death-hit suspension window,
 * cheats, camera offset decay, level-exit bounds and invincibility flashing. Private fields such
 * as _JumpQueued, _ScrollTargetOffset, _LastValidDirection, _IdleActions and _AirShotFired carry
 * state from one behavior to the next. Public methods (Die, Stun, EnterDoor, FlipSwitch, PlaceGem,
 * OpenDoor, EnterWater, ExitWater, RideFoot) let other code force a state, and IsObstructed adds
 * water surfaces, rideable entities and fuses to base collision.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Debugging;
using GalaxyReimagined.Entities.EnemiesK4;
using GalaxyReimagined.Entities.EnemiesK5;
using GalaxyReimagined.Entities.EnemiesK6;
using GalaxyReimagined.Entities.Map;
using GalaxyReimagined.Input;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Entities.Game
{
	/// <summary>
	/// IsMapKeen is fixed at construction and selects which state set the entity uses: map stand,
	/// wave, walk and foot riding, or the level set. Most state queries below are derived from
	/// Behavior's animation name, so changing an animation constant changes which states count as
	/// dying, climbing, swimming or pogoing.
	/// </summary>
	internal class KeenEntity : BaseEntity
	{
		/// <summary>
		/// Every key test in this class goes through the view manager's mapped input, so bindings
		/// are resolved there and not here.
		/// </summary>
		private GalaxyReimagined.Input.MappedInput MappedInput => ViewManager.MappedInput;

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the front-entities boost applies when (dying with
		/// no lives left) or riding the map foot. PRIORITY_EXTRA_KEEN is added in every case.
		/// </summary>
		protected override int RenderPriority => (IsDying && Lives <= 0 || IsRidingFoot ? Constants.PRIORITY_TO_FRONT_ENTITIES : 0) + Constants.PRIORITY_EXTRA_KEEN;

		public override Color? MinimapColor => MinimapView.KEEN_COLOR;

		public override int MinimapPriority => 5;

		/// <summary>
		/// Only the standing, walking and looking animations qualify, matched on BaseAnimationName,
		/// and never while a die animation plays.
		/// </summary>
		public bool MayPlaceGem => new string[] { ANIMATION_STAND, ANIMATION_WALK, ANIMATION_LOOK_UP, ANIMATION_LOOK_DOWN }.Contains(Behavior.BaseAnimationName) && !IsDying;

		/// <summary>
		/// A die-while-swimming animation still counts as swimming. Die uses this to record
		/// _SwimAfterRecover, so Keen resumes swimming after the hit.
		/// </summary>
		public bool IsSwimming => new string[] { ANIMATION_SWIM, ANIMATION_DIE_SWIMMING }.Contains(Behavior.BaseAnimationName);

		/// <summary>
		/// Exposes a copy of the offset. Only this class writes it, through DoUpdate, the look and
		/// climb handlers, pogo shifts and Stun.
		/// </summary>
		public Point ScrollTargetOffset => _ScrollTargetOffset;

		/// <summary>
		/// Returns false for the map entity on its first behavior update, while riding the foot, on
		/// a pole (climbing, descending or shooting), while hanging or hoisting, during the door
		/// animation and during a final death with no lives left. Every other state returns true.
		/// </summary>
		public override bool ApplyClipping
		{
			get
			{
				string baseAnimationName = Behavior.BaseAnimationName;

				if (IsMapKeen && Behavior.UpdatesRun == 1)
				{
					return false;
				}

				if (baseAnimationName == ANIMATION_MAP_RIDE_FOOT)
				{
					return false;
				}

				if (baseAnimationName == ANIMATION_CLIMB || baseAnimationName == ANIMATION_DESCEND || baseAnimationName == ANIMATION_CLIMB_SHOOT)
				{
					return false;
				}

				if (baseAnimationName == ANIMATION_HANG || baseAnimationName == ANIMATION_HOIST)
				{
					return false;
				}

				if (baseAnimationName == ANIMATION_ENTER_DOOR)
				{
					return false;
				}

				if (IsDying && Lives <= 0)
				{
					return false;
				}

				return true;
			}
		}

		public override bool SuspendWhenOutsideView => false;

		/// <summary>
		/// Facing comes from the last character of the full animation name: 'L' gives -1 and 'R'
		/// gives 1. Any other ending, such as "ShootJumpingU" from CreateShootBehaviorFromAir, or a
		/// null Behavior, falls back to _LastValidDirection, which DoUpdate refreshes from this
		/// property every update.
		/// </summary>
		public int Direction
		{
			get
			{
				if (Behavior == null)
				{
					return _LastValidDirection;
				}

				string animName = Behavior.AnimationName;
				char c = animName[animName.Length - 1];

				switch (c)
				{
					case 'L':
						return -1;

					case 'R':
						return 1;

					default:
						return _LastValidDirection;
				}
			}
		}

		public bool IsPogoing => Behavior.BaseAnimationName == ANIMATION_POGO;

		public bool IsClimbing => Behavior.BaseAnimationName == ANIMATION_CLIMB || Behavior.BaseAnimationName == ANIMATION_CLIMB_SHOOT || Behavior.BaseAnimationName == ANIMATION_DESCEND;

		/// <summary>
		/// This compares the full AnimationName, not the base name, against the two exact names
		/// that CreateDieBehavior uses.
		/// </summary>
		public bool IsDying
		{
			get
			{
				switch (Behavior.AnimationName)
				{
					case ANIMATION_DIE:
					case ANIMATION_DIE_SWIMMING:
						return true;

					default:
						return false;
				}
			}
		}

		public bool IsInteractingWithDoor => Behavior.BaseAnimationName == ANIMATION_ENTER_DOOR;

		public bool IsRidingFoot => Behavior.BaseAnimationName == ANIMATION_MAP_RIDE_FOOT;

		/// <summary>
		/// Interaction needs the look-up state and Up still held in the same update, so a look-up
		/// left over from the idle cycle does not qualify on its own.
		/// </summary>
		public bool MayInteract => Behavior.BaseAnimationName == ANIMATION_LOOK_UP && MappedInput.IsDown(KeyFunctions.Up);

		/// <summary>
		/// The sprite file is chosen by the static GetSpriteFilename because it must be known
		/// before the base constructor runs. Map state always starts facing right; level state
		/// starts standing or swimming, facing left or right, as the creation state says.
		/// </summary>
		public KeenEntity(KeenCreationState state, ViewManager viewManager, BaseView view, Tilemap tilemap) : base(viewManager, view, GetSpriteFilename(state))
		{
			_Tilemap = tilemap;

			if (state == KeenCreationState.Map)
			{
				_LastValidDirection = 1;
				Behavior = CreateMapStandBehavior();
				IsMapKeen = true;
			}
			else
			{
				_LastValidDirection = (state == KeenCreationState.NormalLeft || state == KeenCreationState.SwimmingLeft) ? -1 : 1;
				Behavior = (state == KeenCreationState.NormalLeft || state == KeenCreationState.NormalRight) ? CreateStandBehavior() : CreateSwimBehavior();
			}

			// Equipment comes from the combined save data. StunnerAmmo -1 marks "no stunner":
			// every shoot check tests StunnerAmmo >= 0, and 0 means the stunner is owned but
			// empty, which makes CreateShotEntity click.
			LevelSaveData saveData = viewManager.SaveData.GetCombinedData();
			HasPogo = saveData.Pogo;
			StunnerAmmo = saveData.Stunner ? INITIAL_STUNNER_AMMO : -1;
			HasWetsuit = saveData.Wetsuit;
			HasGrapplingHook = saveData.GrapplingHook;
			HasRadarChip = saveData.RadarChip;

			// How many lives are gained by the difficulty setting?
			int difficultyFactor;
			// Easy gives +1, Hard gives -1, and Normal or any other value gives 0. The same factor
			// is applied to lives and to stunner ammo below.
			switch (Difficulty)
			{
				case GameDifficulty.Easy:
					difficultyFactor = 1;
					break;

				case GameDifficulty.Normal:
					difficultyFactor = 0;
					break;

				case GameDifficulty.Hard:
					difficultyFactor = -1;
					break;

				default:
					difficultyFactor = 0;
					break;
			}

			// Lives starts at INITIAL_LIVES (5) from its field initializer. The unlock replaces
			// the difficulty adjustment and does not stack with it: Hard without the unlock gives
			// 4, Easy gives 6, and with the unlock every difficulty gives 9.
			if (ViewManager.SaveData.Events[Constants.UNLOCK_EXTRA_LIVES_EVENT])
			{
				Lives += EXTRA_LIVES_UPGRADE;
			}
			else
			{
				Lives += difficultyFactor;
			}

			// Ammo is adjusted only when the stunner is owned, so -1 stays -1. Normal gives 5,
			// Hard 4, Easy 6, and the unlock gives 9.
			if (StunnerAmmo >= 0)
			{
				if (ViewManager.SaveData.Events[Constants.UNLOCK_EXTRA_SHOTS_EVENT])
				{
					StunnerAmmo += EXTRA_AMMO_UPGRADE;
				}
				else
				{
					StunnerAmmo += difficultyFactor;
				}
			}
		}

		private static string GetSpriteFilename(KeenCreationState state)
		{
			if (state == KeenCreationState.Map)
			{
				return "data/sprites/keen_map.txt";
			}
			else
			{
				return "data/sprites/keen.txt";
			}
		}

		/// <summary>
		/// Returns -1, 0 or +1. Holding both Left and Right cancels out to 0, which the handlers
		/// treat as no input.
		/// </summary>
		private int GetInputHorizontalDirection()
		{
			int direction = 0;

			if (MappedInput.IsDown(KeyFunctions.Left))
			{
				direction--;
			}

			if (MappedInput.IsDown(KeyFunctions.Right))
			{
				direction++;
			}

			return direction;
		}

		/// <summary>
		/// Up is negative, matching screen Y growing downward. Holding both keys gives 0.
		/// </summary>
		private int GetInputVerticalDirection()
		{
			int direction = 0;

			if (MappedInput.IsDown(KeyFunctions.Up))
			{
				direction--;
			}

			if (MappedInput.IsDown(KeyFunctions.Down))
			{
				direction++;
			}

			return direction;
		}

		/// <summary>
		/// This bookkeeping runs before base.DoUpdate, so values set here are what the behavior
		/// callbacks see during this update.
		/// </summary>
		protected override void DoUpdate()
		{
			// _SuspendDeathInflictionTime is a window in which Die will not take another life. It
			// is zeroed whenever Keen is alive. While dying, any death attempt in the previous
			// cycle refills it to 5, otherwise it counts down. Continuous contact with a hazard
			// therefore costs one life, and a second life is lost only after 5 updates with no
			// attempt.
			if (!IsDying)
			{
				_SuspendDeathInflictionTime = 0;
			}
			else if (_AttemptedDeathLastCycle)
			{
				_SuspendDeathInflictionTime = DEATH_SUSPEND_TIME;
			}
			else if (_SuspendDeathInflictionTime > 0)
			{
				_SuspendDeathInflictionTime--;
			}

			// The flag is consumed here and set again by any Die call between now and the next
			// update, including those from CheckForDeadlyTiles below.
			_AttemptedDeathLastCycle = false;

			// Jump buffer: a press sets 6 updates. The counter drops while Jump stays held and
			// clears the moment it is released. The stand and walk handlers honor _JumpQueued > 0,
			// so a press up to about 6 updates before landing still jumps on touchdown if the key
			// is held.
			if (_JumpQueued > 0)
			{
				if (!MappedInput.IsDown(KeyFunctions.Jump))
				{
					_JumpQueued = 0;
				}
				else
				{
					_JumpQueued--;
				}
			}

			// This is set after the decrement above, so a fresh press keeps the full 6 for this
			// update. Map and swimming states are excluded; swimming uses Jump for bursts.
			if (!IsMapKeen && !IsSwimming && MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed)
			{
				_JumpQueued = JUMP_QUEUE_TIME;
			}

			// Deadly tiles are checked after the behavior has moved Keen, so the test uses this
			// update's position.
			base.DoUpdate();
			CheckForDeadlyTiles();

			// Lives are pinned at 9 except during a death with no lives left, which must not be
			// undone.
			if (Cheats.LifeCheat)
			{
				if (!Keen.IsDying || Keen.Lives > 0) // If we are dying, don't allow the life cheat to resurrect Keen.
				{
					Keen.Lives = 9;
				}
			}

			// Ammo is pinned at 9 only if the stunner is owned; -1 stays -1.
			if (Cheats.AmmoCheat)
			{
				if (StunnerAmmo >= 0)
				{
					StunnerAmmo = 9;
				}
			}

			// Stores the current facing so that animations without an L/R suffix keep facing the
			// same way.
			_LastValidDirection = Direction;

			// The map entity has no camera lean. An InstantDie request made on the map is cleared
			// here, so it does not carry into a level.
			if (IsMapKeen)
			{
				_ScrollTargetOffset = new Point(0, 0);

				if (Cheats.InstantDie)
				{
					Cheats.InstantDie = false;
				}
			}
			else
			{
				// While an unstunned ShikadiMasterEntity exists, the stored offset is shifted by
				// BOSS_SCROLL_TARGET_CHANGE (32 × 64 = 2048) before decay and clamp, then shifted
				// back. Decay therefore drives the stored value toward -2048 instead of 0, so the
				// camera target rests above Keen while the boss is active.
				ShikadiMasterEntity shikadiMaster = (ShikadiMasterEntity)Parent.Children.FirstOrDefault(e => e is ShikadiMasterEntity);

				if (shikadiMaster != null && !shikadiMaster.Stunned)
				{
					_ScrollTargetOffset.Y += BOSS_SCROLL_TARGET_CHANGE;
				}

				// The lean decays toward zero by 128 per update and snaps to 0 when closer than
				// that. Example: 300 → 172 → 44 → 0.
				if (Math.Abs(_ScrollTargetOffset.Y) < SCROLL_RESTORE_VERTICAL_SPEED)
				{
					_ScrollTargetOffset.Y = 0;
				}
				else
				{
					_ScrollTargetOffset.Y -= SCROLL_RESTORE_VERTICAL_SPEED * Math.Sign(_ScrollTargetOffset.Y);
				}

				// The lean is limited to ±80 × POSITION_FACTOR. The boss shift is reapplied only
				// after the clamp, so with the boss the stored range becomes [-cap-2048,
				// cap-2048].
				_ScrollTargetOffset.Y = Math.Clamp(ScrollTargetOffset.Y, -SCROLL_VERTICAL_OFFSET_CAP, SCROLL_VERTICAL_OFFSET_CAP);

				if (shikadiMaster != null && !shikadiMaster.Stunned)
				{
					_ScrollTargetOffset.Y -= BOSS_SCROLL_TARGET_CHANGE;
				}

				// Only a living Keen can exit through the edges; a death fall does not complete
				// the level. For a level 40 tiles wide and 30 high, exit triggers at X < 16, X >
				// 624, Y < 32 or Y > 472 pixels.
				if (!IsDying)
				{
					// Leave the level if Keen has passed the outer estimate of the level boundaries
					if (Position.X < 16 || Position.X > (((GameplayView)View).Level.Width - 1) * 16 || Position.Y < 32 || Position.Y > (((GameplayView)View).Level.Height - 1) * 16 + 8)
					{
						((GameplayView)View).CompleteLevel();
					}
				}

				// The cheat flag is cleared before Die runs, so the kill happens once per request.
				if (Cheats.InstantDie)
				{
					Cheats.InstantDie = false;
					Die(KeenDeathForceLevel.InstantKill);
				}
			}

			// Flashing: while InvincibleTime counts down, Keen is hidden when InvincibleTime % 7
			// is 4, 5 or 6 and shown when it is 0 to 3. The cycle is 7 updates long.
			if (!IsDying)
			{
				// The countdown is frozen during the door animation. The door, switch and gem
				// actions set int.MaxValue and reset it to 0 when they finish, and this else
				// branch keeps Keen visible the whole time.
				if (InvincibleTime > 0 && Behavior.BaseAnimationName != ANIMATION_ENTER_DOOR)
				{
					InvincibleTime--;
					Hidden = (InvincibleTime % 7) >= 4;
				}
				else
				{
					Hidden = false;
				}
			}

			// Counts down the window in which GetRidingBaseEntity ignores the entity Keen dropped
			// through.
			if (_IgnoreRideTimer > 0)
			{
				_IgnoreRideTimer--;
			}
		}

		/// <summary>
		/// Direction components are -1, 0 or 1. Horizontal throws get X ±224 and Y -112. Straight
		/// up gets Y -320 and straight down Y 32. Diagonals halve the sums: up-right is (112,
		/// (-320-112)/2 = -216) and down-right is (112, (32-112)/2 = -40).
		/// </summary>
		private void ThrowGrapplingHook(Point direction)
		{
			Point speed;

			if (direction.Y == 0)
			{
				speed.X = Math.Sign(direction.X) * THROW_HOOK_HORIZONTAL_MOMENTUM_X;
				speed.Y = -THROW_HOOK_HORIZONTAL_MOMENTUM_Y;
			}
			else if (direction.X == 0)
			{
				speed.X = 0;
				speed.Y = direction.Y < 0 ? -THROW_HOOK_UP_MOMENTUM_Y : THROW_HOOK_DOWN_MOMENTUM_Y;
			}
			else
			{
				speed.X = Math.Sign(direction.X) * THROW_HOOK_HORIZONTAL_MOMENTUM_X / 2;
				speed.Y = ((direction.Y < 0 ? -THROW_HOOK_UP_MOMENTUM_Y : THROW_HOOK_DOWN_MOMENTUM_Y) - THROW_HOOK_HORIZONTAL_MOMENTUM_Y) / 2;
			}

			// The hook starts at Keen's Position plus a per-direction offset. Only the horizontal
			// offset's X is mirrored by the throw side. The hook joins Keen's parent, so
			// CanGrabPole can later find it among the siblings.
			GrapplingHookEntity grapplingHook = new GrapplingHookEntity(ViewManager, View, speed);
			grapplingHook.Position = Position;

			if (direction.X != 0)
			{
				grapplingHook.Position += new Point(THROW_HOOK_GROUND_HORIZONTAL_OFFSET.X * Math.Sign(direction.X), THROW_HOOK_GROUND_HORIZONTAL_OFFSET.Y);
			}
			else if (direction.Y < 0)
			{
				grapplingHook.Position += THROW_HOOK_GROUND_UP_OFFSET;
			}
			else
			{
				grapplingHook.Position += THROW_HOOK_GROUND_DOWN_OFFSET;
			}

			this.PlaySound("data/sound/throw_hook.ogg");
			grapplingHook.SetParent(Parent);
		}

		/// <summary>
		/// This state has no input, update or timer handlers, so Keen stays standing until other
		/// code assigns a new Behavior. It keeps the previous facing, or faces down (0, 1) when
		/// there is no previous behavior.
		/// </summary>
		public IdleBehavior CreateMapForceStandBehavior()
		{
			var result = new IdleBehavior(this, ANIMATION_MAP_STAND, 8);
			result.SetAnimationDirection((Behavior == null) ? new Point(0, 1) : Behavior.AnimationDirection);
			return result;
		}

		/// <summary>
		/// Map idle loop: any direction input switches to walking. After IDLE_ACTION_TIME (240)
		/// updates Keen waves, and the wave returns here after IDLE_WAVE_DURATION (120), so the
		/// loop repeats.
		/// </summary>
		private IdleBehavior CreateMapStandBehavior()
		{
			var result = new IdleBehavior(this, ANIMATION_MAP_STAND, 8);
			result.SetAnimationDirection((Behavior == null) ? new Point(0, 1) : Behavior.AnimationDirection);
			result.OnUpdate = () => HandleInputMapStand();
			result.OnTimer = () =>
			{
				Behavior = CreateMapWaveBehavior();
				return BehaviorEventResult.Terminate;
			};
			result.TimerDuration = IDLE_ACTION_TIME;
			return result;
		}

		private BehaviorEventResult HandleInputMapStand()
		{
			if (GetInputHorizontalDirection() != 0 || GetInputVerticalDirection() != 0)
			{
				Behavior = CreateMapWalkBehavior();
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}
			else
			{
				return BehaviorEventResult.Continue;
			}
		}

		private IdleBehavior CreateMapWaveBehavior()
		{
			var result = new IdleBehavior(this, ANIMATION_MAP_WAVE, 0);
			// Unlike the stand state, this reads Behavior.AnimationDirection without a null check,
			// so it needs an existing behavior.
			result.SetAnimationDirection(Behavior.AnimationDirection);
			result.OnUpdate = () => HandleInputMapStand();
			result.OnTimer = () =>
			{
				Behavior = CreateMapStandBehavior();
				return BehaviorEventResult.Terminate;
			};
			result.TimerDuration = IDLE_WAVE_DURATION;
			return result;
		}

		/// <summary>
		/// The walk timer calls HandleWalkSound1, which alternates two step sounds every
		/// WALK_SOUND_FREQUENCY (10) updates.
		/// </summary>
		private MomentumBehavior CreateMapWalkBehavior()
		{
			return new MomentumBehavior(this, ANIMATION_MAP_WALK, 8)
			{
				OnUpdate = () => HandleInputMapWalk(),
				OnPostUpdate = () => HandleMapWalkPostUpdate(),

				TimerDuration = WALK_SOUND_FREQUENCY,
				OnTimer = () => HandleWalkSound1(),
			};
		}

		/// <summary>
		/// Momentum is set directly from the input each update, so map walking has no acceleration
		/// and stops as soon as input is released.
		/// </summary>
		private BehaviorEventResult HandleInputMapWalk()
		{
			int horizontalDirection = GetInputHorizontalDirection();
			int verticalDirection = GetInputVerticalDirection();

			if (horizontalDirection == 0 && verticalDirection == 0)
			{
				Behavior = CreateMapStandBehavior();
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			var currentMomentumBehavior = (MomentumBehavior)Behavior;
			// Diagonals use 72 on each axis instead of MAP_WALK_SPEED (96). That gives about 102
			// total instead of the 136 that 96 on both axes would give.
			int speed = (horizontalDirection != 0 && verticalDirection != 0) ? 72 : MAP_WALK_SPEED;
			currentMomentumBehavior.LastNonZeroMomentumCombined = new Point(horizontalDirection * speed, verticalDirection * speed);
			currentMomentumBehavior.Momentum = new Point(horizontalDirection * speed, verticalDirection * speed);
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// IgnoreMapWarpIndex marks an elevator that must not trigger again. It is cleared to -1
		/// once Keen no longer collides with any ElevatorEntity whose MatchIndex matches.
		/// </summary>
		private BehaviorEventResult HandleMapWalkPostUpdate()
		{
			if (IgnoreMapWarpIndex >= 0)
			{
				bool isOnUnwantedElevator = Parent.Children.Any(cc =>
				{
					return cc is ElevatorEntity elevator && IsCollidingWith(elevator) && elevator.MatchIndex == IgnoreMapWarpIndex;
				});

				if (!isOnUnwantedElevator)
				{
					IgnoreMapWarpIndex = -1;
				}
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Moves Keen in a straight line to target at RIDE_FOOT_SPEED (128) with no input;
		/// HandleRideFootArrive ends the ride.
		/// </summary>
		public void RideFoot(Point target)
		{
			Behavior = CreateRideFootBehavior(target);
		}

		private TargetBehavior CreateRideFootBehavior(Point target)
		{
			return new TargetBehavior(this, ANIMATION_MAP_RIDE_FOOT, 0)
			{
				OnReachTarget = () => HandleRideFootArrive(),
				Speed = RIDE_FOOT_SPEED,
				Target = target,
			};
		}

		/// <summary>
		/// On arrival Keen returns to map standing, and every MapFootEntity sibling has Hidden set
		/// to false.
		/// </summary>
		private BehaviorEventResult HandleRideFootArrive()
		{
			Behavior = CreateMapStandBehavior();

			foreach (var c in Parent.Children.Where(c => c is MapFootEntity))
			{
				c.Hidden = false;
			}

			return BehaviorEventResult.Terminate;
		}

		/// <summary>
		/// Three checks, each ending in a death: one pixel point under the feet, one at the head,
		/// then every tile overlapped by the collision rectangle. The first two return right away,
		/// so a floor or ceiling hit always uses the normal death direction.
		/// </summary>
		private void CheckForDeadlyTiles()
		{
			// Check for deadly floor
			Rectangle checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
			if (_Tilemap.GetTileInfoAtPixel(checkArea.X, checkArea.Y).Special == TileSpecial.Deadly)
			{
				Die(KeenDeathForceLevel.IgnoreDying);
				return;
			}

			// Check for deadly ceiling
			checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.TopPoint);
			if (_Tilemap.GetTileInfoAtPixel(checkArea.X, checkArea.Y).Special == TileSpecial.Deadly)
			{
				Die(KeenDeathForceLevel.IgnoreDying);
				return;
			}

			// Check for deadly walls
			checkArea = AbsoluteCollisionRectangle;
			// first and last are the tile corners of the collision rectangle. Right - 1 and Bottom
			// - 1 keep a rectangle that ends exactly on a tile boundary from spilling into the
			// next tile.
			Point first = _Tilemap.GetTileCoordinateForPixel(checkArea.X, checkArea.Y);
			Point last = _Tilemap.GetTileCoordinateForPixel(checkArea.Right - 1, checkArea.Bottom - 1);
			Point keenTile = _Tilemap.GetTileCoordinateForPixel(Position.X, Position.Y);
			bool dead = false;
			KeenDeath deathType = KeenDeath.Normal;

			// Rows are scanned top to bottom and columns left to right. The inner break plus the
			// !dead guard mean only the first deadly tile found decides the push direction.
			for (int y = first.Y; y <= last.Y; y++)
			{
				if (!dead)
				{
					for (int x = first.X; x <= last.X; x++)
					{
						if (_Tilemap.GetTileInfo(x, y).Special == TileSpecial.Deadly)
						{
							dead = true;
							// The push is away from the hazard. With Keen's own tile at x = 10, a
							// deadly tile at x = 9 gives sign -1, so ForceRight, and Die throws
							// Keen right. A tile at x = 11 gives ForceLeft, and a tile in Keen's
							// own column gives a normal death.
							switch (Math.Sign(x - keenTile.X))
							{
								case -1:
									deathType = KeenDeath.ForceRight;
									break;

								case 1:
									deathType = KeenDeath.ForceLeft;
									break;

								default:
									deathType = KeenDeath.Normal;
									break;
							}
							break;
						}
					}
				}
			}

			if (dead)
			{
				Die(KeenDeathForceLevel.IgnoreDying, false, deathType);
			}
		}

		/// <summary>
		/// Poles are tile specials or an extended grappling hook (ExtendedLength &gt; 0) that
		/// overlaps the check point. Checking "above" looks one pixel above a point raised
		/// POLE_TOP_CHECK_OFFSET (32) over the feet. Checking "below" looks at a point shifted by
		/// POLE_BOTTOM_CHECK_OFFSET (-4), that is, 4 pixels above the feet.
		/// </summary>
		private bool CanGrabPole(int direction) // Direction must be -1, 0 or 1
		{
			Rectangle topCheck, bottomCheck;

			if (direction < 0) // Above
			{
				topCheck = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				topCheck.Y -= POLE_TOP_CHECK_OFFSET;

				if (Parent.Children.Any(c => c is GrapplingHookEntity grapplingHook && grapplingHook.ExtendedLength > 0 && grapplingHook.AbsoluteCollisionRectangle.Intersects(topCheck)))
				{
					return true;
				}

				return _Tilemap.GetTileInfoAtPixel(topCheck.X, topCheck.Y - 1).Special == TileSpecial.Pole;
			}
			else if (direction == 0) // Above and below
			{
				topCheck = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				topCheck.Y -= POLE_TOP_CHECK_OFFSET;

				bottomCheck = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				bottomCheck.Y += POLE_BOTTOM_CHECK_OFFSET;

				// Checking in place needs both points. For hooks, the two checks may be satisfied
				// by different hook entities.
				if
				(
					Parent.Children.Any(c => c is GrapplingHookEntity grapplingHook && grapplingHook.ExtendedLength > 0 && grapplingHook.AbsoluteCollisionRectangle.Intersects(topCheck)) &&
					Parent.Children.Any(c => c is GrapplingHookEntity grapplingHook && grapplingHook.ExtendedLength > 0 && grapplingHook.AbsoluteCollisionRectangle.Intersects(bottomCheck))
				)
				{
					return true;
				}

				KeenTileInfo infoTop, infoBottom;
				infoTop = _Tilemap.GetTileInfoAtPixel(topCheck.X, topCheck.Y - 1);
				infoBottom = _Tilemap.GetTileInfoAtPixel(bottomCheck.X, bottomCheck.Y);

				return infoTop.Special == TileSpecial.Pole && infoBottom.Special == TileSpecial.Pole;
			}
			else // Below
			{
				bottomCheck = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				bottomCheck.Y += POLE_BOTTOM_CHECK_OFFSET;

				if (Parent.Children.Any(c => c is GrapplingHookEntity grapplingHook && grapplingHook.ExtendedLength > 0 && grapplingHook.AbsoluteCollisionRectangle.Intersects(bottomCheck)))
				{
					return true;
				}

				KeenTileInfo infoBottom = _Tilemap.GetTileInfoAtPixel(bottomCheck.X, bottomCheck.Y);
				return infoBottom.Special == TileSpecial.Pole;
			}
		}

		/// <summary>
		/// Candidates are siblings whose exact runtime type is listed in CAN_RIDE_ENTITIES
		/// (subclasses do not match), followed by Rideable GikEntity instances. The first one whose
		/// top edge meets Keen's feet point wins. The entity Keen just dropped through is skipped
		/// while _IgnoreRideTimer is above 0.
		/// </summary>
		public BaseEntity GetRidingBaseEntity()
		{
			if (Parent == null)
			{
				return null;
			}

			var checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
			List<BaseEntity> children = Parent.Children;
			return children.Where(cc => CAN_RIDE_ENTITIES.Contains(cc.GetType()))
				.Concat(children.Where(cc => cc is GikEntity gik && gik.Rideable))
				.Where(e => e != null && (e != _IgnoreRideEntity || _IgnoreRideTimer <= 0) && checkArea.Intersects(e.GetEdgeCheckRectangle(EntityHitboxEdge.Top)))
				.FirstOrDefault();
		}

		/// <summary>
		/// Standing on a rideable entity other than a Gik gives the Ride state instead. Both states
		/// share the idle counter.
		/// </summary>
		private IdleBehavior CreateStandBehavior(bool fromIdle = false)
		{
			BaseEntity ridingEntity = GetRidingBaseEntity();
			if (ridingEntity != null && !(ridingEntity is GikEntity))
			{
				return CreateRideBehavior(fromIdle);
			}

			var result = new IdleBehavior(this, ANIMATION_STAND, 2);
			result.SetAnimationDirection(new Point(Direction, 0));
			result.OnUpdate = () => HandleInputStanding();
			result.OnNoGround = () => HandleStandingNoGround();
			result.OnTimer = () =>
			{
				Behavior = CreateNextIdleBehavior();
				return BehaviorEventResult.Terminate;
			};
			result.TimerDuration = IDLE_ACTION_TIME;

			// _IdleActions counts how many idle actions have run in a row. A stand state reached
			// from an idle action keeps counting; any other entry restarts the cycle at 0.
			if (fromIdle)
			{
				_IdleActions++;
			}
			else
			{
				_IdleActions = 0;
			}

			return result;
		}

		/// <summary>
		/// The idle cycle after 240 still updates goes look up, then shrug (or moon), then read,
		/// and repeats. Example: a fresh stand sets 0 and leads to look; look returns with
		/// fromIdle, giving 1 and the shrug; next comes 2 and the read.
		/// </summary>
		private IdleBehavior CreateNextIdleBehavior()
		{
			switch (Utils.ModuloPositive(_IdleActions, 3))
			{
				case 0:
					return CreateLookIdleBehavior();

				case 1:
					if (!HasMooned)
					{
						// Checks the tile just above Position, using floor division so negative
						// coordinates round down. The moon action plays only once, because
						// HandleMoonFart sets HasMooned.
						Point checkPos = new Point(Utils.DivideAlwaysDown(Position.X, TILE_SIZE), Utils.DivideAlwaysDown(Position.Y - 1, TILE_SIZE));

						if (((GameplayView)View).Level.Icons.Any(icon => icon.Position == checkPos && icon.Value == IconValues.Moon))
						{
							return CreateMoonIdleBehavior();
						}
					}

					return CreateShrugIdleBehavior();

				default:
					return CreateReadIdleBehavior();
			}
		}

		private IdleBehavior CreateLookIdleBehavior()
		{
			return new IdleBehavior(this, ANIMATION_LOOK_UP, 0)
			{
				OnUpdate = () => HandleInputStanding(),
				OnNoGround = () => HandleStandingNoGround(),
				OnTimer = () =>
				{
					Behavior = CreateStandBehavior(true);
					return BehaviorEventResult.Terminate;
				},
				TimerDuration = IDLE_LOOK_UP_DURATION,
			};
		}

		private IdleBehavior CreateShrugIdleBehavior()
		{
			return new IdleBehavior(this, ANIMATION_SHRUG, 0)
			{
				OnUpdate = () => HandleInputStanding(),
				OnNoGround = () => HandleStandingNoGround(),
				OnTimer = () =>
				{
					Behavior = CreateStandBehavior(true);
					return BehaviorEventResult.Terminate;
				},
				TimerDuration = IDLE_SHRUG_DURATION,
			};
		}

		private IdleBehavior CreateMoonIdleBehavior()
		{
			return new IdleBehavior(this, ANIMATION_MOON, 0)
			{
				OnUpdate = () => HandleInputStanding(),
				OnNoGround = () => HandleStandingNoGround(),
				OnTimer = () => HandleMoonFart(),
				TimerDuration = IDLE_MOON_FART_TIME,
			};
		}

		/// <summary>
		/// Runs IDLE_MOON_FART_TIME (60) updates into the moon state. It swaps its own timer for a
		/// 90-update wait before standing, and spawns a green bubble 8 × POSITION_FACTOR units
		/// above Keen.
		/// </summary>
		private BehaviorEventResult HandleMoonFart()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			this.PlaySound("data/sound/dopefish_burp.ogg");
			currentIdleBehavior.TimerDuration = IDLE_MOON_POST_FART_TIME;
			currentIdleBehavior.OnTimer = () =>
			{
				Behavior = CreateStandBehavior(true);
				return BehaviorEventResult.Terminate;
			};

			var bubble = new DecorationEntity(ViewManager, View, "data/sprites/bubble.txt");
			bubble.InternalPosition = InternalPosition + new Point(FART_BUBBLE_OFFSET.X * Direction, FART_BUBBLE_OFFSET.Y);
			bubble.SetSuspendWhenOutsideView(false);
			bubble.SetRenderPriority(Constants.PRIORITY_TO_FRONT_ENTITIES);
			var bubbleBehavior = new MomentumBehavior(bubble, FART_BUBBLE_ANIMATION, 0);
			// The bubble rises at 64 with all collision handlers removed, so it passes through
			// tiles. It removes itself once its internal Y is above the map top.
			bubbleBehavior.Momentum.Y = -64;
			bubbleBehavior.OnUpdate = () =>
			{
				if (bubble.InternalPosition.Y < 0)
				{
					bubble.Remove = true;
				}

				if (bubble.Remove)
				{
					return BehaviorEventResult.Terminate;
				}
				else
				{
					return BehaviorEventResult.Continue;
				}
			};
			bubbleBehavior.OnHitCeiling = null;
			bubbleBehavior.OnHitFloor = null;
			bubbleBehavior.OnHitWall = null;
			bubble.Behavior = bubbleBehavior;
			bubble.SetParent(Parent);

			HasMooned = true;
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Reading has no timer, so it lasts until HandleInputReading sees a key and plays the
		/// closing frames.
		/// </summary>
		private IdleBehavior CreateReadIdleBehavior()
		{
			return new IdleBehavior(this, ANIMATION_READ, 0)
			{
				OnUpdate = () => HandleInputReading(),
				OnNoGround = () => HandleStandingNoGround(),
			};
		}

		/// <summary>
		/// Input priority, first match wins: walk (unless a wall blocks that side), pogo, hook
		/// throw, jump (pressed or buffered), shoot, pole grab, then looking up or down.
		/// </summary>
		private BehaviorEventResult HandleInputStanding()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			int horizontalDirection = GetInputHorizontalDirection();
			if (horizontalDirection != 0)
			{
				if (!IsObstructed(horizontalDirection < 0 ? EntityHitboxEdge.Left : EntityHitboxEdge.Right))
				{
					Behavior = CreateWalkBehavior(horizontalDirection);
					return BehaviorEventResult.TerminateAndUpdateAgain;
				}
			}

			// UpdatesRun > 0 makes the pogo press wait one update into this state, so the same
			// press that ended a pogo does not start another.
			if (HasPogo && MappedInput.GetStatus(KeyFunctions.Pogo) == ButtonStatus.Pressed && currentIdleBehavior.UpdatesRun > 0)
			{
				PogoTakeoffSwitch = null;
				Behavior = CreatePogoBehavior();
				this.PlaySound("data/sound/pogo.ogg");
				ApplyPogoPositionShift(true);
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			if (HasGrapplingHook && MappedInput.GetStatus(KeyFunctions.Hook) == ButtonStatus.Pressed)
			{
				Behavior = CreateThrowBehaviorFromGround(new Point(Direction, 0));
				return BehaviorEventResult.Terminate;
			}

			// DoPreJumpDeadlyTileCheck may kill Keen first. In that case the death behavior is
			// already set and the jump is dropped.
			if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed || _JumpQueued > 0)
			{
				if (DoPreJumpDeadlyTileCheck())
				{
					return BehaviorEventResult.Terminate;
				}

				this.PlaySound("data/sound/jump.ogg");
				Behavior = CreateJumpBehavior(false, 0);
				_JumpQueued = 0;
				return BehaviorEventResult.Terminate;
			}

			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				Behavior = CreateShootBehaviorFromGround(new Point(Direction, 0));
				return BehaviorEventResult.Terminate;
			}

			int verticalDirection = GetInputVerticalDirection();
			if (verticalDirection != 0 && CanGrabPole(0))
			{
				bool grabPole = true;

				// Pressing down does not grab a pole that passes through solid ground under the
				// feet, so Keen cannot climb down into the floor.
				if (verticalDirection > 0)
				{
					Rectangle checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);

					if (SolidityMap[checkArea.X, checkArea.Y] == TileSolidity.Solid)
					{
						grabPole = false;
					}
				}

				if (grabPole)
				{
					Behavior = CreateClimbBehavior();
					return BehaviorEventResult.TerminateAndUpdateAgain;
				}
			}

			if (verticalDirection < 0)
			{
				Behavior = CreateLookBehavior(-1);
				return BehaviorEventResult.Terminate;
			}
			else if (verticalDirection > 0)
			{
				Behavior = CreateLookBehavior(1);
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// The read animation's frames 0 to 3 open the book. From frame 4 a page-turn loop runs:
		/// frame 7 is sent back to 4 unless a close is pending (OnAnimationEnd set), and frame 4 is
		/// held while a 150-update timer waits for the next page turn.
		/// </summary>
		private BehaviorEventResult HandleInputReading()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			if (SpriteInstance.FrameIndex == 7 && currentIdleBehavior.OnAnimationEnd == null)
			{
				currentIdleBehavior.SetFrameIndex(4);
			}

			if (SpriteInstance.FrameIndex == 4 && currentIdleBehavior.OnTimer == null)
			{
				currentIdleBehavior.SetFrameIndex(SpriteInstance.FrameIndex);
				currentIdleBehavior.TimerDuration = IDLE_READ_TURN_DELAY;
				currentIdleBehavior.OnTimer = () => HandleReadingFlipPage();
			}
			
			// Input interrupts only once the book is open at frame 4 or later, so the opening
			// frames always play.
			if (SpriteInstance.FrameIndex >= 4)
			{
				KeyFunctions[] checkKeys = new KeyFunctions[]
				{
					KeyFunctions.Up,
					KeyFunctions.Down,
					KeyFunctions.Left,
					KeyFunctions.Right,
					KeyFunctions.Jump,
					KeyFunctions.Pogo,
					KeyFunctions.Shoot,
				};

				foreach (var checkKey in checkKeys)
				{
					if (MappedInput.IsDown(checkKey))
					{
						InterruptReading();
					}
				}
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Passes -1 to SetFrameIndex and sets the sprite directly to frame 5 (4 + 2 - 1). The
		/// animation then plays 5 to 7 until the check above returns it to 4. Clearing OnTimer lets
		/// frame 4 arm the next turn.
		/// </summary>
		private BehaviorEventResult HandleReadingFlipPage()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			currentIdleBehavior.SetFrameIndex(-1);
			SpriteInstance.FrameIndex = IDLE_READ_START_FRAMES + IDLE_READ_TURN_FRAMES - 1;
			currentIdleBehavior.OnTimer = null;

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Jumps to frame 7 (2 × 4 - 1) and removes OnUpdate so no more input is read. Because
		/// OnAnimationEnd is now set, frame 7 is no longer sent back to 4, and the animation end
		/// returns Keen to standing.
		/// </summary>
		private void InterruptReading()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			currentIdleBehavior.SetFrameIndex(-1);
			SpriteInstance.FrameIndex = (2 * IDLE_READ_START_FRAMES) - 1;
			currentIdleBehavior.OnUpdate = null;
			currentIdleBehavior.OnAnimationEnd = () =>
			{
				Behavior = CreateStandBehavior(true);
				return BehaviorEventResult.TerminateAndUpdateAgain;
			};
		}

		/// <summary>
		/// Losing the ground turns into a fall with no horizontal speed, and the buffered jump is
		/// dropped so it cannot fire in mid-air.
		/// </summary>
		private BehaviorEventResult HandleStandingNoGround()
		{
			Behavior = CreateJumpBehavior(true, 0);
			this.PlaySound("data/sound/fall.ogg");
			_JumpQueued = 0;
			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		/// <summary>
		/// Same as the stand state except for the Ride animation. Sharing _IdleActions lets the
		/// idle cycle continue across stand and ride.
		/// </summary>
		private IdleBehavior CreateRideBehavior(bool fromIdle = false)
		{
			var result = new IdleBehavior(this, ANIMATION_RIDE, 0);
			result.SetAnimationDirection(new Point(Direction, 0));
			result.OnUpdate = () => HandleInputStanding();
			result.OnNoGround = () => HandleStandingNoGround();
			result.OnTimer = () =>
			{
				Behavior = CreateNextIdleBehavior();
				return BehaviorEventResult.Terminate;
			};
			result.TimerDuration = IDLE_ACTION_TIME;

			if (fromIdle)
			{
				_IdleActions++;
			}
			else
			{
				_IdleActions = 0;
			}

			return result;
		}

		/// <summary>
		/// The scroll lean starts at once when the view already leans the same way. Otherwise the
		/// handlers add to it only after TimerDuration reaches LOOK_DELAY (15) → 0.
		/// </summary>
		private IdleBehavior CreateLookBehavior(int lookDir) // Direction must be -1 or 1
		{
			var result = new IdleBehavior(this, lookDir < 0 ? ANIMATION_LOOK_UP : ANIMATION_LOOK_DOWN, 0);

			if (lookDir < 0)
			{
				result.TimerDuration = _ScrollTargetOffset.Y < 0 ? 0 : LOOK_DELAY;
			}
			else
			{
				result.TimerDuration = _ScrollTargetOffset.Y > 0 ? 0 : LOOK_DELAY;
			}

			result.OnUpdate = lookDir < 0 ? () => HandleLookUpInput() : () => HandleLookDownInput();
			result.OnNoGround = () => HandleStandingNoGround();
			return result;
		}

		/// <summary>
		/// Up plus Shoot fires upward, and Up plus Hook throws up, or diagonally when Left or Right
		/// is held. Releasing Up returns to standing.
		/// </summary>
		private BehaviorEventResult HandleLookUpInput()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				Behavior = CreateShootBehaviorFromGround(new Point(0, -1));
				return BehaviorEventResult.Terminate;
			}

			if (HasGrapplingHook && MappedInput.GetStatus(KeyFunctions.Hook) == ButtonStatus.Pressed)
			{
				Behavior = CreateThrowBehaviorFromGround(new Point(GetInputHorizontalDirection(), -1));
				return BehaviorEventResult.Terminate;
			}

			if (MappedInput.IsDown(KeyFunctions.Up))
			{
				if (currentIdleBehavior.TimerDuration <= 0)
				{
					// Adds 192 per update. DoUpdate's decay takes back 128, so the lean grows by a
					// net 64 per update until the clamp.
					_ScrollTargetOffset.Y -= SCROLL_VERTICAL_SPEED * 3;
				}
				return BehaviorEventResult.Continue;
			}
			else
			{
				Behavior = CreateStandBehavior();
				return BehaviorEventResult.Terminate;
			}
		}

		/// <summary>
		/// Holding Down leans the view down. Down plus Hook throws downward. Down plus Jump drops
		/// through a platform or off a ridden entity.
		/// </summary>
		private BehaviorEventResult HandleLookDownInput()
		{
			var currentIdleBehavior = (IdleBehavior)Behavior;

			if (MappedInput.IsDown(KeyFunctions.Down))
			{
				if (currentIdleBehavior.TimerDuration <= 0)
				{
					_ScrollTargetOffset.Y += SCROLL_VERTICAL_SPEED * 3;
				}

				if (HasGrapplingHook && MappedInput.GetStatus(KeyFunctions.Hook) == ButtonStatus.Pressed)
				{
					Behavior = CreateThrowBehaviorFromGround(new Point(GetInputHorizontalDirection(), 1));
					return BehaviorEventResult.Terminate;
				}
				else if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed)
				{
					Rectangle checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);

					bool jump = false;

					// The feet must be on the top surface of a Platform tile: either the first
					// pixel row of a tile, or a pixel whose pixel above is not platform. Tiles
					// marked NoFallThrough refuse the drop.
					if (SolidityMap[checkArea.X, checkArea.Y] == TileSolidity.Platform && (checkArea.Y % TILE_SIZE == 0 || SolidityMap[checkArea.X, checkArea.Y - 1] != TileSolidity.Platform))
					{
						if (_Tilemap.GetTileInfoAtPixel(checkArea.X, checkArea.Y).Special != TileSpecial.NoFallThrough)
						{
							jump = true;
						}
					}
					else
					{
						// Dropping off a ridden non-Gik entity records it and ignores it for
						// IGNORE_RIDE_AFTER_DROP_TIME (20) updates, so the fall is not caught by
						// the same entity at once.
						BaseEntity ridingEntity = GetRidingBaseEntity();

						if (ridingEntity != null && !(ridingEntity is GikEntity))
						{
							jump = true;
							_IgnoreRideEntity = ridingEntity;
							_IgnoreRideTimer = IGNORE_RIDE_AFTER_DROP_TIME;
						}
					}

					if (jump)
					{
						// Keen is moved down one POSITION_FACTOR unit before the fall behavior is
						// created.
						InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + POSITION_FACTOR);
						Behavior = CreateJumpBehavior(true, 0);
						this.PlaySound("data/sound/fall.ogg");

						_JumpQueued = 0;
						return BehaviorEventResult.Terminate;
					}
				}

				return BehaviorEventResult.Continue;
			}
			else
			{
				Behavior = CreateStandBehavior();
				return BehaviorEventResult.Terminate;
			}
		}

		/// <summary>
		/// OnEncounterGap is null, so walking off an edge goes through OnNoGround (a fall) rather
		/// than stopping at the gap.
		/// </summary>
		private WalkBehavior CreateWalkBehavior(int direction)
		{
			return new WalkBehavior(this, ANIMATION_WALK, true)
			{
				Momentum = WALK_SPEED * Math.Sign(direction),
				OnEncounterWall = (wallDirection) => HandleWalkingEncounterWall(wallDirection),
				OnEncounterGap = null,
				OnNoGround = () => HandleWalkingNoGround(),
				OnUpdate = () => HandleInputWalking(),

				TimerDuration = WALK_SOUND_FREQUENCY,
				OnTimer = () => HandleWalkSound1(),
			};
		}

		/// <summary>
		/// The two step sounds call each other, so each timer expiry plays the other sound. The
		/// same pair serves map walking and door climbing.
		/// </summary>
		private BehaviorEventResult HandleWalkSound1()
		{
			this.PlaySound("data/sound/step1.ogg");
			Behavior.TimerDuration = WALK_SOUND_FREQUENCY;
			Behavior.OnTimer = () => HandleWalkSound2();
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleWalkSound2()
		{
			this.PlaySound("data/sound/step2.ogg");
			Behavior.TimerDuration = WALK_SOUND_FREQUENCY;
			Behavior.OnTimer = () => HandleWalkSound1();
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleInputWalking()
		{
			var currentWalkBehavior = (WalkBehavior)Behavior;

			int horizontalDirection = GetInputHorizontalDirection();

			// Pressing the opposite direction flips the momentum sign in place, so Keen turns at
			// full speed without passing through standing.
			if (horizontalDirection < 0 && currentWalkBehavior.Momentum > 0 || horizontalDirection > 0 && currentWalkBehavior.Momentum < 0)
			{
				currentWalkBehavior.Momentum = -currentWalkBehavior.Momentum;
			}

			if (horizontalDirection == 0)
			{
				Behavior = CreateStandBehavior();
				return BehaviorEventResult.Terminate;
			}

			// As on the ground, UpdatesRun > 0 keeps one Pogo press from ending and restarting
			// pogoing in the same update.
			if (HasPogo && MappedInput.GetStatus(KeyFunctions.Pogo) == ButtonStatus.Pressed && currentWalkBehavior.UpdatesRun > 0)
			{
				PogoTakeoffSwitch = null;
				Behavior = CreatePogoBehavior();
				ApplyPogoPositionShift(true);
				
				this.PlaySound("data/sound/pogo.ogg");
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			if (HasGrapplingHook && MappedInput.GetStatus(KeyFunctions.Hook) == ButtonStatus.Pressed)
			{
				Behavior = CreateThrowBehaviorFromGround(new Point(Direction, GetInputVerticalDirection()));
				return BehaviorEventResult.Terminate;
			}

			if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed || _JumpQueued > 0)
			{
				if (DoPreJumpDeadlyTileCheck())
				{
					return BehaviorEventResult.Terminate;
				}

				// The jump keeps the walking direction, giving horizontal speed ±96 (WALK_SPEED).
				Behavior = CreateJumpBehavior(false, Math.Sign(currentWalkBehavior.Momentum));
				this.PlaySound("data/sound/jump.ogg");

				_JumpQueued = 0;
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				Behavior = CreateShootBehaviorFromGround(new Point(Direction, 0));
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Any wall contact ends the walk. HandleInputStanding then refuses to walk again into that
		/// side while IsObstructed reports it blocked.
		/// </summary>
		private BehaviorEventResult HandleWalkingEncounterWall(int direction)
		{
			Behavior = CreateStandBehavior();
			return BehaviorEventResult.Terminate;
		}

		private BehaviorEventResult HandleWalkingNoGround()
		{
			var currentWalkBehavior = (WalkBehavior)Behavior;
			// Walking off a ledge falls with horizontal speed ±32 in the walking direction.
			Behavior = CreateJumpBehavior(true, Math.Sign(currentWalkBehavior.Momentum));
			this.PlaySound("data/sound/fall.ogg");

			_JumpQueued = 0;
			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		// Check deadly tiles before jumping because falling off a platform delays the deadly tile death on the next frame
		private bool DoPreJumpDeadlyTileCheck()
		{
			// Also kills Keen when he is touching a water boundary without the wetsuit. Returning
			// IsDying lets callers drop the jump once a death behavior has replaced the current
			// state.
			CheckForDeadlyTiles();

			if (!IsDying && !HasWetsuit)
			{
				foreach (WaterBoundaryEntity waterBoundary in Parent.Children.Where(e => e is WaterBoundaryEntity).Cast<WaterBoundaryEntity>())
				{
					if (waterBoundary.IsCollidingWith(Keen))
					{
						Die(KeenDeathForceLevel.IgnoreDying);
						break;
					}
				}
			}

			return IsDying;
		}

		/// <summary>
		/// A jump starts at -160 vertical speed, with gravity (acceleration 8) held off for
		/// JUMP_GRAVITY_DELAY (15) updates, and horizontal speed direction × 96. A fall starts at 0
		/// vertical speed and direction × 32. Horizontal momentum is clamped to ±96.
		/// </summary>
		private MomentumBehavior CreateJumpBehavior(bool immediateFall, int direction, bool fromPole = false) // Direction must be -1, 0 or 1
		{
			var jumpBehavior = new MomentumBehavior(this, immediateFall ? ANIMATION_FALL : ANIMATION_JUMP, 2)
			{
				Momentum = new Point(immediateFall ? direction * INITIAL_FALL_FROM_WALKING_HORIZONTAL_SPEED : direction * WALK_SPEED, immediateFall ? 0 : -INITIAL_JUMP_SPEED),
				Acceleration = new Point(0, AERIAL_HORIZONTAL_ACCELERATION * 2),
				AccelerationDelay = new Point(0, immediateFall ? 0 : JUMP_GRAVITY_DELAY),
				PlatformHandling = true,
				LastNonZeroMomentumIndividual = new Point(_LastValidDirection, 0),
				MinMomentumX = -WALK_SPEED,
				MaxMomentumX = WALK_SPEED,

				OnUpdate = immediateFall ? () => HandleJumpingInput() : () => HandleJumpingInputAndTransition(),
				OnHitFloor = () => HandleJumpingLand(),
			};

			// Wraps any ceiling handler the behavior already has, so the head-bump sound plays and
			// that handler's result is still returned.
			var oldOnHitCeiling = jumpBehavior.OnHitCeiling ?? (() => BehaviorEventResult.Continue); // In case OnHitCeiling is already set
			jumpBehavior.OnHitCeiling = () =>
			{
				this.PlaySound("data/sound/hit_head.ogg");
				return oldOnHitCeiling();
			};

			// _JumpedFromPole makes HandleJumpingInput ignore the held Up or Down until a new
			// press, so leaving a pole does not regrab it at once.
			_JumpedFromPole = fromPole;
			return jumpBehavior;
		}

		/// <summary>
		/// Turns the current momentum state (pogo, air shot or air throw) back into a plain jump or
		/// fall. Momentum is kept but upward speed is capped at -160, and the gravity delay is
		/// capped at 15. Rising keeps the jump animation; falling or still takes the fall
		/// animation.
		/// </summary>
		private MomentumBehavior CreateJumpBehaviorFromOtherMomentumBehavior()
		{
			var otherMomentumBehavior = (MomentumBehavior)Behavior;

			var jumpBehavior = new MomentumBehavior(this, otherMomentumBehavior.Momentum.Y >= 0 ? ANIMATION_FALL : ANIMATION_JUMP, 2)
			{
				Momentum = new Point(otherMomentumBehavior.Momentum.X, Math.Max(otherMomentumBehavior.Momentum.Y, -INITIAL_JUMP_SPEED)),
				Acceleration = new Point(0, AERIAL_HORIZONTAL_ACCELERATION * 2),
				AccelerationDelay = new Point(0, Math.Min(otherMomentumBehavior.AccelerationDelay.Y, JUMP_GRAVITY_DELAY)),
				PlatformHandling = true,
				LastNonZeroMomentumIndividual = otherMomentumBehavior.LastNonZeroMomentumIndividual,
				LastNonZeroMomentumCombined = otherMomentumBehavior.LastNonZeroMomentumCombined,
				MinMomentumX = -WALK_SPEED,
				MaxMomentumX = WALK_SPEED,

				OnUpdate = otherMomentumBehavior.Momentum.Y >= 0 ? () => HandleJumpingInput() : () => HandleJumpingInputAndTransition(),
				OnHitFloor = () => HandleJumpingLand(),
			};

			var oldOnHitCeiling = jumpBehavior.OnHitCeiling ?? (() => BehaviorEventResult.Continue); // In case OnHitCeiling is already set
			jumpBehavior.OnHitCeiling = () =>
			{
				this.PlaySound("data/sound/hit_head.ogg");
				return oldOnHitCeiling();
			};

			_JumpedFromPole = false;
			return jumpBehavior;
		}

		/// <summary>
		/// Once vertical momentum turns downward, the jump becomes a fall behavior with the same
		/// parameters and events, but an OnUpdate that no longer checks for this switch.
		/// </summary>
		private BehaviorEventResult HandleJumpingInputAndTransition()
		{
			var currentBehavior = (MomentumBehavior)Behavior;

			if (currentBehavior.Momentum.Y > 0)
			{
				var fallBehavior = new MomentumBehavior(this, ANIMATION_FALL, 2);
				fallBehavior.CopyParamsAndEventsFrom(currentBehavior);

				fallBehavior.OnUpdate = () => HandleJumpingInput();

				Behavior = fallBehavior;
				_JumpedFromPole = false;
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}
			else
			{
				return HandleJumpingInput();
			}
		}

		private BehaviorEventResult HandleJumpingInput()
		{
			var currentMomentumBehavior = (MomentumBehavior)Behavior;

			int verticalDirection = GetInputVerticalDirection();
			// A new press of Up or Down clears the pole block, so the player can deliberately
			// regrab.
			if (MappedInput.GetStatus(KeyFunctions.Up) == ButtonStatus.Pressed || MappedInput.GetStatus(KeyFunctions.Down) == ButtonStatus.Pressed)
			{
				_JumpedFromPole = false;
			}

			if (_JumpedFromPole)
			{
				verticalDirection = 0;
			}

			if (verticalDirection != 0 && CanGrabPole(0))
			{
				Behavior = CreateClimbBehavior();
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			// Releasing Jump ends the gravity delay at once, so a short press gives a short hop.
			if (!MappedInput.IsDown(KeyFunctions.Jump))
			{
				currentMomentumBehavior.AccelerationDelay.Y = 0;
			}

			// With the jump cheat and Jump held, gravity is reversed to -16 and the upward speed
			// limit is widened. Without it, the limits return to symmetric ±MaxMomentumY.
			if (Cheats.JumpCheat && MappedInput.IsDown(KeyFunctions.Jump))
			{
				currentMomentumBehavior.AccelerationDelay.Y = 0;
				currentMomentumBehavior.Acceleration.Y = -AERIAL_HORIZONTAL_ACCELERATION * 4;
				currentMomentumBehavior.MinMomentumY = Math.Min(currentMomentumBehavior.Momentum.Y, -INITIAL_JUMP_SPEED);
			}
			else
			{
				currentMomentumBehavior.Acceleration.Y = AERIAL_HORIZONTAL_ACCELERATION * 2;
				currentMomentumBehavior.MinMomentumY = -currentMomentumBehavior.MaxMomentumY;
			}

			int horizontalDirection = GetInputHorizontalDirection();

			if (horizontalDirection == 0)
			{
				// With no horizontal input, air friction removes up to 4 per update and stops
				// exactly at zero. Momentum 10 gets -4, but momentum 3 gets -3.
				currentMomentumBehavior.Acceleration.X = Math.Min(Math.Abs(currentMomentumBehavior.Momentum.X), AERIAL_HORIZONTAL_ACCELERATION) * -Math.Sign(currentMomentumBehavior.Momentum.X);
			}
			else
			{
				currentMomentumBehavior.Acceleration.X = horizontalDirection * AERIAL_HORIZONTAL_ACCELERATION;
			}

			// Ledges are caught only when pushing in the facing direction.
			if (horizontalDirection != 0 && horizontalDirection == Direction)
			{
				if (CanHang(out int newX, out int newY))
				{
					// CanHang returns pixel coordinates; they are scaled to internal units, with
					// 63 added to Y.
					InternalPosition = new Point((newX * POSITION_FACTOR), (newY * POSITION_FACTOR) + 63);
					Behavior = CreateHangBehavior();
					_HoistDelay = HOIST_DELAY;
					return BehaviorEventResult.Terminate;
				}
			}

			if (HasPogo && MappedInput.GetStatus(KeyFunctions.Pogo) == ButtonStatus.Pressed && currentMomentumBehavior.UpdatesRun > 0)
			{
				PogoTakeoffSwitch = null;
				Behavior = CreatePogoBehavior();
				ApplyPogoPositionShift(true);
				
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			// Up or Down plus the facing direction throws diagonally. Up or Down alone throws
			// straight up or down. No vertical input throws forward.
			if (HasGrapplingHook && MappedInput.GetStatus(KeyFunctions.Hook) == ButtonStatus.Pressed)
			{
				int grappleVerticalDirection = GetInputVerticalDirection();

				Point throwDirection;

				if (grappleVerticalDirection != 0 && horizontalDirection == Direction)
				{
					throwDirection = new Point(Direction, grappleVerticalDirection);
				}
				else if (grappleVerticalDirection != 0)
				{
					throwDirection = new Point(0, grappleVerticalDirection);
				}
				else
				{
					throwDirection = new Point(Direction, 0);
				}

				Behavior = CreateThrowBehaviorFromAir(throwDirection);
				return BehaviorEventResult.Terminate;
			}

			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				if (MappedInput.IsDown(KeyFunctions.Up))
				{
					Behavior = CreateShootBehaviorFromAir(new Point(0, -1));
				}
				else if (MappedInput.IsDown(KeyFunctions.Down))
				{
					Behavior = CreateShootBehaviorFromAir(new Point(0, 1));
				}
				else
				{
					Behavior = CreateShootBehaviorFromAir(new Point(Direction, 0));
				}
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Scans HANG_CHECK_HEIGHT (4) pixel rows, starting 4 below the top corner on the facing
		/// side. It looks for a ledge: a solid pixel with open space above it and open space one
		/// pixel back toward Keen.
		/// </summary>
		private bool CanHang(out int newX, out int newY)
		{
			Rectangle checkArea = GetEdgeCheckRectangle(Direction < 0 ? EntityHitboxEdge.TopLeft : EntityHitboxEdge.TopRight);
			checkArea.Y += HANG_CHECK_OFFSET;
			checkArea.Height = HANG_CHECK_HEIGHT;

			for (int y = checkArea.Y; y < checkArea.Bottom; y++)
			{
				// Any exclusion below breaks out of the loop instead of trying the next row, so a
				// refused ledge ends the whole scan with false.
				if (SolidityMap[checkArea.X, y] == TileSolidity.Solid && SolidityMap[checkArea.X, y - 1] != TileSolidity.Solid && SolidityMap[checkArea.X - Direction, y] != TileSolidity.Solid)
				{
					if (_Tilemap.GetTileInfoAtPixel(checkArea.X, y).Special == TileSpecial.NoHang)
					{
						break;
					}
					if (((GameplayView)View).Level.Icons.Any(icon => icon.Value == IconValues.NoHang && icon.Position == new Point(Utils.DivideAlwaysDown(checkArea.X, TILE_SIZE), Utils.DivideAlwaysDown(y, TILE_SIZE))))
					{
						// Sometimes the no hang icon on the map doesn't catch because of a negative x position
						break;
					}
					// If tile to either left or right is a horizontal pole tip, do not allow to hang because it shows a wrong hand position
					if (SolidityMap[checkArea.X - Direction * (TILE_SIZE + 1), y] == TileSolidity.Solid &&
						SolidityMap[checkArea.X - Direction * TILE_SIZE / 2, y] == TileSolidity.Platform &&
						_Tilemap.GetTileInfoAtPixel(checkArea.X - Direction * TILE_SIZE / 2, y).Special == TileSpecial.Pole)
					{
						break;
					}

					// The hang position is 4 pixels back from the ledge column and 32 pixels below
					// the ledge top row.
					newX = checkArea.X + HANG_POSITION_X_OFFSET * -Direction;
					newY = y + HANG_POSITION_Y_OFFSET;
					return true;
				}
			}

			newX = 0;
			newY = 0;
			return false;
		}

		/// <summary>
		/// Landing always goes to the stand state, which becomes Ride when an entity is underfoot.
		/// </summary>
		private BehaviorEventResult HandleJumpingLand()
		{
			Behavior = CreateStandBehavior();
			this.PlaySound("data/sound/land.ogg");
			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		/// <summary>
		/// Starting a pogo moves Keen 5 units left when facing left or 4 units right when facing
		/// right, each times POSITION_FACTOR. The scroll X offset takes the opposite value so the
		/// camera target stays in place. Ending applies the reverse shift for the current facing
		/// and clears the offset.
		/// </summary>
		private void ApplyPogoPositionShift(bool startingPogo)
		{
			int pogoOffsetX = ((Direction < 0 ? -POGO_SHIFT_LEFT : POGO_SHIFT_RIGHT) * POSITION_FACTOR);
			if (!startingPogo)
			{
				pogoOffsetX = -pogoOffsetX;
			}
			InternalPosition = new Point(InternalPosition.X + pogoOffsetX, InternalPosition.Y);
			if (startingPogo)
			{
				_ScrollTargetOffset.X = -pogoOffsetX;
			}
			else
			{
				_ScrollTargetOffset.X = 0;
			}
		}

		/// <summary>
		/// From an airborne momentum state the pogo starts in its air frame 0 and keeps the
		/// momentum. From the ground it starts compressed in frame 1, and HandlePogoRebound
		/// launches it after POGO_REBOUND_DELAY (4) updates.
		/// </summary>
		private MomentumBehavior CreatePogoBehavior()
		{
			var pogoBehavior = new MomentumBehavior(this, ANIMATION_POGO, 2);

			if (Behavior is MomentumBehavior lastMomentumBehavior)
			{
				pogoBehavior.Momentum = lastMomentumBehavior.Momentum;
				pogoBehavior.AccelerationDelay = lastMomentumBehavior.AccelerationDelay;

				pogoBehavior.LastNonZeroMomentumIndividual = lastMomentumBehavior.LastNonZeroMomentumIndividual;
				pogoBehavior.LastNonZeroMomentumCombined = lastMomentumBehavior.LastNonZeroMomentumCombined;

				pogoBehavior.SetAnimationFrameIndex(0);
			}
			else
			{
				var lastWalkBehavior = Behavior as WalkBehavior;
				// Starting while walking gives the first bounce horizontal speed ±48; starting
				// from standing gives 0.
				_PogoMomentumBeforeLand = lastWalkBehavior != null ? POGO_WHILE_WALKING_INITIAL_HORIZONTAL_MOMENTUM * Direction : 0;

				pogoBehavior.TimerDuration = POGO_REBOUND_DELAY;
				pogoBehavior.OnTimer = () => HandlePogoRebound();
				pogoBehavior.LastNonZeroMomentumIndividual = new Point(_LastValidDirection, 0);
				pogoBehavior.LastNonZeroMomentumCombined = new Point(0, -1);

				pogoBehavior.SetAnimationFrameIndex(1);
			}

			pogoBehavior.Acceleration = new Point(0, AERIAL_HORIZONTAL_ACCELERATION * 2);
			pogoBehavior.PlatformHandling = true;
			pogoBehavior.MinMomentumX = -WALK_SPEED;
			pogoBehavior.MaxMomentumX = WALK_SPEED;

			pogoBehavior.OnUpdate = () => HandlePogoingInput();
			pogoBehavior.OnHitFloor = () => HandlePogoingLand();

			return pogoBehavior;
		}

		private BehaviorEventResult HandlePogoingInput()
		{
			var pogoBehavior = (MomentumBehavior)Behavior;

			// Frame 1 is the compressed ground frame; Keen is held still until the rebound timer
			// fires.
			if (pogoBehavior.AnimationFrame == 1)
			{
				pogoBehavior.Momentum.X = 0;
				pogoBehavior.Momentum.Y = 0;
				pogoBehavior.Acceleration.X = 0; // Just in case Pogo got triggered on a walk to stand transition
			}

			// The pending pogo switch is dropped once Keen no longer overlaps it, so only a
			// rebound that begins while touching it activates it.
			if (PogoTakeoffSwitch != null && !IsCollidingWith(PogoTakeoffSwitch))
			{
				PogoTakeoffSwitch = null;
			}

			if (!MappedInput.IsDown(KeyFunctions.Jump))
			{
				pogoBehavior.AccelerationDelay.Y = 0;
			}

			int horizontalDirection = GetInputHorizontalDirection();
			if (horizontalDirection == 0)
			{
				pogoBehavior.Acceleration.X = 0;
			}
			else
			{
				// Steering works only in the air frame. When no direction is held, horizontal
				// momentum is not reduced here.
				if (!IsObstructed(EntityHitboxEdge.Bottom) && pogoBehavior.AnimationFrame == 0)
				{
					pogoBehavior.Acceleration.X = horizontalDirection * AERIAL_HORIZONTAL_ACCELERATION;
				}
			}

			if (HasGrapplingHook && MappedInput.GetStatus(KeyFunctions.Hook) == ButtonStatus.Pressed)
			{
				int grappleVerticalDirection = GetInputVerticalDirection();
				Point throwDirection;

				if (grappleVerticalDirection != 0 && horizontalDirection == Direction)
				{
					throwDirection = new Point(Direction, grappleVerticalDirection);
				}
				else if (grappleVerticalDirection != 0)
				{
					throwDirection = new Point(0, grappleVerticalDirection);
				}
				else
				{
					throwDirection = new Point(Direction, 0);
				}

				// Each throw ends the pogo shift; the throw state depends on whether Keen is on
				// the ground.
				if (IsObstructed(EntityHitboxEdge.Bottom))
				{
					Behavior = CreateThrowBehaviorFromGround(throwDirection);
				}
				else
				{
					Behavior = CreateThrowBehaviorFromAir(throwDirection);
				}

				ApplyPogoPositionShift(false);
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			// A second Pogo press ends pogoing: in the air it becomes a jump with the current
			// momentum, and on the ground Keen stands.
			if (MappedInput.GetStatus(KeyFunctions.Pogo) == ButtonStatus.Pressed && pogoBehavior.UpdatesRun > 0)
			{
				if (pogoBehavior.AnimationFrame == 0)
				{
					Behavior = CreateJumpBehaviorFromOtherMomentumBehavior();
				}
				else
				{
					Behavior = CreateStandBehavior();
				}

				_JumpQueued = 0;
				ApplyPogoPositionShift(false);
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				if (pogoBehavior.AnimationFrame == 0)
				{
					if (MappedInput.IsDown(KeyFunctions.Up))
					{
						Behavior = CreateShootBehaviorFromAir(new Point(0, -1));
					}
					else if (MappedInput.IsDown(KeyFunctions.Down))
					{
						Behavior = CreateShootBehaviorFromAir(new Point(0, 1));
					}
					else
					{
						Behavior = CreateShootBehaviorFromAir(new Point(Direction, 0));
					}

					ApplyPogoPositionShift(false);
					return BehaviorEventResult.Terminate;
				}
				else
				{
					if (MappedInput.IsDown(KeyFunctions.Up))
					{
						Behavior = CreateShootBehaviorFromGround(new Point(0, -1));
						ApplyPogoPositionShift(false);
						return BehaviorEventResult.Terminate;
					}
					else if (!MappedInput.IsDown(KeyFunctions.Down))
					{
						Behavior = CreateShootBehaviorFromGround(new Point(Direction, 0));
						ApplyPogoPositionShift(false);
						return BehaviorEventResult.Terminate;
					}
				}
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// OnTimer is null only on the first floor contact, so the horizontal speed for the next
		/// bounce is saved once. Later contacts before the rebound just keep Keen pinned.
		/// </summary>
		private BehaviorEventResult HandlePogoingLand()
		{
			var pogoBehavior = (MomentumBehavior)Behavior;

			if (pogoBehavior.OnTimer == null)
			{
				_PogoMomentumBeforeLand = pogoBehavior.Momentum.X;
				pogoBehavior.OnTimer = () => HandlePogoRebound();
				pogoBehavior.TimerDuration = POGO_REBOUND_DELAY;
				this.PlaySound("data/sound/pogo.ogg");
			}

			pogoBehavior.Momentum.X = 0;
			pogoBehavior.Momentum.Y = 0;
			pogoBehavior.Acceleration.X = 0; // Just in case Pogo got triggered on a walk to stand transition
			pogoBehavior.SetAnimationFrameIndex(1);
			return BehaviorEventResult.Terminate;
		}

		/// <summary>
		/// A rebound gives vertical speed -192, restores the saved horizontal speed and holds
		/// gravity off for POGO_GRAVITY_DELAY (20) updates. Releasing Jump in HandlePogoingInput
		/// ends that delay, giving a lower bounce.
		/// </summary>
		private BehaviorEventResult HandlePogoRebound()
		{
			var pogoBehavior = (MomentumBehavior)Behavior;

			pogoBehavior.Momentum.X = _PogoMomentumBeforeLand;
			pogoBehavior.Momentum.Y = -INITIAL_POGO_SPEED;
			pogoBehavior.AccelerationDelay.Y = POGO_GRAVITY_DELAY;
			pogoBehavior.OnTimer = null;
			pogoBehavior.SetAnimationFrameIndex(0);

			// Taking off from a switch applies its SwitchIndex through the view, and only once.
			if (PogoTakeoffSwitch != null)
			{
				this.PlaySound("data/sound/click.ogg");
				((GameplayView)View).ApplySwitch(PogoTakeoffSwitch.SwitchIndex);
				PogoTakeoffSwitch = null;
			}

			return BehaviorEventResult.Continue;
		}

		private IdleBehavior CreateHangBehavior()
		{
			var hangBehavior = new IdleBehavior(this, ANIMATION_HANG, 2);
			hangBehavior.SetAnimationDirection(new Point(Direction, 0));
			hangBehavior.OnUpdate = () => HandleHangingInput();

			return hangBehavior;
		}

		private BehaviorEventResult HandleHangingInput()
		{
			// The wall test uses the facing edge; on the right side the rectangle's last column is
			// used. If the wall is gone, Keen falls.
			Rectangle checkArea = GetEdgeCheckRectangle(Direction < 0 ? EntityHitboxEdge.Left : EntityHitboxEdge.Right);
			if (Direction >= 0)
			{
				checkArea.X = checkArea.Right - 1;
			}

			if (SolidityMap[checkArea.X, checkArea.Y] != TileSolidity.Solid)
			{
				Behavior = CreateJumpBehavior(true, 0);
				this.PlaySound("data/sound/fall.ogg");

				_JumpQueued = 0;
				return BehaviorEventResult.Terminate;
			}

			int horizontalDirection = GetInputHorizontalDirection();

			// For HOIST_DELAY (18) updates after grabbing, holding toward the wall is ignored so
			// the push that caught the ledge does not hoist at once. Any other input ends the
			// delay.
			if (_HoistDelay > 0)
			{
				if (horizontalDirection != Direction)
				{
					_HoistDelay = 0;
				}
				else
				{
					horizontalDirection = 0;
					_HoistDelay--;
				}
			}

			// A fresh Up press hoists even during the delay. Pushing away drops Keen with
			// horizontal speed -Direction, and a Down press drops him straight.
			if (horizontalDirection == Direction || MappedInput.GetStatus(KeyFunctions.Up) == ButtonStatus.Pressed)
			{
				Behavior = CreateHoistBehavior();
				// The first hoist step, 20 × POSITION_FACTOR up, is applied here because
				// HandleHoistUpdate only moves on frames 1 to 3.
				InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - HOIST_FRAME_VERTICAL_OFFSETS[0]);
				return BehaviorEventResult.Terminate;
			}
			else if (horizontalDirection == -Direction)
			{
				Behavior = CreateJumpBehavior(true, -Direction);
				this.PlaySound("data/sound/fall.ogg");

				_JumpQueued = 0;
				return BehaviorEventResult.Terminate;
			}
			else if (MappedInput.GetStatus(KeyFunctions.Down) == ButtonStatus.Pressed)
			{
				Behavior = CreateJumpBehavior(true, 0);
				this.PlaySound("data/sound/fall.ogg");

				_JumpQueued = 0;
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		private IdleBehavior CreateHoistBehavior()
		{
			var hoistBehavior = new IdleBehavior(this, ANIMATION_HOIST, 2);
			hoistBehavior.SetAnimationDirection(new Point(Direction, 0));
			hoistBehavior.OnUpdate = () => HandleHoistUpdate();

			hoistBehavior.SetFrameIndex(0);

			return hoistBehavior;
		}

		/// <summary>
		/// The frame advances every 6 updates. At updates 6, 12 and 18, frames 1 to 3 move Keen (0,
		/// -4), (6, -4) and (2, -3) × POSITION_FACTOR, with X mirrored by facing. At update 24 the
		/// frame reaches 4, the table length, and Keen stands. The total climb is 31 units up and 8
		/// forward.
		/// </summary>
		private BehaviorEventResult HandleHoistUpdate()
		{
			var hoistBehavior = (IdleBehavior)Behavior;

			hoistBehavior.SetFrameIndex(hoistBehavior.UpdatesRun / HOIST_UPDATES_PER_FRAME);

			if (hoistBehavior.AnimationFrame >= HOIST_FRAME_VERTICAL_OFFSETS.Length)
			{
				Behavior = CreateStandBehavior();

				// Fix the position because of integer rounding
				Rectangle checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				// Raises Keen one internal unit at a time while the pixel above his feet point is
				// solid.
				while (SolidityMap[checkArea.X, checkArea.Y - 1] == TileSolidity.Solid && checkArea.Y >= 0)
				{
					InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - POSITION_FACTOR);
					checkArea.Y -= 1;
				}

				return BehaviorEventResult.Terminate;
			}
			else if (hoistBehavior.UpdatesRun % HOIST_UPDATES_PER_FRAME == 0 && hoistBehavior.UpdatesRun > 0)
			{
				InternalPosition = new Point(InternalPosition.X + HOIST_FRAME_HORIZONTAL_OFFSETS[hoistBehavior.UpdatesRun / HOIST_UPDATES_PER_FRAME] * Direction, InternalPosition.Y - HOIST_FRAME_VERTICAL_OFFSETS[hoistBehavior.UpdatesRun / HOIST_UPDATES_PER_FRAME]);
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// A ceiling only stops upward movement and does not end the climb. AnimateWhenIdle false
		/// freezes the climbing animation while Keen is not moving.
		/// </summary>
		private MomentumBehavior CreateClimbBehavior()
		{
			var result = new MomentumBehavior(this, ANIMATION_CLIMB, 2);
			result.OnHitCeiling = () =>
			{
				result.Momentum.Y = 0;
				return BehaviorEventResult.Continue;
			};
			result.OnUpdate = () => HandleInputAndPositionFixClimbing();
			result.LastNonZeroMomentumIndividual = new Point(Direction, 0);
			result.AnimateWhenIdle = false;
			return result;
		}

		private BehaviorEventResult HandleInputAndPositionFixClimbing()
		{
			// Whenever Keen's pixel X is not at 8 within its tile, the internal X keeps its
			// multiple of 1024 and the remainder is set to 512. Example: 5300 → 5120 + 512 = 5632.
			if (Utils.ModuloPositive(Position.X, TILE_SIZE) != 8)
			{
				InternalPosition = new Point(InternalPosition.X - Utils.ModuloPositive(InternalPosition.X, 1024) + 512, InternalPosition.Y);
			}

			var currentMomentumBehavior = (MomentumBehavior)Behavior;

			int horizontalDirection = GetInputHorizontalDirection();

			bool canClimbUp = CanGrabPole(-1);
			bool canClimbDown = CanGrabPole(1);

			// A pole with no part above or below (the top or bottom was passed, or a hook
			// retracted) drops Keen, keeping the block on immediate regrabbing.
			if (!canClimbUp && !canClimbDown)
			{
				Behavior = CreateJumpBehavior(true, horizontalDirection, true);
				_JumpQueued = 0;
				return BehaviorEventResult.TerminateAndUpdateAgain;
			}

			// At the top of a pole, holding Up stops movement and leans the view up instead.
			if (MappedInput.IsDown(KeyFunctions.Up))
			{
				if (canClimbUp)
				{
					currentMomentumBehavior.Momentum.Y = -CLIMB_SPEED_UP;
				}
				else
				{
					currentMomentumBehavior.Momentum.Y = 0;
					_ScrollTargetOffset.Y -= SCROLL_VERTICAL_SPEED * 3;
				}
			}
			else
			{
				currentMomentumBehavior.Momentum.Y = 0;
			}

			// Down plus Jump lets go. Down alone descends if the pole continues below. At the
			// bottom, Down either stands on solid ground or leans the view down.
			if (MappedInput.IsDown(KeyFunctions.Down))
			{
				if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed)
				{
					Behavior = CreateJumpBehavior(true, GetInputHorizontalDirection(), true);
					_JumpQueued = 0;
					this.PlaySound("data/sound/fall.ogg");
					return BehaviorEventResult.Terminate;
				}
				else if (canClimbDown)
				{
					Behavior = CreateDescendBehavior();
					return BehaviorEventResult.TerminateAndUpdateAgain;
				}
				else
				{
					Rectangle checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
					if (SolidityMap[checkArea.X, checkArea.Y] == TileSolidity.Solid)
					{
						Behavior = CreateStandBehavior();
						return BehaviorEventResult.Terminate;
					}
					else
					{
						_ScrollTargetOffset.Y += SCROLL_VERTICAL_SPEED * 3;
					}
				}
			}

			// Jumping off a pole has its gravity delay cleared, so it is always a short hop
			// whether or not Jump stays held.
			if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed)
			{
				var jumpBehavior = CreateJumpBehavior(false, horizontalDirection, true);
				this.PlaySound("data/sound/jump.ogg");

				jumpBehavior.AccelerationDelay.Y = 0;
				Behavior = jumpBehavior;

				_JumpQueued = 0;
				return BehaviorEventResult.Terminate;
			}

			// Horizontal input only changes the recorded facing, so shots and jumps from the pole
			// go that way.
			if (horizontalDirection != 0)
			{
				currentMomentumBehavior.LastNonZeroMomentumIndividual = new Point(horizontalDirection, 0);
			}

			// Climbing offers only up and sideways shots; downward pole shots come from the
			// descend state.
			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				if (MappedInput.IsDown(KeyFunctions.Up))
				{
					Behavior = CreateShootBehaviorFromPole(new Point(0, -1));
				}
				else
				{
					Behavior = CreateShootBehaviorFromPole(new Point(Direction, 0));
				}
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Descending moves down at 128, twice the climb-up speed of 64.
		/// </summary>
		private MomentumBehavior CreateDescendBehavior()
		{
			var result = new MomentumBehavior(this, ANIMATION_DESCEND, 0);
			result.Momentum.Y = CLIMB_SPEED_DOWN;
			result.OnHitFloor = () => HandleDescendingHitFloor();
			result.OnUpdate = () => HandleDescendingInputAndPositionFix();
			return result;
		}

		private BehaviorEventResult HandleDescendingHitFloor()
		{
			Behavior = CreateStandBehavior();
			return BehaviorEventResult.Terminate;
		}

		private BehaviorEventResult HandleDescendingInputAndPositionFix()
		{
			if (Utils.ModuloPositive(Position.X, TILE_SIZE) != 8)
			{
				InternalPosition = new Point(InternalPosition.X - Utils.ModuloPositive(InternalPosition.X, 1024) + 512, InternalPosition.Y);
			}

			// Releasing Down or running out of pole stands Keen on solid ground, or else returns
			// to the climb state.
			if (!MappedInput.IsDown(KeyFunctions.Down) || !CanGrabPole(1))
			{
				Rectangle checkArea = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				if (SolidityMap[checkArea.X, checkArea.Y] == TileSolidity.Solid)
				{
					Behavior = CreateStandBehavior();
					return BehaviorEventResult.Terminate;
				}
				else
				{
					Behavior = CreateClimbBehavior();
					return BehaviorEventResult.TerminateAndUpdateAgain;
				}
			}

			if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed)
			{
				Behavior = CreateJumpBehavior(true, GetInputHorizontalDirection(), true);
				this.PlaySound("data/sound/fall.ogg");

				_JumpQueued = 0;
				return BehaviorEventResult.Terminate;
			}

			if (StunnerAmmo >= 0 && MappedInput.GetStatus(KeyFunctions.Shoot) == ButtonStatus.Pressed)
			{
				Behavior = CreateShootBehaviorFromPole(new Point(0, 1));
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// The shot appears at Keen's Position plus the offset and joins the same parent. With 0
		/// ammo only a click plays; callers never reach here with -1.
		/// </summary>
		private void CreateShotEntity(Point shotDirection, Point offset)
		{
			if (StunnerAmmo > 0)
			{
				this.PlaySound("data/sound/shoot.ogg");
				new ShotEntity(ViewManager, View, ShotOrigin.Keen, shotDirection)
				{
					Position = Position + offset,
				}.SetParent(Parent);

				StunnerAmmo--;
			}
			else
			{
				this.PlaySound("data/sound/click.ogg");
			}
		}

		/// <summary>
		/// The default timeline is 6 updates before the shot and 12 after (18 total). A remainTime
		/// of 12 or less means the shot already fired in the air, so only the rest is waited out; 0
		/// stands at once. Example: an unfired air shot with 2 left arrives as 14, fires after 2,
		/// then waits 12.
		/// </summary>
		private IdleBehavior CreateShootBehaviorFromGround(Point shotDirection, int remainTime = -1) // Direction must be -1 or 1 for horizontal shot; -1 or 1 for vertical shot
		{
			if (remainTime < 0)
			{
				remainTime = PRESHOOT_DELAY + SHOOT_DELAY;
			}
			else if (remainTime == 0)
			{
				return CreateStandBehavior();
			}

			IdleBehavior result;
			// A downward shot from the ground only arrives here from an air shot that landed, so
			// it keeps the jumping shoot animation and the air offset.
			if (shotDirection.Y > 0)
			{
				result = new IdleBehavior(this, ANIMATION_JUMP_SHOOT, 4);
			}
			else
			{
				result = new IdleBehavior(this, ANIMATION_SHOOT, 4);
			}
			result.SetAnimationDirection(shotDirection);

			if (remainTime <= SHOOT_DELAY)
			{
				result.TimerDuration = remainTime;
				result.OnTimer = () =>
				{
					Behavior = CreateStandBehavior();
					return BehaviorEventResult.Terminate;
				};
			}
			else
			{
				result.TimerDuration = remainTime - SHOOT_DELAY;
				result.OnTimer = () =>
				{
					Point offset;
					if (shotDirection.Y < 0)
					{
						offset = SHOOT_GROUND_UP_OFFSET;
					}
					else if (shotDirection.Y > 0)
					{
						offset = SHOOT_AIR_DOWN_OFFSET;
					}
					else
					{
						offset = new Point(SHOOT_GROUND_HORIZONTAL_OFFSET.X * Direction, SHOOT_GROUND_HORIZONTAL_OFFSET.Y);
					}

					CreateShotEntity(shotDirection, offset);

					result.TimerDuration = SHOOT_DELAY;
					result.OnTimer = () =>
					{
						Behavior = CreateStandBehavior();
						return BehaviorEventResult.Terminate;
					};
					return BehaviorEventResult.Continue;
				};
			}
			return result;
		}

		/// <summary>
		/// The animation suffix picks a direction: U has priority, then L, then D, otherwise R.
		/// CopyParamsAndEventsFrom keeps the current physics. OnUpdate is cleared, so there is no
		/// steering or input until the shot state ends.
		/// </summary>
		private MomentumBehavior CreateShootBehaviorFromAir(Point shotDirection) // Shot Y -1: up, 0: sideways, 1: down
		{
			string dir;
			if (shotDirection.Y < 0) dir = "U";
			else if (shotDirection.X < 0) dir = "L";
			else if (shotDirection.Y > 0) dir = "D";
			else dir = "R";

			// _AirShotFired is shared with the air throw and records whether this action's shot
			// has left yet, which the landing handler needs.
			_AirShotFired = false;
			var result = new MomentumBehavior(this, ANIMATION_JUMP_SHOOT + dir, 0);
			result.CopyParamsAndEventsFrom(Behavior);
			result.OnHitFloor = () =>
			{
				// Landing passes the time left in the current phase: the rest of SHOOT_DELAY after
				// firing, or the rest of the pre-shot wait plus 12 before. The ground state then
				// continues the same timeline.
				Behavior = CreateShootBehaviorFromGround(shotDirection, _AirShotFired ? result.TimerDuration : result.TimerDuration + SHOOT_DELAY);
				return BehaviorEventResult.Terminate;
			};
			result.Acceleration.X = 0; // Just in case Shoot got triggered on a walk to stand transition
			result.OnUpdate = null;
			result.TimerDuration = PRESHOOT_DELAY;
			result.OnTimer = () =>
			{
				Point offset;
				if (shotDirection.Y < 0)
				{
					offset = SHOOT_AIR_UP_OFFSET;
				}
				else if (shotDirection.Y > 0)
				{
					offset = SHOOT_AIR_DOWN_OFFSET;
				}
				else
				{
					// A sideways air shot uses the ground X offset with the air Y offset (-20).
					offset = new Point(SHOOT_GROUND_HORIZONTAL_OFFSET.X * Direction, SHOOT_AIR_HORIZONTAL_OFFSET.Y);
				}

				CreateShotEntity(shotDirection, offset);
				_AirShotFired = true;

				result.TimerDuration = SHOOT_DELAY;
				result.OnTimer = () =>
				{
					// After the 12-update recovery, Keen resumes as a jump or fall with his
					// current momentum.
					Behavior = CreateJumpBehaviorFromOtherMomentumBehavior();
					return BehaviorEventResult.Terminate;
				};
				return BehaviorEventResult.Continue;
			};
			return result;
		}

		/// <summary>
		/// Keen keeps facing left or right while the animation direction carries the shot's
		/// vertical part. After the recovery Keen returns to climbing.
		/// </summary>
		private IdleBehavior CreateShootBehaviorFromPole(Point shotDirection) // Direction must be -1 or 1 for horizontal shot; -1 or 1 for vertical shot
		{
			var result = new IdleBehavior(this, ANIMATION_CLIMB_SHOOT, 8);
			result.SetAnimationDirection(new Point(Direction < 0 ? -1 : 1, shotDirection.Y));
			result.TimerDuration = PRESHOOT_DELAY;
			result.OnTimer = () =>
			{
				Point offset;
				if (shotDirection.Y < 0)
				{
					offset = new Point(SHOOT_POLE_UP_OFFSET.X * Direction, SHOOT_POLE_UP_OFFSET.Y);
				}
				else if (shotDirection.Y > 0)
				{
					offset = new Point(SHOOT_POLE_DOWN_OFFSET.X * Direction, SHOOT_POLE_DOWN_OFFSET.Y);
				}
				else
				{
					offset = new Point(SHOOT_POLE_HORIZONTAL_OFFSET.X * Direction, SHOOT_POLE_HORIZONTAL_OFFSET.Y);
				}

				CreateShotEntity(shotDirection, offset);

				result.TimerDuration = SHOOT_DELAY;
				result.OnTimer = () =>
				{
					Behavior = CreateClimbBehavior();
					return BehaviorEventResult.TerminateAndUpdateAgain;
				};
				return BehaviorEventResult.Continue;
			};
			return result;
		}

		/// <summary>
		/// Same timeline as CreateShootBehaviorFromGround, with ThrowGrapplingHook in place of the
		/// shot. The remainTime values arrive from CreateThrowBehaviorFromAir on landing.
		/// </summary>
		private IdleBehavior CreateThrowBehaviorFromGround(Point throwDirection, int remainTime = -1) // Direction must be -1 or 1 for horizontal shot; -1 or 1 for vertical shot
		{
			if (remainTime < 0)
			{
				remainTime = PRESHOOT_DELAY + SHOOT_DELAY;
			}
			else if (remainTime == 0)
			{
				return CreateStandBehavior();
			}

			string animName;
			if (throwDirection.Y == 0)
			{
				animName = ANIMATION_THROW_LONG;
			}
			else
			{
				animName = ANIMATION_THROW_SHORT;
			}

			Point animDirection = throwDirection;
			// Diagonal throws are animated as sideways throws by dropping the vertical part when X
			// is nonzero.
			if (animDirection.X != 0) animDirection.Y = 0;

			IdleBehavior result = new IdleBehavior(this, animName, 4);
			result.SetAnimationDirection(animDirection);

			if (remainTime <= SHOOT_DELAY)
			{
				result.TimerDuration = remainTime;
				result.OnTimer = () =>
				{
					Behavior = CreateStandBehavior();
					return BehaviorEventResult.Terminate;
				};
			}
			else
			{
				result.TimerDuration = remainTime - SHOOT_DELAY;
				result.OnTimer = () =>
				{
					ThrowGrapplingHook(throwDirection);

					result.TimerDuration = SHOOT_DELAY;
					result.OnTimer = () =>
					{
						Behavior = CreateStandBehavior();
						return BehaviorEventResult.Terminate;
					};
					return BehaviorEventResult.Continue;
				};
			}
			return result;
		}

		/// <summary>
		/// The animation suffix is L or R whenever X is nonzero, otherwise U or D. The physics
		/// carry over with horizontal acceleration cleared and input ignored until the throw ends.
		/// </summary>
		private MomentumBehavior CreateThrowBehaviorFromAir(Point throwDirection) // throwDirection must be any normalized vector of two ints
		{
			string animName;
			if (throwDirection.Y == 0)
			{
				animName = ANIMATION_THROW_LONG;
			}
			else
			{
				animName = ANIMATION_THROW_SHORT;
			}

			if (throwDirection.X < 0)
			{
				animName += "L";
			}
			else if (throwDirection.X > 0)
			{
				animName += "R";
			}
			else if (throwDirection.Y < 0)
			{
				animName += "U";
			}
			else
			{
				animName += "D";
			}

			MomentumBehavior result = new MomentumBehavior(this, animName, 0);
			result.CopyParamsAndEventsFrom(Behavior);
			result.Acceleration.X = 0; // Just in case Shoot got triggered on a walk to stand transition

			_AirShotFired = false;
			result.OnUpdate = null;
			result.TimerDuration = PRESHOOT_DELAY;

			result.OnHitFloor = () =>
			{
				Behavior = CreateThrowBehaviorFromGround(throwDirection, _AirShotFired ? result.TimerDuration : result.TimerDuration + SHOOT_DELAY);
				return BehaviorEventResult.Terminate;
			};

			result.OnTimer = () =>
			{
				ThrowGrapplingHook(throwDirection);
				
				_AirShotFired = true;

				result.TimerDuration = SHOOT_DELAY;
				result.OnTimer = () =>
				{
					Behavior = CreateJumpBehaviorFromOtherMomentumBehavior();
					return BehaviorEventResult.Terminate;
				};

				return BehaviorEventResult.Continue;
			};

			return result;
		}

		/// <summary>
		/// Swimming caps momentum at ±128 on both axes. Gravity is
		/// MomentumBehavior.UNDERWATER_GRAVITY_FACTOR, but HandleUpdateSwimming overwrites
		/// Acceleration every update. A bubble timer runs every SWIM_BUBBLE_FREQUENCY (75) updates.
		/// </summary>
		private MomentumBehavior CreateSwimBehavior()
		{
			var result = new MomentumBehavior(this, ANIMATION_SWIM, 2);

			result.LastNonZeroMomentumIndividual = new Point(Direction, 0);
			result.Acceleration = new Point(0, MomentumBehavior.UNDERWATER_GRAVITY_FACTOR);
			result.PlatformHandling = true;
			result.MinMomentumX = -128;
			result.MaxMomentumX = 128;
			result.MinMomentumY = -128;
			result.MaxMomentumY = 128;
			result.OnUpdate = () => HandleUpdateSwimming();
			result.TimerDuration = SWIM_BUBBLE_FREQUENCY;
			result.OnTimer = () => HandleTimerSwimming();

			return result;
		}

		private BehaviorEventResult HandleTimerSwimming()
		{
			var bubble = new DecorationEntity(ViewManager, View, "data/sprites/bubble.txt");
			bubble.InternalPosition = InternalPosition + new Point(SWIM_BUBBLE_OFFSET.X * Direction, SWIM_BUBBLE_OFFSET.Y);
			bubble.SetSuspendWhenOutsideView(false);
			bubble.SetRenderPriority(Constants.PRIORITY_TO_FRONT_ENTITIES);
			// The animation is "Small" plus a random suffix. The horizontal drift is
			// SWIM_BUBBLE_MOMENTUM_X times a random value from GetRandomValue(-1, 1).
			var bubbleBehavior = new MomentumBehavior(bubble, BUBBLE_ANIMATION_PREFIX + Randomizer.GetRandomValue(0, BUBBLE_ANIMATION_SUFFIXES - 1).ToString(), 0);
			bubbleBehavior.Momentum.X = SWIM_BUBBLE_MOMENTUM_X * Randomizer.GetRandomValue(-1, 1);
			bubbleBehavior.Momentum.Y = -SWIM_BUBBLE_MOMENTUM_Y;
			// The bubble is removed once it rises past the map top, touches any water boundary, or
			// hits a ceiling, floor or wall.
			bubbleBehavior.OnUpdate = () =>
			{
				if (bubble.InternalPosition.Y < 0)
				{
					bubble.Remove = true;
				}

				bool hitsWaterBoundary = Parent.Children.Any(e =>
				{
					return e is WaterBoundaryEntity water && bubble.IsCollidingWith(water);
				});

				if (hitsWaterBoundary)
				{
					bubble.Remove = true;
				}

				if (bubble.Remove)
				{
					return BehaviorEventResult.Terminate;
				}
				else
				{
					return BehaviorEventResult.Continue;
				}
			};
			bubbleBehavior.OnHitCeiling = () =>
			{
				bubble.Remove = true;
				return BehaviorEventResult.Terminate;
			};
			bubbleBehavior.OnHitFloor = () =>
			{
				bubble.Remove = true;
				return BehaviorEventResult.Terminate;
			};
			bubbleBehavior.OnHitWall = (_) =>
			{
				bubble.Remove = true;
				return BehaviorEventResult.Terminate;
			};
			bubble.Behavior = bubbleBehavior;
			bubble.SetParent(Parent);

			this.PlaySound("data/sound/bubbles.ogg");
			// The timer is rearmed for the next bubble.
			Behavior.TimerDuration = SWIM_BUBBLE_FREQUENCY;

			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleUpdateSwimming()
		{
			var swimBehavior = (MomentumBehavior)Behavior;

			int horizontalDirection = GetInputHorizontalDirection();
			int verticalDirection = GetInputVerticalDirection();

			// Jump gives a burst only while both axes are within SWIM_MOMENTUM_CAP (64), so bursts
			// cannot be chained. Held axes jump to ±128; an axis with no input keeps its momentum.
			if (MappedInput.GetStatus(KeyFunctions.Jump) == ButtonStatus.Pressed && Math.Abs(swimBehavior.Momentum.X) <= SWIM_MOMENTUM_CAP && Math.Abs(swimBehavior.Momentum.Y) <= SWIM_MOMENTUM_CAP)
			{
				// Flips the frame parity (0→1, 1→0, 2→1, 3→0), switching the swim stroke pose.
				SpriteInstance.FrameIndex = 1 - SpriteInstance.FrameIndex % 2;

				if (horizontalDirection != 0)
				{
					swimBehavior.Momentum.X = horizontalDirection * SWIM_BURST_MOMENTUM;
				}

				if (verticalDirection != 0)
				{
					swimBehavior.Momentum.Y = verticalDirection * SWIM_BURST_MOMENTUM;
				}
			}

			Point swimAcceleration = new Point(horizontalDirection * SWIM_ACCELERATION, verticalDirection * SWIM_ACCELERATION);

			// Positive Y is downward, so with no vertical input Keen sinks slowly.
			if (swimAcceleration.Y == 0)
			{
				swimAcceleration.Y = 2; // Water friction
			}

			// Above the cap, unless the player pushes against it, momentum loses up to 2 per
			// update. With no input it always decays by up to 2 toward zero. Example: a 128 burst
			// held forward falls back to 64 over 32 updates.
			if (Math.Abs(swimBehavior.Momentum.X) > SWIM_MOMENTUM_CAP && Math.Sign(swimAcceleration.X) != -Math.Sign(swimBehavior.Momentum.X) || horizontalDirection == 0)
			{
				swimAcceleration.X = Math.Min(Math.Abs(swimBehavior.Momentum.X), SWIM_BURST_DECELERATION) * -Math.Sign(swimBehavior.Momentum.X);
			}

			// With no vertical input, sinking faster than 32 gets -2 against the +2 drift, so the
			// sink speed settles around 32.
			if (Math.Abs(swimBehavior.Momentum.Y) > SWIM_MOMENTUM_CAP && Math.Sign(swimAcceleration.Y) != -Math.Sign(swimBehavior.Momentum.Y) || (verticalDirection == 0 && swimBehavior.Momentum.Y > SWIM_GRAVITY_MOMENTUM_CAP))
			{
				swimAcceleration.Y = Math.Min(Math.Abs(swimBehavior.Momentum.Y), SWIM_BURST_DECELERATION) * -Math.Sign(swimBehavior.Momentum.Y);
			}

			var resultMomentum = swimBehavior.Momentum + swimAcceleration;
			// Acceleration that would carry an axis past the cap from inside it is cut to land
			// exactly on the cap. Example: momentum 60 plus 8 becomes plus 4, reaching 64.
			if (Math.Abs(swimBehavior.Momentum.X) <= SWIM_MOMENTUM_CAP && Math.Abs(resultMomentum.X) > SWIM_MOMENTUM_CAP && Math.Sign(resultMomentum.X) == Math.Sign(swimAcceleration.X))
			{
				swimAcceleration.X = (SWIM_MOMENTUM_CAP - Math.Abs(swimBehavior.Momentum.X)) * Math.Sign(swimAcceleration.X);
			}

			if (Math.Abs(swimBehavior.Momentum.Y) <= SWIM_MOMENTUM_CAP && Math.Abs(resultMomentum.Y) > SWIM_MOMENTUM_CAP && Math.Sign(resultMomentum.Y) == Math.Sign(swimAcceleration.Y))
			{
				swimAcceleration.Y = (SWIM_MOMENTUM_CAP - Math.Abs(swimBehavior.Momentum.Y)) * Math.Sign(swimAcceleration.Y);
			}

			swimBehavior.Acceleration = swimAcceleration;

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Keen is invincible for the whole action; HandleFlipSwitchTimer sets InvincibleTime back
		/// to 0.
		/// </summary>
		public void FlipSwitch(int centerX, int switchIndex)
		{
			Behavior = CreateFlipSwitchBehavior(centerX, switchIndex);
			InvincibleTime = int.MaxValue;
		}

		private IdleBehavior CreateFlipSwitchBehavior(int centerX, int switchIndex)
		{
			var result = new IdleBehavior(this, ANIMATION_ENTER_DOOR, 0);
			result.SetFrameIndex(0);

			bool flipped = false;

			// flipped is a local captured by the closure and passed by ref each update, so the
			// switch fires once per behavior even though UpdateFlipSwitch runs every update.
			result.OnUpdate = () => UpdateFlipSwitch(centerX, switchIndex, ref flipped);
			result.TimerDuration = FLIP_SWITCH_TIME;
			result.OnTimer = () => HandleFlipSwitchTimer();

			return result;
		}

		/// <summary>
		/// Slides 96 internal units per update toward centerX; Min and Max stop exactly on it. The
		/// switch fires once, on the first centered update, with a click, or a fail sound when
		/// switchIndex is negative or the view is not gameplay.
		/// </summary>
		private BehaviorEventResult UpdateFlipSwitch(int centerX, int switchIndex, ref bool flipped)
		{
			if (InternalPosition.X < centerX)
			{
				InternalPosition = new Point(Math.Min(InternalPosition.X + FLIP_SWITCH_SLIDE_SPEED, centerX), InternalPosition.Y);
			}
			else if (InternalPosition.X > centerX)
			{
				InternalPosition = new Point(Math.Max(InternalPosition.X - FLIP_SWITCH_SLIDE_SPEED, centerX), InternalPosition.Y);
			}

			if (InternalPosition.X == centerX)
			{
				if (!flipped)
				{
					flipped = true;

					if (View is GameplayView gameplayView && switchIndex >= 0)
					{
						this.PlaySound("data/sound/click.ogg");
						gameplayView.ApplySwitch(switchIndex);
					}
					else
					{
						this.PlaySound("data/sound/fail.ogg");
					}
				}
			}
			else
			{
				// The 30-update timer is restarted while Keen is still sliding, so the wait is
				// counted from his arrival.
				Behavior.TimerDuration = FLIP_SWITCH_TIME;
			}

			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleFlipSwitchTimer()
		{
			Behavior = CreateStandBehavior();
			InvincibleTime = 0;
			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		public void PlaceGem(int centerX, int switchIndex)
		{
			Behavior = CreatePlaceGemBehavior(centerX, switchIndex);
			InvincibleTime = int.MaxValue;
		}

		private IdleBehavior CreatePlaceGemBehavior(int centerX, int switchIndex)
		{
			var result = new IdleBehavior(this, ANIMATION_ENTER_DOOR, 0);
			result.SetFrameIndex(0);

			bool flipped = false;

			result.OnUpdate = () => UpdatePlaceGem(centerX, switchIndex, ref flipped);
			result.TimerDuration = FLIP_SWITCH_TIME;
			result.OnTimer = () => HandlePlaceGemTimer();

			return result;
		}

		private BehaviorEventResult UpdatePlaceGem(int centerX, int switchIndex, ref bool flipped)
		{
			if (InternalPosition.X < centerX)
			{
				InternalPosition = new Point(Math.Min(InternalPosition.X + FLIP_SWITCH_SLIDE_SPEED, centerX), InternalPosition.Y);
			}
			else if (InternalPosition.X > centerX)
			{
				InternalPosition = new Point(Math.Max(InternalPosition.X - FLIP_SWITCH_SLIDE_SPEED, centerX), InternalPosition.Y);
			}

			if (InternalPosition.X == centerX)
			{
				if (!flipped)
				{
					flipped = true;

					if (View is GameplayView gameplayView && switchIndex >= 0)
					{
						this.PlaySound("data/sound/door_open.ogg");

						// Only GemHolderEntity siblings with this SwitchIndex that Keen overlaps
						// are marked Full before the switch is applied.
						foreach (var c in Parent.Children.Where(c => c is GemHolderEntity gemHolder && gemHolder.SwitchIndex == switchIndex && IsCollidingWith(gemHolder)).Cast<GemHolderEntity>())
						{
							c.Full = true;
						}

						gameplayView.ApplySwitch(switchIndex);
					}
					else
					{
						this.PlaySound("data/sound/fail.ogg");
					}
				}
			}
			else
			{
				Behavior.TimerDuration = FLIP_SWITCH_TIME;
			}

			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandlePlaceGemTimer()
		{
			Behavior = CreateStandBehavior();
			InvincibleTime = 0;
			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		public void OpenDoor(int centerX, int linkIndex)
		{
			Behavior = CreateOpenDoorBehavior(centerX, linkIndex);
			InvincibleTime = int.MaxValue;
		}

		/// <summary>
		/// The timer reuses HandleFlipSwitchTimer, which does the same as the gem timer: stand and
		/// clear invincibility.
		/// </summary>
		private IdleBehavior CreateOpenDoorBehavior(int centerX, int linkIndex)
		{
			var result = new IdleBehavior(this, ANIMATION_ENTER_DOOR, 0);
			result.SetFrameIndex(0);

			bool opened = false;

			result.OnUpdate = () => UpdateOpenDoor(centerX, linkIndex, ref opened);
			result.TimerDuration = FLIP_SWITCH_TIME;
			result.OnTimer = () => HandleFlipSwitchTimer();

			return result;
		}

		private BehaviorEventResult UpdateOpenDoor(int centerX, int switchIndex, ref bool opened)
		{
			if (InternalPosition.X < centerX)
			{
				InternalPosition = new Point(Math.Min(InternalPosition.X + FLIP_SWITCH_SLIDE_SPEED, centerX), InternalPosition.Y);
			}
			else if (InternalPosition.X > centerX)
			{
				InternalPosition = new Point(Math.Max(InternalPosition.X - FLIP_SWITCH_SLIDE_SPEED, centerX), InternalPosition.Y);
			}

			if (InternalPosition.X == centerX)
			{
				if (!opened)
				{
					opened = true;

					// Opening needs a keycard and uses one up. Without a card the fail sound plays
					// and nothing opens.
					if (View is GameplayView gameplayView && switchIndex >= 0 && Keycards > 0)
					{
						Keycards--;
						this.PlaySound("data/sound/door_open.ogg");
						gameplayView.ApplySwitch(switchIndex);
					}
					else
					{
						this.PlaySound("data/sound/fail.ogg");
					}
				}
			}
			else
			{
				Behavior.TimerDuration = FLIP_SWITCH_TIME;
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Keen slides to the door center, climbs in while the animation plays, and
		/// HandleEnterDoorAnimationFinish moves or exits him. InvincibleTime stays at int.MaxValue
		/// until then.
		/// </summary>
		public void EnterDoor(int centerX, Point targetPosition)
		{
			Behavior = CreateEnterDoorBehavior(centerX, targetPosition);
			InvincibleTime = int.MaxValue;
		}

		private IdleBehavior CreateEnterDoorBehavior(int centerX, Point targetPosition)
		{
			return new IdleBehavior(this, ANIMATION_ENTER_DOOR, 0)
			{
				OnUpdate = () => UpdateEnterDoor(centerX),
				OnAnimationEnd = () => HandleEnterDoorAnimationFinish(targetPosition)
			};
		}

		private BehaviorEventResult UpdateEnterDoor(int centerX)
		{
			if (InternalPosition.X < centerX)
			{
				InternalPosition = new Point(Math.Min(InternalPosition.X + ENTER_DOOR_SLIDE_SPEED, centerX), InternalPosition.Y);
			}
			else if (InternalPosition.X > centerX)
			{
				InternalPosition = new Point(Math.Max(InternalPosition.X - ENTER_DOOR_SLIDE_SPEED, centerX), InternalPosition.Y);
			}

			if (InternalPosition.X == centerX)
			{
				// The step sounds start on the first centered update; once OnTimer is set the step
				// handlers keep calling each other.
				if (Behavior.OnTimer == null)
				{
					// Sound already starts one frame before reaching the center so skip the first sound here
					Behavior.TimerDuration = 1;
					Behavior.OnTimer = () => HandleWalkSound1();
				}

				// While centered, Keen moves up 40 internal units per update into the doorway.
				InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - ENTER_DOOR_MOVE_UP_SPEED);
			}
			else
			{
				// The sprite is held on frame 0 while sliding, so the walk-in animation starts
				// only once Keen is centered.
				SpriteInstance.FrameIndex = 0;
			}

			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleEnterDoorAnimationFinish(Point targetPosition)
		{
			bool mustExitThroughLevel = false;

			// A target of (0, 0) means leaving the level when in a gameplay view. In any other
			// view Keen stands in place without moving.
			if (targetPosition.X == 0 && targetPosition.Y == 0)
			{
				if (View is GameplayView gameplayView)
				{
					mustExitThroughLevel = true;
					gameplayView.CompleteLevel();
				}
			}
			else
			{
				InternalPosition = targetPosition;
			}

			if (!mustExitThroughLevel)
			{
				Behavior = CreateStandBehavior();

				// After a door Keen gets 45 updates of grace, and the camera jumps to the new
				// position.
				InvincibleTime = EXIT_DOOR_GRACE_PERIOD;
				View.ScrollEntity.InstantJumpNextUpdate = true;
			}

			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		public void Stun(int scrollImpact = 0)
		{
			// The scroll push applies even when no stun follows.
			_ScrollTargetOffset.Y = Math.Clamp(_ScrollTargetOffset.Y + scrollImpact, -SCROLL_VERTICAL_OFFSET_CAP, SCROLL_VERTICAL_OFFSET_CAP);

			// A stun needs Keen on the ground, not swimming, not dying, not invincible and without
			// god mode.
			if (IsObstructed(EntityHitboxEdge.Bottom) && !IsSwimming && !IsDying && InvincibleTime <= 0 && !Cheats.GodMode)
			{
				Behavior = CreateStunnedBehavior();
			}
		}

		private IdleBehavior CreateStunnedBehavior()
		{
			return new IdleBehavior(this, ANIMATION_STUNNED, 0)
			{
				TimerDuration = STUN_DURATION,
				OnTimer = () =>
				{
					Behavior = CreateStandBehavior();
					return BehaviorEventResult.Terminate;
				},
				OnNoGround = () =>
				{
					Behavior = CreateJumpBehavior(true, 0);
					return BehaviorEventResult.TerminateAndUpdateAgain;
				}
			};
		}

		/// <summary>
		/// Restarts the death with half the fall acceleration; a final death is also hidden.
		/// </summary>
		public void ConfirmDopefishDeath()
		{
			if (IsDying)
			{
				if (Lives <= 0)
				{
					Hidden = true;
				}

				var dieBehavior = CreateDieBehavior();
				dieBehavior.Acceleration.Y /= 2;
				Behavior = dieBehavior;
			}
		}

		public void Die(KeenDeathForceLevel forceLevel = KeenDeathForceLevel.None, bool ignoreGodMode = false, KeenDeath deathType = KeenDeath.Normal) // "None" just grants invincibility after being hit; "IgnoreDying" immediately removes a life as soon as it detects a collision with a deadly enemy; "InstantKill" removes all lives left; "InstantRemove" immediately removes Keen from the level
		{
			// Every call, even one that takes no life, marks this cycle as having an attempt,
			// which keeps DoUpdate's suspension window refreshed.
			_AttemptedDeathLastCycle = true;
			bool godMode = Cheats.GodMode && !ignoreGodMode;
			bool attemptDeath;

			switch (forceLevel)
			{
				case KeenDeathForceLevel.None:
					// None respects dying, god mode and invincibility. IgnoreGracePeriod skips
					// only the invincibility check. IgnoreDying and InstantKill can hit an already
					// dying Keen while lives remain.
					attemptDeath = !IsDying && !godMode && InvincibleTime <= 0;
					break;

				case KeenDeathForceLevel.IgnoreGracePeriod:
					attemptDeath = !IsDying && !godMode;
					break;

				case KeenDeathForceLevel.IgnoreDying:
					attemptDeath = (Lives > 0 || !IsDying) && !godMode;
					break;

				case KeenDeathForceLevel.InstantKill:
					attemptDeath = (Lives > 0 || !IsDying) && !godMode;

					if (attemptDeath)
					{
						_SuspendDeathInflictionTime = 0;
						// Adds all but one remaining life here; the common path below takes the
						// last one. Example: 3 lives add 2, Lives is set to 0, then becomes -1 and
						// adds 1, for 3 in total.
						ViewManager.SaveData.LivesLostCount += Lives - 1;
					}
					Lives = 0;
					break;

				// Records the death and all remaining lives, then suspends Keen without a die
				// animation.
				case KeenDeathForceLevel.InstantRemove:
					attemptDeath = false;

					if (!godMode)
					{
						ViewManager.SaveData.DeathCount++;
						ViewManager.SaveData.LivesLostCount += Lives;
						Suspended = true;
						ViewManager.AudioManager.Music.StopMusic();
						this.PlaySound("data/sound/death.ogg");
					}
					break;

				default:
					attemptDeath = false;
					break;
			}

			if (attemptDeath)
			{
				// Outside the suspension window a life is taken and the window is refilled, so
				// further attempts during the next 5 quiet updates cost nothing.
				if (_SuspendDeathInflictionTime <= 0)
				{
					Hidden = false;
					_SuspendDeathInflictionTime = DEATH_SUSPEND_TIME;
					Lives--;
					ViewManager.SaveData.LivesLostCount++;

					if (Lives <= 0)
					{
						ViewManager.SaveData.DeathCount++;
						ViewManager.AudioManager.Music.StopMusic();
						this.PlaySound("data/sound/death.ogg");
					}
					else
					{
						this.PlaySound("data/sound/take_hit.ogg");
					}

					// Stored before the die behavior replaces swimming, so HandleDieHitFloor knows
					// whether to swim or stand afterwards.
					_SwimAfterRecover = IsSwimming;
					Behavior = CreateDieBehavior();

					if (deathType == KeenDeath.Dopefish && Lives <= 0)
					{
						// Stop moving at all and do not add gravity so Keen will never fall off the screen in a never-ending death animation
						var die = (MomentumBehavior)Behavior;
						die.Momentum = new Point(0, 0);
						die.Acceleration = new Point(0, 0);
						die.OnUpdate = null;
					}

					// Keeps the speed from CreateDieBehavior but forces its sign away from the
					// hazard found in CheckForDeadlyTiles.
					if (deathType == KeenDeath.ForceLeft || deathType == KeenDeath.ForceRight)
					{
						int dir = (deathType == KeenDeath.ForceLeft) ? -1 : 1;
						var die = (MomentumBehavior)Behavior;
						die.Momentum.X = dir * Math.Abs(die.Momentum.X);
					}
				}
			}
		}

		/// <summary>
		/// The death animation matches the surface: swimming or an ongoing swim death uses the
		/// swimming death. Keen is thrown up at -192, backward at 64 relative to his facing, with
		/// acceleration 8.
		/// </summary>
		private MomentumBehavior CreateDieBehavior()
		{
			string animationName;

			if (Behavior.BaseAnimationName == ANIMATION_SWIM || Behavior.BaseAnimationName == ANIMATION_DIE_SWIMMING)
			{
				animationName = ANIMATION_DIE_SWIMMING;
			}
			else
			{
				animationName = ANIMATION_DIE;
			}

			var result = new MomentumBehavior(this, animationName, 0);

			// Start with inverted flashing frame if Keen dies while flashing
			if (Behavior.BaseAnimationName == ANIMATION_DIE || Behavior.BaseAnimationName == ANIMATION_DIE_SWIMMING)
			{
				// A death during another death starts on the other of the two flashing frames;
				// otherwise the starting frame is random.
				result.SetAnimationFrameIndex(1 - Behavior.AnimationFrame);
			}
			else
			{
				result.SetAnimationFrameIndex(Randomizer.GetRandomValue(0, 1));
			}

			result.Momentum = new Point(-Direction * DIE_HORIZONTAL_SPEED, -DIE_VERTICAL_SPEED);
			result.Acceleration = new Point(0, AERIAL_HORIZONTAL_ACCELERATION * 2);

			// When the player has no lives left, he should just bounce around aimlessly, e.g. like a Dopefish would bite him
			if (Lives <= 0)
			{
				result.OnHitCeiling = null;
				result.OnHitWall = null;
				result.OnHitFloor = null;
			}
			else
			{
				// With lives left, walls bounce Keen back, and landing ends the death on the
				// ground.
				result.OnHitWall = (direction) => HandleDieHitWall(direction);
				result.OnHitFloor = () => HandleDieHitFloor();
				result.PlatformHandling = true;
			}

			result.OnUpdate = () => HandleUpdateDie();
			return result;
		}

		/// <summary>
		/// If horizontal speed ever reaches 0, it is set again to 64 backward from the facing.
		/// </summary>
		private BehaviorEventResult HandleUpdateDie()
		{
			if (((MomentumBehavior)Behavior).Momentum.X == 0)
			{
				((MomentumBehavior)Behavior).Momentum.X = -Direction * DIE_HORIZONTAL_SPEED;
			}

			if (Lives <= 0)
			{
				// A final death suspends Keen once his top is more than a tile below the view
				// bottom.
				if (AbsoluteCollisionRectangle.Top > View.ViewRectangle.Bottom + TILE_SIZE)
				{
					Suspended = true;
					return BehaviorEventResult.Terminate;
				}
			}

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Flipping _LastValidDirection too makes Direction-based momentum follow the new heading
		/// when the die animation has no L or R suffix.
		/// </summary>
		private BehaviorEventResult HandleDieHitWall(int direction)
		{
			((MomentumBehavior)Behavior).Momentum.X *= -1;
			_LastValidDirection = -_LastValidDirection;
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Recovery grants AFTER_DEATH_GRACE_PERIOD (30) updates of invincibility and clears the
		/// suspension window.
		/// </summary>
		private BehaviorEventResult HandleDieHitFloor()
		{
			InvincibleTime = AFTER_DEATH_GRACE_PERIOD;

			if (_SwimAfterRecover)
			{
				Behavior = CreateSwimBehavior();
			}
			else
			{
				Behavior = CreateStandBehavior();
			}

			_SuspendDeathInflictionTime = 0;

			// If back on land and Keen was hit by an enemy while in the water, he should die again because the enemy gets restored
			Rectangle checkRect = GetEdgeCheckRectangle(EntityHitboxEdge.Bottom);
			checkRect.Y--;

			if (Parent.Children.Any(e =>
			{
				return e is WaterBoundaryEntity water && checkRect.Intersects(water.AbsoluteCollisionRectangle);
			}))
			{
				Die(KeenDeathForceLevel.IgnoreDying);
			}

			return BehaviorEventResult.TerminateAndUpdateAgain;
		}

		/// <summary>
		/// Adds obstructions to the base collision: water boundaries below (without the wetsuit),
		/// rideable entities below, and unbroken fuses on any side. Only then does the base tile
		/// check run.
		/// </summary>
		public override bool IsObstructed(EntityHitboxEdge direction, bool slopeHandling = true, bool platformHandling = true)
		{
			// A water boundary one pixel under the feet counts as floor when Keen lacks the
			// wetsuit, unless this is a death with no lives left, which must fall through.
			if (direction == EntityHitboxEdge.Bottom && !HasWetsuit)
			{
				if (!IsDying || Lives > 0)
				{
					Rectangle checkRect = GetEdgeCheckRectangle(EntityHitboxEdge.Bottom);
					checkRect.Y--;

					if (Parent.Children.Any(e =>
					{
						return e is WaterBoundaryEntity waterBoundary && checkRect.Intersects(waterBoundary.AbsoluteCollisionRectangle);
					}))
					{
						return true;
					}
				}
			}

			// A ridden entity is floor only while Keen is not moving up, so jumps from it are not
			// blocked. Non-momentum states always count it.
			if (direction == EntityHitboxEdge.Bottom && !IsDying && GetRidingBaseEntity() != null)
			{
				if (Behavior is MomentumBehavior momentumBehavior)
				{
					if (momentumBehavior.Momentum.Y >= 0)
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}

			// The cache is built once per Keen. Where is deferred, so each enumeration walks the
			// children list captured at that moment and applies the Broken filter again.
			if (_FuseEntityCache == null)
			{
				_FuseEntityCache = Parent.Children.Where(e => e is FuseEntity fuse && !fuse.Broken).Cast<FuseEntity>();
			}

			foreach (FuseEntity fuse in _FuseEntityCache)
			{
				if (!fuse.Broken)
				{
					EntityHitboxEdge checkEdge;

					switch (direction)
					{
						// Top and Bottom are tested with point rectangles; other edges use their
						// own rectangles.
						case EntityHitboxEdge.Top:
							checkEdge = EntityHitboxEdge.TopPoint;
							break;

						case EntityHitboxEdge.Bottom:
							checkEdge = EntityHitboxEdge.BottomPoint;
							break;

						default:
							checkEdge = direction;
							break;
					}

					Rectangle checkRect = GetEdgeCheckRectangle(checkEdge);

					if (checkRect.Intersects(fuse.AbsoluteCollisionRectangle))
					{
						// A pogo coming down faster than FuseEntity.BREAK_MOMENTUM is not blocked
						// by the fuse, so Keen passes into it.
						if (direction == EntityHitboxEdge.Bottom && IsPogoing)
						{
							if (Behavior is MomentumBehavior momentumBehavior)
							{
								if (momentumBehavior.Momentum.Y > FuseEntity.BREAK_MOMENTUM)
								{
									// Not solid because of moving so fast that we will break it anyway
									continue;
								}
							}
						}

						return true;
					}
				}
			}

			return base.IsObstructed(direction, slopeHandling, platformHandling);
		}

		/// <summary>
		/// Only vertical momentum carries into the swim, and downward speed is capped at 80 while
		/// upward speed is kept. During a death only the recovery mode changes.
		/// </summary>
		public void EnterWater()
		{
			_SwimAfterRecover = true;

			if (!IsDying)
			{
				Point prevMomentum = new Point(0, 0);

				if (Behavior is MomentumBehavior momentumBehavior)
				{
					prevMomentum = momentumBehavior.Momentum;
				}
				else if (Behavior is WalkBehavior walkBehavior)
				{
					prevMomentum.X = walkBehavior.Momentum;
				}

				var swimBehavior = CreateSwimBehavior();
				swimBehavior.Momentum.Y = Math.Min(prevMomentum.Y, 80);
				Behavior = swimBehavior;
			}
		}

		/// <summary>
		/// A living Keen leaves the water as a full jump in the held horizontal direction.
		/// </summary>
		public void ExitWater()
		{
			_SwimAfterRecover = false;

			if (!IsDying)
			{
				Behavior = CreateJumpBehavior(false, GetInputHorizontalDirection());
			}
		}
		/// <summary>
		/// Shot offsets are pixels added to Position; X is mirrored by Direction for sideways
		/// shots.
		/// </summary>
		private static readonly Point SHOOT_GROUND_HORIZONTAL_OFFSET = new Point(20, -18);
		private static readonly Point SHOOT_GROUND_UP_OFFSET = new Point(0, -40);

		private static readonly Point SHOOT_AIR_HORIZONTAL_OFFSET = new Point(20, -20);
		private static readonly Point SHOOT_AIR_UP_OFFSET = new Point(0, -40);
		private static readonly Point SHOOT_AIR_DOWN_OFFSET = new Point(0, -2);

		private static readonly Point SHOOT_POLE_HORIZONTAL_OFFSET = new Point(20, -16);
		private static readonly Point SHOOT_POLE_UP_OFFSET = new Point(-10, -40);
		private static readonly Point SHOOT_POLE_DOWN_OFFSET = new Point(-10, -2);

		private static readonly Point THROW_HOOK_GROUND_HORIZONTAL_OFFSET = new Point(0, -18); 
		private static readonly Point THROW_HOOK_GROUND_UP_OFFSET = new Point(0, -32);
		private static readonly Point THROW_HOOK_GROUND_DOWN_OFFSET = new Point(0, -16);
		/// <summary>
		/// These tables are indexed by hoist frame (0 to 3) and scaled by POSITION_FACTOR because
		/// they are applied to InternalPosition. The length of HOIST_FRAME_VERTICAL_OFFSETS also
		/// ends the hoist.
		/// </summary>
		private static readonly int[] HOIST_FRAME_HORIZONTAL_OFFSETS = new int[] { 0, 0, 6 * POSITION_FACTOR, 2 * POSITION_FACTOR };
		private static readonly int[] HOIST_FRAME_VERTICAL_OFFSETS = new int[] { 20 * POSITION_FACTOR, 4 * POSITION_FACTOR, 4 * POSITION_FACTOR, 3 * POSITION_FACTOR };
		/// <summary>
		/// Matched by exact type in GetRidingBaseEntity; Giks are handled there separately by their
		/// Rideable flag.
		/// </summary>
		private static readonly Type[] CAN_RIDE_ENTITIES = new Type[] { typeof(GoplatEntity), typeof(FallplatEntity), typeof(BounderEntity) };

		public const int INITIAL_LIVES = 5;
		public const int INITIAL_STUNNER_AMMO = 5;
		public const int EXTRA_LIVES_UPGRADE = 4;
		public const int EXTRA_AMMO_UPGRADE = 4;
		public const int AFTER_DEATH_GRACE_PERIOD = 30;

		private const int TILE_SIZE = Tileset.TILE_SIZE;
		private const int WALK_SPEED = 96;
		private const int WALK_SOUND_FREQUENCY = 10;

		private const int AERIAL_HORIZONTAL_ACCELERATION = 4;

		/// <summary>
		/// Set once in the constructor; it selects between map and level rules in DoUpdate and
		/// ApplyClipping.
		/// </summary>
		public readonly bool IsMapKeen;

		/// <summary>
		/// Scroll lean in internal position units; Y is clamped against SCROLL_VERTICAL_OFFSET_CAP
		/// and X holds the pogo shift.
		/// </summary>
		private Point _ScrollTargetOffset;
		/// <summary>
		/// Facing fallback for animations without an L or R suffix; it starts from the creation
		/// state.
		/// </summary>
		private int _LastValidDirection;

		private const int INITIAL_JUMP_SPEED = 160;
		private const int INITIAL_FALL_FROM_WALKING_HORIZONTAL_SPEED = 32;
		private const int JUMP_GRAVITY_DELAY = 15;

		private const int POGO_WHILE_WALKING_INITIAL_HORIZONTAL_MOMENTUM = 48;
		private const int POGO_SHIFT_LEFT = 5;
		private const int POGO_SHIFT_RIGHT = 4;
		private const int INITIAL_POGO_SPEED = 192;
		/// <summary>
		/// Horizontal speed given to the next pogo rebound. It is saved on the first floor contact,
		/// or set from walking when a pogo starts on the ground.
		/// </summary>
		private int _PogoMomentumBeforeLand;
		private const int POGO_GRAVITY_DELAY = 20;
		private const int POGO_REBOUND_DELAY = 4;
		private const int IGNORE_RIDE_AFTER_DROP_TIME = 20;

		private bool _AirShotFired;

		/// <summary>
		/// Updates a Jump press stays buffered while held.
		/// </summary>
		private const int JUMP_QUEUE_TIME = 6;

		/// <summary>
		/// Shot and throw timing: 6 updates before release and 12 after.
		/// </summary>
		private const int PRESHOOT_DELAY = 6;
		private const int SHOOT_DELAY = 12;

		private const int THROW_HOOK_HORIZONTAL_MOMENTUM_X = 14 * 16;
		private const int THROW_HOOK_HORIZONTAL_MOMENTUM_Y = 7 * 16;
		private const int THROW_HOOK_UP_MOMENTUM_Y = 20 * 16;
		private const int THROW_HOOK_DOWN_MOMENTUM_Y = 2 * 16;

		private const int HANG_CHECK_OFFSET = 4;
		private const int HANG_CHECK_HEIGHT = 4;
		private const int HANG_POSITION_X_OFFSET = 4;
		private const int HANG_POSITION_Y_OFFSET = 32;
		private const int HOIST_DELAY = 18;
		private int _HoistDelay;
		private const int HOIST_UPDATES_PER_FRAME = 6;

		/// <summary>
		/// Pole probe offsets in pixels relative to the feet point; the bottom probe at -4 lies 4
		/// pixels above the feet.
		/// </summary>
		private const int POLE_TOP_CHECK_OFFSET = 2 * 16;
		private const int POLE_BOTTOM_CHECK_OFFSET = -4;
		private const int CLIMB_SPEED_UP = 64;
		private const int CLIMB_SPEED_DOWN = 128;
		private const int LOOK_DELAY = 15;
		/// <summary>
		/// Look scrolling adds three times this (192) per update against the 128 restore speed.
		/// </summary>
		private const int SCROLL_VERTICAL_SPEED = CLIMB_SPEED_UP;
		private const int SCROLL_RESTORE_VERTICAL_SPEED = CLIMB_SPEED_DOWN;
		private const int SCROLL_VERTICAL_OFFSET_CAP = 80 * POSITION_FACTOR;
		private const int BOSS_SCROLL_TARGET_CHANGE = 32 * SCROLL_VERTICAL_SPEED;

		/// <summary>
		/// Remaining buffered-jump updates; 0 means none.
		/// </summary>
		private int _JumpQueued;

		private int _IdleActions;

		/// <summary>
		/// The stand idle lasts 240 updates, the look 90, the shrug and the wait before the moon
		/// gas 60, and the moon aftermath 90.
		/// </summary>
		private const int IDLE_ACTION_TIME = 240;
		private const int IDLE_LOOK_UP_DURATION = LOOK_DELAY * 6;
		private const int IDLE_SHRUG_DURATION = IDLE_ACTION_TIME / 4;
		private const int IDLE_MOON_FART_TIME = IDLE_ACTION_TIME / 4;
		private const int IDLE_MOON_POST_FART_TIME = 90;
		/// <summary>
		/// The read animation uses frames 0 to 3 for opening, 4 for reading, and 5 to 7 for page
		/// turns or closing.
		/// </summary>
		private const int IDLE_READ_START_FRAMES = 4;
		private const int IDLE_READ_TURN_FRAMES = 2;
		private const int IDLE_READ_TURN_DELAY = 150;
		private const int IDLE_WAVE_DURATION = 120;

		private const int ENTER_DOOR_SLIDE_SPEED = 96;
		private const int ENTER_DOOR_MOVE_UP_SPEED = 40;
		private const int EXIT_DOOR_GRACE_PERIOD = 45;

		private readonly Tilemap _Tilemap;
		private bool _JumpedFromPole;

		private const int FLIP_SWITCH_SLIDE_SPEED = 96;
		private const int FLIP_SWITCH_TIME = 30;

		private const int DIE_HORIZONTAL_SPEED = 64;
		private const int DIE_VERTICAL_SPEED = 192;
		/// <summary>
		/// Updates without death attempts needed before a dying Keen can lose another life.
		/// </summary>
		private const int DEATH_SUSPEND_TIME = 5;

		/// <summary>
		/// Tells a death recovery and water entry whether Keen should come back swimming.
		/// </summary>
		private bool _SwimAfterRecover;
		private const int SWIM_ACCELERATION = 8;
		/// <summary>
		/// Swim speed cap reached by steady input; bursts go to 128 and decay back by 2 per update.
		/// </summary>
		private const int SWIM_MOMENTUM_CAP = 64;
		private const int SWIM_BURST_MOMENTUM = 128;
		private const int SWIM_BURST_DECELERATION = 2;
		private const int SWIM_GRAVITY_MOMENTUM_CAP = 32;
		private const int SWIM_BUBBLE_FREQUENCY = 75;
		private const int SWIM_BUBBLE_MOMENTUM_X = 8;
		private const int SWIM_BUBBLE_MOMENTUM_Y = 64;

		private const int STUN_DURATION = 120;
		private const int MAP_WALK_SPEED = 96;
		private const int RIDE_FOOT_SPEED = 128;

		private const string ANIMATION_STAND = "Stand";
		private const string ANIMATION_WALK = "Walk";
		private const string ANIMATION_JUMP = "Jump";
		private const string ANIMATION_FALL = "Fall";
		private const string ANIMATION_HANG = "Hang";
		private const string ANIMATION_HOIST = "Hoist";
		private const string ANIMATION_THROW_SHORT = "ThrowShort";
		private const string ANIMATION_THROW_LONG = "ThrowLong";
		private const string ANIMATION_LOOK_UP = "LookUp";
		private const string ANIMATION_LOOK_DOWN = "LookDown";
		private const string ANIMATION_CLIMB = "Climb";
		private const string ANIMATION_DESCEND = "Descend";
		private const string ANIMATION_POGO = "Pogo";
		private const string ANIMATION_SHOOT = "Shoot";
		private const string ANIMATION_JUMP_SHOOT = "ShootJumping";
		private const string ANIMATION_CLIMB_SHOOT = "ShootClimbing";
		private const string ANIMATION_SHRUG = "Shrug";
		private const string ANIMATION_READ = "Read";
		private const string ANIMATION_ENTER_DOOR = "EnterDoor";
		private const string ANIMATION_SWIM = "Swim";
		private const string ANIMATION_DIE = "Die";
		private const string ANIMATION_DIE_SWIMMING = "DieSwimming";
		private const string ANIMATION_RIDE = "Ride";
		private const string ANIMATION_MOON = "Moon";
		private const string ANIMATION_STUNNED = "Stunned";

		private const string BUBBLE_ANIMATION_PREFIX = "Small";
		private const int BUBBLE_ANIMATION_SUFFIXES = 4;

		private static readonly Point FART_BUBBLE_OFFSET = new Point(0, -8 * POSITION_FACTOR);
		private const string FART_BUBBLE_ANIMATION = "LargeGreen";

		private static readonly Point SWIM_BUBBLE_OFFSET = new Point(16 * POSITION_FACTOR, -2 * POSITION_FACTOR);

		/// <summary>
		/// The map strings match the level ones but come from the map sprite file loaded for map
		/// Keen.
		/// </summary>
		private const string ANIMATION_MAP_STAND = "Stand";
		private const string ANIMATION_MAP_WALK = "Walk";
		private const string ANIMATION_MAP_WAVE = "Wave";
		private const string ANIMATION_MAP_RIDE_FOOT = "RideFoot";

		/// <summary>
		/// Updates of invincibility left; int.MaxValue marks door and switch actions, and the
		/// counter is frozen during the door animation.
		/// </summary>
		public int InvincibleTime;
		public int StunnerAmmo;
		public bool HasPogo;
		public bool HasWetsuit;
		public bool HasGrapplingHook;
		public bool HasRadarChip;
		public bool HasMooned;
		public int Keycards;
		/// <summary>
		/// MatchIndex of an elevator to ignore; -1 means none.
		/// </summary>
		public int IgnoreMapWarpIndex = -1;

		/// <summary>
		/// Entity ignored for riding while _IgnoreRideTimer is above 0.
		/// </summary>
		private BaseEntity _IgnoreRideEntity;
		private int _IgnoreRideTimer;

		/// <summary>
		/// Suspension window and its per-cycle attempt flag; both are managed by DoUpdate and Die.
		/// </summary>
		private int _SuspendDeathInflictionTime;
		private bool _AttemptedDeathLastCycle;

		/// <summary>
		/// Can drop below 0 when a death takes the last life.
		/// </summary>
		public int Lives = INITIAL_LIVES;
		public readonly int[] Gems = new int[4];
		/// <summary>
		/// Switch applied on the next pogo rebound while Keen still overlaps it.
		/// </summary>
		public SwitchEntity PogoTakeoffSwitch;

		private IEnumerable<FuseEntity> _FuseEntityCache;
	}
}
