/*
 * Drives a small walking enemy through a cycle of behaviors: it turns, walks, may slide up or down
 * poles it passes, and may stop at computer icons. Each Create method builds the next behavior
 * from the one still in Behavior and reads that behavior's facing, so the factory must run before
 * Behavior is replaced. Walk callbacks decide, at fixed offsets inside 16-pixel tiles, whether to
 * branch into sliding or interacting, and every branch returns to a walk. Collision handling
 * pushes or kills Keen depending on difficulty and the current animation.
 */
using System;
using System.Linq;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class LittleAmptonEntity : GameEnemy
	{
		private const string ANIMATION_WALK = "Walk";
		private const string ANIMATION_TURN = "Turn";
		private const string ANIMATION_PRESLIDE = "PreSlide";
		private const string ANIMATION_SLIDE = "Slide";
		private const string ANIMATION_INTERACT = "Interact";
		private const int TURN_DURATION = 9;
		private const int WALK_SPEED = 64;
		private const int SLIDE_CHANCE = 3;
		private const int PRESLIDE_DURATION = 6;
		private const int SLIDE_SPEED = 144;
		private const int INTERACT_CHANCE = 2;
		private const int INTERACT_END_CHECK_TIME = 30;
		private const int INTERACT_END_RECHECK_TIME = 12;
		private const int INTERACT_END_CHANCE = 3;
		private const int WALK_SOUND_FREQUENCY = 30;

		/// <summary>
		/// Clipping is off only during the slide, the one TargetBehavior this class creates.
		/// </summary>
		public override bool ApplyClipping => !(Behavior is TargetBehavior);
		/// <summary>
		/// Layer 1 of the level is the tile layer used for every pole and solidity check here.
		/// </summary>
		private Tilemap PhysicsLayer => ((GameplayView)View).Level.Layers[1];
		public override Point? StunStarsOffset => new Point(0, -1344);

		/// <summary>
		/// Horizontal sign of the walk momentum saved when a slide starts, so the post-slide pause
		/// can face the walker the same way again.
		/// </summary>
		private int _PreSlideDirection;

		#region Init
		public LittleAmptonEntity(ViewManager viewManager, BaseView view)
			: base(viewManager, view, "data/sprites/little_ampton.txt")
		{
			Behavior = CreateTurnBehavior();
		}
		#endregion

		private IdleBehavior CreateTurnBehavior()
		{
			IdleBehavior behavior = new(this, ANIMATION_TURN, 0);
			// The first turn, made from the constructor while Behavior is still null, faces a
			// random side; later turns face opposite to the current behavior's horizontal facing.
			behavior.SetAnimationDirection(new(Behavior == null ? Randomizer.GetRandomSign() : -Math.Sign(Behavior.AnimationDirection.X), 0));
			behavior.TimerDuration = TURN_DURATION;
			behavior.OnTimer = delegate
			{
				Behavior = CreateWalkBehavior();
				return BehaviorEventResult.Terminate;
			};
			return behavior;
		}

		private WalkBehavior CreateWalkBehavior()
		{
			WalkBehavior behavior = new(this, ANIMATION_WALK, true);
			// Reads the facing of the behavior being replaced: a left facing gives momentum -64,
			// anything else, zero included, gives +64.
			int direction = Behavior.AnimationDirection.X < 0 ? -1 : 1;
			behavior.Momentum = direction * WALK_SPEED;
			behavior.OnEncounterGap = HandleWalkEncounterObstacle;
			behavior.OnEncounterWall = HandleWalkEncounterObstacle;
			behavior.OnUpdate = HandleWalkUpdate;
			// The first tick plays step sound 1 at once; the two sound handlers then swap each
			// other in every WALK_SOUND_FREQUENCY ticks.
			behavior.TimerDuration = 1;
			behavior.OnTimer = HandleWalkSound1;
			return behavior;
		}

		#region Behavior
		private BehaviorEventResult HandleWalkSound1()
		{
			PlaySound("data/sound/ampton_walk1.ogg");
			Behavior.TimerDuration = WALK_SOUND_FREQUENCY;
			Behavior.OnTimer = HandleWalkSound2;
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleWalkSound2()
		{
			PlaySound("data/sound/ampton_walk2.ogg");
			Behavior.TimerDuration = WALK_SOUND_FREQUENCY;
			Behavior.OnTimer = HandleWalkSound1;
			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Gaps and walls both send the walker into a turn; the edge argument is ignored.
		/// </summary>
		private BehaviorEventResult HandleWalkEncounterObstacle(int _)
		{
			Behavior = CreateTurnBehavior();
			return BehaviorEventResult.Terminate;
		}

		private BehaviorEventResult HandleWalkUpdate()
		{
			// Skipping the first update means a walk that begins on a pole or computer tile, as
			// after a slide or an interaction, needs at least one more update before either check
			// can fire.
			if (Behavior.UpdatesRun == 0)
			{
				return BehaviorEventResult.Continue;
			}

			// A slide starts only at pixel 8 of a tile, with a pole in the tile just above the
			// feet, and on a one-in-three roll.
			if (Position.X.ModuloPositive(16) == 8
				&& PhysicsLayer.GetTileInfoAtPixel(Position.X, Position.Y - 1).Special == TileSpecial.Pole
				&& Randomizer.GetOneInXChance(SLIDE_CHANCE))
			{
				_PreSlideDirection = Math.Sign(((WalkBehavior)Behavior).Momentum);
				// If the pole also continues below the feet the slide goes up or down at random;
				// otherwise it goes up (-1).
				int direction = PhysicsLayer.GetTileInfoAtPixel(Position.X, Position.Y + 1).Special == TileSpecial.Pole
					? Randomizer.GetRandomSign() : -1;
				Behavior = CreatePreSlideBehavior(direction);
				return BehaviorEventResult.Terminate;
			}

			// The computer check runs only at x-in-tile offset 12.
			if (Position.X.ModuloPositive(16) == 12
				&& ((GameplayView)View).Level.Icons.Any(
					icon => icon.Value == IconValues.AmptonComputer
						&& icon.Position == new Point(Position.X.DivideAlwaysDown(16), (Position.Y - 1).DivideAlwaysDown(16)))
				&& Randomizer.GetOneInXChance(INTERACT_CHANCE)
				&& !Parent.Children.Any(e => e != this && e is LittleAmptonEntity && e.Position == Position))
			{
				// The roll is only honoured when no other LittleAmptonEntity sibling stands at
				// exactly this position, so two of them never interact at the same spot.
				Behavior = CreateInteractBehavior();
				return BehaviorEventResult.Terminate;
			}

			return BehaviorEventResult.Continue;
		}

		private IdleBehavior CreatePreSlideBehavior(int direction)
		{
			IdleBehavior behavior = new(this, ANIMATION_PRESLIDE, 0);
			// The vertical slide direction is carried in this pause's animation direction;
			// CreateSlideBehavior reads it back from there.
			behavior.SetAnimationDirection(new(0, direction));
			behavior.TimerDuration = PRESLIDE_DURATION;
			behavior.OnTimer = delegate
			{
				Behavior = CreateSlideBehavior();
				return BehaviorEventResult.Terminate;
			};
			return behavior;
		}

		private TargetBehavior CreateSlideBehavior()
		{
			TargetBehavior behavior = new(this, ANIMATION_SLIDE, 0);
			int direction = Behavior.AnimationDirection.Y < 0 ? -1 : 1;
			behavior.Speed = SLIDE_SPEED;
			// Snaps to the centre of the tile holding the pixel above the feet, in pixels: (40,
			// 48) gives (40, 40), or (40, 56) when sliding down one tile further.
			Point poleTeleportLocation = new(
				Position.X - Position.X.ModuloPositive(16) + 8,
				Position.Y - 1 - (Position.Y - 1).ModuloPositive(16) + 8);
			if (direction > 0)
			{
				poleTeleportLocation.Y += 16;
			}
			// Targets are in units of 64 per pixel, plus 32 for the pixel's centre: (40, 40)
			// becomes (2592, 2592).
			behavior.Target = new(poleTeleportLocation.X * 64 + 32, poleTeleportLocation.Y * 64 + 32);
			behavior.OnReachTarget = HandleSlideReachTarget;
			return behavior;
		}

		private BehaviorEventResult HandleSlideReachTarget()
		{
			TargetBehavior behavior = (TargetBehavior)Behavior;
			int direction = Behavior.AnimationDirection.Y < 0 ? -1 : 1;
			// Each step moves the target one 16-pixel tile (1024 units) along the pole; the tile
			// at the new target decides whether to go on, reverse or finish.
			Point nextTarget = behavior.Target + new Point(0, 16 * direction * 64);
			KeenTileInfo nextLocationInfo = PhysicsLayer.GetTileInfoAtPixel(nextTarget.X.DivideAlwaysDown(64), nextTarget.Y.DivideAlwaysDown(64));

			if (direction < 0)
			{
				// Going up, a solid tile or the end of the pole reverses the slide downward; a
				// platform tile on the pole instead finishes it at the top of the tile above the
				// current one.
				if (nextLocationInfo.Solidity == TileSolidity.Solid || nextLocationInfo.Special != TileSpecial.Pole)
				{
					direction = 1;
					nextTarget = behavior.Target + new Point(0, 16 * direction * 64);
					nextLocationInfo = PhysicsLayer.GetTileInfoAtPixel(nextTarget.X.DivideAlwaysDown(64), nextTarget.Y.DivideAlwaysDown(64));
				}
				else if (nextLocationInfo.Solidity == TileSolidity.Platform)
				{
					nextTarget = new(behavior.Target.X, (Position.Y / 16 - 1) * 16 * 64);
					behavior.OnReachTarget = HandleSlideReachFinalTarget;
				}
			}

			// This block runs after the upward one, so a target just reversed to downward is
			// tested here in the same call. Going down, any non-empty tile finishes at the top of
			// the tile below; an empty tile without a pole reverses upward.
			if (direction > 0)
			{
				if (nextLocationInfo.Solidity != TileSolidity.NonSolid)
				{
					nextTarget = new(behavior.Target.X, (Position.Y / 16 + 1) * 16 * 64);
					behavior.OnReachTarget = HandleSlideReachFinalTarget;
				}
				else if (nextLocationInfo.Special != TileSpecial.Pole)
				{
					direction = -1;
					nextTarget = behavior.Target + new Point(0, 16 * direction * 64);
					nextLocationInfo = PhysicsLayer.GetTileInfoAtPixel(nextTarget.X.DivideAlwaysDown(64), nextTarget.Y.DivideAlwaysDown(64));
				}
			}

			behavior.Target = nextTarget;
			return BehaviorEventResult.Continue;
		}

		private BehaviorEventResult HandleSlideReachFinalTarget()
		{
			Behavior = CreatePostSlideBehavior();
			return BehaviorEventResult.Terminate;
		}

		private IdleBehavior CreatePostSlideBehavior()
		{
			IdleBehavior behavior = new(this, ANIMATION_PRESLIDE, 0);
			// Reuses the pre-slide animation facing the saved direction; a saved zero becomes a
			// rightward walk, since CreateWalkBehavior treats it as positive.
			behavior.SetAnimationDirection(new(_PreSlideDirection, 0));
			behavior.TimerDuration = PRESLIDE_DURATION;
			behavior.OnTimer = delegate
			{
				Behavior = CreateWalkBehavior();
				return BehaviorEventResult.Terminate;
			};
			return behavior;
		}

		private IdleBehavior CreateInteractBehavior()
		{
			IdleBehavior behavior = new(this, ANIMATION_INTERACT, 0);
			behavior.SetAnimationDirection(Behavior.AnimationDirection);
			// The first chance to stop comes after INTERACT_END_CHECK_TIME ticks; each failed
			// one-in-three roll waits INTERACT_END_RECHECK_TIME more.
			behavior.TimerDuration = INTERACT_END_CHECK_TIME;
			behavior.OnTimer = HandleInteractTimer;
			return behavior;
		}

		private BehaviorEventResult HandleInteractTimer()
		{
			if (Randomizer.GetOneInXChance(INTERACT_END_CHANCE))
			{
				Behavior = CreateWalkBehavior();
				return BehaviorEventResult.Terminate;
			}

			Behavior.TimerDuration = INTERACT_END_RECHECK_TIME;
			return BehaviorEventResult.Continue;
		}
		#endregion

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// On Hard any contact while not stunned kills Keen, whatever the walker is doing.
			if (Difficulty == GameDifficulty.Hard)
			{
				if (!Stunned && IsCollidingWith(Keen))
				{
					Keen.Die();
				}
			}
			else
			{
				if (Behavior.BaseAnimationName == ANIMATION_WALK || Behavior.BaseAnimationName == ANIMATION_TURN)
				{
					// Elsewhere a walking or turning enemy pushes Keen when it overlaps just one
					// of his side edges, moving him one pixel (64 units) at a time away until the
					// overlap ends or he is obstructed; overlapping both edges pushes nothing.
					if (Keen.ApplyClipping
						&& !(AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left))
							&& AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right))))
					{
						while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left))
								&& !Keen.IsObstructed(EntityHitboxEdge.Right, true, true))
						{
							Keen.InternalPosition = new(Keen.InternalPosition.X + 64, Keen.InternalPosition.Y);
						}

						while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right))
								&& !Keen.IsObstructed(EntityHitboxEdge.Left, true, true))
						{
							Keen.InternalPosition = new(Keen.InternalPosition.X - 64, Keen.InternalPosition.Y);
						}
					}
				}

				// Outside Hard only the slide itself is deadly.
				if (Behavior.BaseAnimationName == ANIMATION_SLIDE && Behavior is TargetBehavior && IsCollidingWith(Keen))
				{
					Keen.Die();
				}
			}

			// Keen's shots stun it only when it isn't already stunned.
			if (!Stunned && DestroyAllCollidingKeenShots(true))
			{
				Stun();
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
