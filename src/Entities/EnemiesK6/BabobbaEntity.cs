/*
 * Drives a jumping enemy through a cycle of standing, hopping, firing and crying, where each
 * behavior's timer or event callback builds and installs the next behavior. A stand timer picks
 * between crying, jumping or firing. Jumps are first run as a throwaway simulation from the
 * current position, so the enemy never commits to a jump that would drop it more than the
 * tolerance below where it stands. The two counters carry state across behaviors: _JumpCount
 * counts jumps since the last shot, and _CryImmunity counts stand timers that must pass before
 * crying is allowed again. Shots stun the enemy, and touching it while it is not stunned kills
 * Keen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK6;

internal class BabobbaEntity : GameEnemy
{
	private int _JumpCount = 0;
	private int _CryImmunity = CRY_IMMUNITY_JUMPS;

	public override Point? StunStarsOffset => new(0, -1280);

	private const string ANIMATION_STAND = "Stand";
	private const string ANIMATION_JUMP = "Jump";
	private const string ANIMATION_CRY = "Cry";
	private const string ANIMATION_CRY_END = "CryEnd";

	private const int JUMP_MOMENTUM_X = 96;
	private const int JUMP_MOMENTUM_Y = 128;
	private const int JUMP_Y_TOLERANCE = 2048;
	private const int STAND_TIME = 24;
	private const int STAND_AFTER_FIRE_TIME = 60;
	private const int JUMPS_BEFORE_FIRE = 2;
	private const int CRY_CHANCE = 7;
	private const int CRY_END_CHANCE = 180;
	private const int CRY_MIN_DURATION = 120;
	private const int CRY_MAX_DURATION = 360;
	private const int CRY_IMMUNITY_JUMPS = 2;

	public BabobbaEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/babobba.txt")
	{
		// This has to run before any jump or cry is created, because those copy
		// Behavior.AnimationDirection. With no previous behavior, the stand picks a random left or
		// right facing.
		Behavior = CreateStandBehavior();
	}

	private IdleBehavior CreateStandBehavior()
	{
		IdleBehavior idleMP = new(this, ANIMATION_STAND, 2);
		if (Behavior != null)
		{
			idleMP.SetAnimationDirection(Behavior.AnimationDirection);
		}
		else
		{
			idleMP.SetAnimationDirection(new Point(Randomizer.GetRandomSign(), 0));
		}
		idleMP.TimerDuration = STAND_TIME;
		idleMP.OnTimer = HandleStandTimer;
		return idleMP;
	}

	private BehaviorEventResult HandleStandTimer()
	{
		// When immunity is still being used up, this timer still goes on to the jump or fire
		// choice below. Crying is never picked on Hard difficulty.
		if (_CryImmunity > 0)
		{
			--_CryImmunity;
		}
		else if (Difficulty != UserData.GameDifficulty.Hard && Randomizer.GetOneInXChance(CRY_CHANCE))
		{
			Behavior = CreateCryBehavior();
			_JumpCount = 0;
			return BehaviorEventResult.Terminate;
		}
		if (_JumpCount < JUMPS_BEFORE_FIRE)
		{
			++_JumpCount;
			// Case 0 means neither direction lands within tolerance. The enemy then stands for
			// another STAND_TIME, and _JumpCount has still been incremented, so blocked attempts
			// also count toward firing.
			switch (GetJumpDirectionAdjustment())
			{
				case -1:
					Behavior = CreateJumpBehavior(true);
					return BehaviorEventResult.Terminate;
				case 0:
					Behavior.TimerDuration = STAND_TIME;
					break;
				case 1:
					Behavior = CreateJumpBehavior(false);
					return BehaviorEventResult.Terminate;
			}
		}
		else
		{
			Fire();
		}
		return BehaviorEventResult.Terminate;
	}

	private int GetJumpDirectionAdjustment()
	{
		// First, try a jump in the current direction, then one flipping it
		if (SimulateJump(false) < JUMP_Y_TOLERANCE)
		{
			return 1;
		}
		else if (SimulateJump(true) < JUMP_Y_TOLERANCE)
		{
			return -1;
		}
		return 0;
	}

	private int SimulateJump(bool invertDirection)
	{
		// Test Y distance the Babobba would reach jumping
		Point internalPosition = InternalPosition;
		MomentumBehavior tempMP = CreateJumpBehavior(invertDirection);
		bool complete = false;
		tempMP.OnHitFloor = () =>
		{
			tempMP.Momentum.Y = 0;
			complete = true;
			return BehaviorEventResult.Terminate;
		};
		// The loop ends when a floor is hit or when the enemy falls JUMP_Y_TOLERANCE below its
		// start. Either way the result is the vertical drop, which is negative when the landing is
		// higher up. The position is restored afterwards.
		while (!complete && InternalPosition.Y < internalPosition.Y + JUMP_Y_TOLERANCE)
		{
			tempMP.Update();
		}
		int height = InternalPosition.Y - internalPosition.Y;
		InternalPosition = internalPosition;
		return height;
	}

	private MomentumBehavior CreateJumpBehavior(bool forceTurnaround)
	{
		MomentumBehavior mb = new(this, ANIMATION_JUMP, 8)
		{
			HorizontalTolerance = AxisTolerance.Fallback,
			VerticalTolerance = AxisTolerance.Fallback,
			PlatformHandling = true,
		};
		// The sign is taken from the current facing and flipped when forceTurnaround is set.
		// Because Y momentum starts negative and acceleration is positive, positive Y is downward.
		int xSign = Math.Sign(Behavior.AnimationDirection.X)*(forceTurnaround ? -1 : 1);
		mb.Momentum = new Point(JUMP_MOMENTUM_X*xSign, -JUMP_MOMENTUM_Y);
		mb.Acceleration = new Point(0, 8);
		// Hitting a wall mirrors the horizontal momentum and the jump continues.
		mb.OnHitWall = _ =>
		{
			mb.Momentum.X = -mb.Momentum.X;
			return BehaviorEventResult.Continue;
		};
		mb.OnHitFloor = HandleJumpHitFloor;
		return mb;
	}

	private BehaviorEventResult HandleJumpHitFloor()
	{
		Behavior = CreateStandBehavior();
		return BehaviorEventResult.Terminate;
	}

	private static readonly Point FIRE_OFFSET = new(64, -896);

	private void Fire()
	{
		int side = Math.Sign(Behavior.AnimationDirection.X);
		new BabobbaFireballEntity(ViewManager, View, side)
		{
			// The offset mirrors with the facing. Facing right, the fireball spawns 64 units ahead
			// and 896 up; facing left, it spawns at -64.
			InternalPosition = InternalPosition + new Point(FIRE_OFFSET.X*side, FIRE_OFFSET.Y),
		}.SetParent(Parent, true);
		_JumpCount = 0;
		// Keeping at least 1 immunity means the stand timer right after a shot cannot start
		// crying.
		_CryImmunity = Math.Max(1, _CryImmunity);
		Behavior.TimerDuration = STAND_AFTER_FIRE_TIME;
	}

	private IdleBehavior CreateCryBehavior()
	{
		IdleBehavior idleMP = new(this, ANIMATION_CRY, 0);
		idleMP.SetAnimationDirection(Behavior.AnimationDirection);
		idleMP.TimerDuration = CRY_MAX_DURATION;
		idleMP.OnTimer = () =>
		{
			Behavior = CreateCryEndBehavior();
			return BehaviorEventResult.Terminate;
		};
		idleMP.OnUpdate = HandleCryUpdate;
		return idleMP;
	}

	private BehaviorEventResult HandleCryUpdate()
	{
		// Once more than 120 updates have run, each update has a one-in-180 chance to stop crying
		// early. Otherwise the 360-update timer ends it.
		if (Behavior.UpdatesRun > CRY_MIN_DURATION && Randomizer.GetOneInXChance(CRY_END_CHANCE))
		{
			Behavior = CreateCryEndBehavior();
			return BehaviorEventResult.Terminate;
		}
		return BehaviorEventResult.Continue;
	}

	private IdleBehavior CreateCryEndBehavior()
	{
		IdleBehavior idleMP = new(this, ANIMATION_CRY_END, 0);
		idleMP.SetAnimationDirection(Behavior.AnimationDirection);
		idleMP.OnAnimationEnd = () =>
		{
			Behavior = CreateStandBehavior();
			// Immunity resets only here, after the cry-end animation finishes, which guarantees
			// two stand timers before the next cry.
			_CryImmunity = CRY_IMMUNITY_JUMPS;
			return BehaviorEventResult.Terminate;
		};
		return idleMP;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (!Stunned)
		{
			// Check shots
			if (DestroyAllCollidingKeenShots())
			{
				// A hit stuns the enemy and returns before the base check runs. Contact with Keen
				// is lethal only while the enemy is not stunned.
				Stun();
				return BehaviorEventResult.Terminate;
			}
			else if (IsCollidingWith(Keen))
			{
				Keen.Die();
			}
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
