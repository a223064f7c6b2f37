/*
 * Moves a fireball that flies level and then falls under gravity until it lands. It then burns as
 * a large flame and afterwards as a small flame, 120 updates each, before removing itself, and it
 * kills Keen on contact throughout.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK4;

internal class BerkeloidFireballEntity : BaseEntity
{
	private const string ANIMATION_SMALL = "Small";

	private const string ANIMATION_LARGE = "Large";

	private const int PERSIST_TIME = 120;

	private const int SPEED = 224;

	public override bool ApplyClipping => false;

	/// <summary>
	/// Not suspended outside the view, so its flight and timers keep running off screen.
	/// </summary>
	public override bool SuspendWhenOutsideView => false;

	public BerkeloidFireballEntity(ViewManager viewManager, BaseView view, Point direction)
		: base(viewManager, view, "data/sprites/fireball.txt")
	{
		Behavior = CreateBehavior(direction);
	}

	private MomentumBehavior CreateBehavior(Point direction)
	{
		return new MomentumBehavior(this, ANIMATION_SMALL, 0)
		{
			MinMomentumX = -SPEED,
			MaxMomentumX = SPEED,
			Momentum = new Point(SPEED * Math.Sign(direction.X), SPEED * Math.Sign(direction.Y)),
			Acceleration = new Point(0, 8),
			OnHitFloor = delegate
			{
				Behavior = CreatePersistBehavior(0);
				PlaySound("data/sound/berkeloid_flame_land.ogg");
				return BehaviorEventResult.Terminate;
			}
		};
	}

	private IdleBehavior CreatePersistBehavior(int stage)
	{
		return new IdleBehavior(this, (stage == 0) ? ANIMATION_LARGE : ANIMATION_SMALL, 0)
		{
			TimerDuration = PERSIST_TIME,
			OnTimer = HandlePersistTimer
		};
	}

	private BehaviorEventResult HandlePersistTimer()
	{
		// The stage is read from the current animation: the large flame moves on to the small one,
		// and the small flame removes the entity.
		if (Behavior.BaseAnimationName == ANIMATION_LARGE)
		{
			Behavior = CreatePersistBehavior(1);
		}
		else
		{
			Remove = true;
		}
		return BehaviorEventResult.Terminate;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (IsCollidingWith(Keen))
		{
			Keen.Die(KeenDeathForceLevel.None, ignoreGodMode: false, KeenDeath.Normal);
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
