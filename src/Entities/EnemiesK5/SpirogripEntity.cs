/*
 * Cycles an enemy through spinning, launching, clinging and retracting. While spinning, its
 * animation direction steps around eight compass points. After a minimum time, when facing a
 * straight direction, it may launch that way until it hits a surface. It then clings for 150
 * updates, backs away for 45 updates and spins again. Shots never hurt it but sometimes queue an
 * insult, which is played when the spin direction next reaches (0, -1). Keen dies on contact in
 * every state.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class SpirogripEntity : GameEnemy
{
	private const string ANIMATION_OPEN = "Open";

	private const string ANIMATION_CLOSED = "Closed";

	private const string ANIMATION_OPEN_INVERSE = "Retreat";

	private const string ANIMATION_INSULT = "Insult";

	private const int APPROACH_SPEED = 192;

	private const int RETRACT_SPEED = 56;

	private const int RETRACT_TIME = 45;

	private const int SPIN_SPEED = 9;

	private const int SPIN_MINIMUM_TIME = 45;

	private const int SPIN_RECHECK_FREQUENCY = 9;

	private const int SPIN_STOP_CHANCE = 8;

	private const int CLING_TIME = 150;

	private const int APPROACH_SOUND_FREQUENCY = 15;

	private const int INSULT_TIME = 105;

	private const int INSULT_CHANCE = 4;

	/// <summary>
	/// Set by a shot hit with a one-in-four chance and consumed by the spin timer. It is cleared
	/// when a retract ends, so insults queued outside spinning are dropped.
	/// </summary>
	private bool _QueuedInsult;

	public SpirogripEntity(ViewManager viewManager, BaseView view)
		: base(viewManager, view, "data/sprites/spirogrip.txt")
	{
		Behavior = CreateSpinBehavior();
	}

	private MomentumBehavior CreateApproachBehavior()
	{
		MomentumBehavior momentumBehavior = new MomentumBehavior(this, ANIMATION_OPEN, 4);
		// Launches along the signs of the spin direction. For example, (1, 0) gives momentum (192,
		// 0).
		momentumBehavior.Momentum = new Point(APPROACH_SPEED * Math.Sign(Behavior.AnimationDirection.X), APPROACH_SPEED * Math.Sign(Behavior.AnimationDirection.Y));
		momentumBehavior.OnHitCeiling = HandleApproachHit;
		momentumBehavior.OnHitFloor = HandleApproachHit;
		// A wall hit is handled like a floor or ceiling hit, and its argument is ignored.
		momentumBehavior.OnHitWall = (int _) => HandleApproachHit();
		// The move sound plays on the first update and then every 15 updates.
		momentumBehavior.TimerDuration = 1;
		momentumBehavior.OnTimer = delegate
		{
			PlaySound("data/sound/spirogrip_move.ogg");
			momentumBehavior.TimerDuration = APPROACH_SOUND_FREQUENCY;
			return BehaviorEventResult.Continue;
		};
		return momentumBehavior;
	}

	private BehaviorEventResult HandleApproachHit()
	{
		Behavior = CreateClingBehavior();
		PlaySound("data/sound/spirogrip_hit_wall.ogg");
		return BehaviorEventResult.Terminate;
	}

	private IdleBehavior CreateClingBehavior()
	{
		IdleBehavior idleBehavior = new IdleBehavior(this, ANIMATION_OPEN, 4);
		idleBehavior.SetAnimationDirection(Behavior.AnimationDirection);
		idleBehavior.TimerDuration = CLING_TIME;
		idleBehavior.OnTimer = HandleClingTimer;
		return idleBehavior;
	}

	private BehaviorEventResult HandleClingTimer()
	{
		Behavior = CreateRetractBehavior();
		return BehaviorEventResult.Terminate;
	}

	private MomentumBehavior CreateRetractBehavior()
	{
		return new MomentumBehavior(this, ANIMATION_OPEN_INVERSE, 4)
		{
			Momentum = new Point(-RETRACT_SPEED * Math.Sign(Behavior.AnimationDirection.X), -RETRACT_SPEED * Math.Sign(Behavior.AnimationDirection.Y)),
			TimerDuration = RETRACT_TIME,
			OnTimer = HandleRetractTimer
		};
	}

	private BehaviorEventResult HandleRetractTimer()
	{
		Behavior = CreateSpinBehavior();
		_QueuedInsult = false;
		return BehaviorEventResult.Terminate;
	}

	private IdleBehavior CreateSpinBehavior()
	{
		IdleBehavior idleBehavior = new IdleBehavior(this, ANIMATION_CLOSED, 8);
		// Behavior is null only during construction, so the first spin starts at (0, 1).
		if (Behavior == null)
		{
			idleBehavior.SetAnimationDirection(new Point(0, 1));
		}
		else
		{
			idleBehavior.SetAnimationDirection(new Point(-Math.Sign(Behavior.AnimationDirection.X), -Math.Sign(Behavior.AnimationDirection.Y)));
		}
		idleBehavior.TimerDuration = SPIN_RECHECK_FREQUENCY;
		idleBehavior.OnTimer = HandleSpinTimer;
		return idleBehavior;
	}

	private BehaviorEventResult HandleSpinTimer()
	{
		IdleBehavior idleBehavior = (IdleBehavior)Behavior;
		if (_QueuedInsult && idleBehavior.AnimationDirection.X == 0 && idleBehavior.AnimationDirection.Y == -1)
		{
			Behavior = CreateInsultBehavior();
			_QueuedInsult = false;
			return BehaviorEventResult.Terminate;
		}
		// The XOR holds only when exactly one component is zero, which means one of the four
		// straight directions. After 45 spinning updates, each straight step has a one-in-eight
		// chance to launch.
		if (idleBehavior.UpdatesRun >= SPIN_MINIMUM_TIME && (idleBehavior.AnimationDirection.X == 0 ^ idleBehavior.AnimationDirection.Y == 0) && Randomizer.GetOneInXChance(SPIN_STOP_CHANCE))
		{
			Behavior = CreateApproachBehavior();
			return BehaviorEventResult.Terminate;
		}
		// Steps one point around the loop (0,-1), (1,-1), (1,0), (1,1), (0,1), (-1,1), (-1,0),
		// (-1,-1). Any other direction, such as (0,0), snaps to (1,1).
		switch ((idleBehavior.AnimationDirection.X, idleBehavior.AnimationDirection.Y))
		{
		case (-1, -1):
		case (0, -1):
			idleBehavior.SetAnimationDirection(new Point(idleBehavior.AnimationDirection.X + 1, idleBehavior.AnimationDirection.Y));
			break;
		case (1, -1):
		case (1, 0):
			idleBehavior.SetAnimationDirection(new Point(idleBehavior.AnimationDirection.X, idleBehavior.AnimationDirection.Y + 1));
			break;
		case (0, 1):
		case (1, 1):
			idleBehavior.SetAnimationDirection(new Point(idleBehavior.AnimationDirection.X - 1, idleBehavior.AnimationDirection.Y));
			break;
		case (-1, 0):
		case (-1, 1):
			idleBehavior.SetAnimationDirection(new Point(idleBehavior.AnimationDirection.X, idleBehavior.AnimationDirection.Y - 1));
			break;
		default:
			idleBehavior.SetAnimationDirection(new Point(1, 1));
			break;
		}
		idleBehavior.TimerDuration = SPIN_SPEED;
		return BehaviorEventResult.Continue;
	}

	private IdleBehavior CreateInsultBehavior()
	{
		IdleBehavior idleBehavior = new IdleBehavior(this, ANIMATION_INSULT, 0);
		idleBehavior.SetAnimationDirection(new Point(0, 1));
		idleBehavior.TimerDuration = INSULT_TIME;
		idleBehavior.OnTimer = delegate
		{
			Behavior = CreateSpinBehavior();
			return BehaviorEventResult.Terminate;
		};
		return idleBehavior;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (IsCollidingWith(Keen))
		{
			Keen.Die(KeenDeathForceLevel.None, ignoreGodMode: false, KeenDeath.Normal);
		}
		// Any number of destroyed shots in one check gives one insult roll.
		if (DestroyAllCollidingKeenShots(playSound: true) && Randomizer.GetOneInXChance(INSULT_CHANCE))
		{
			_QueuedInsult = true;
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
