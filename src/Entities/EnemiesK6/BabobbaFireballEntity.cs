/*
 * A fireball flies horizontally in the given direction under gravity. On its first floor hit it
 * bounces up at REBOUND_SPEED, and on the second it stops and sits for SIT_TIME updates before it
 * flags itself for removal. It keeps updating outside the view, and touching Keen kills him at
 * every stage, including while it sits.
 */
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK6;

internal class BabobbaFireballEntity : BaseEntity
{
	protected override int RenderPriority => base.RenderPriority + 1;

	public override bool SuspendWhenOutsideView => false;

	private const int SPEED = 80;
	private const int REBOUND_SPEED = 64;
	private const int SIT_TIME = 90;
	private const string ANIMATION_FIRE = "Fireball";

	public BabobbaFireballEntity(ViewManager viewManager, BaseView view, int direction) : base(viewManager, view, "data/sprites/babobba_fireball.txt")
	{
		Behavior = CreateFireBehavior(direction);
	}

	private MomentumBehavior CreateFireBehavior(int direction)
	{
		return new MomentumBehavior(this, ANIMATION_FIRE)
		{
			Momentum = new Point(SPEED*direction, 0),
			Acceleration = new Point(0, 8),
			OnHitFloor = HandleFireHitFloorFirst,
		};
	}

	private BehaviorEventResult HandleFireHitFloorFirst()
	{
		MomentumBehavior mb = (MomentumBehavior)Behavior;
		mb.Momentum.Y = -REBOUND_SPEED;
		// Swapping the handler makes the next floor contact end the bounce instead of bouncing
		// again.
		mb.OnHitFloor = HandleFireHitFloorSecond;
		return BehaviorEventResult.Terminate;
	}

	private BehaviorEventResult HandleFireHitFloorSecond()
	{
		MomentumBehavior mb = (MomentumBehavior)Behavior;
		mb.Momentum = new Point(0, 0);
		// Zeroing the acceleration as well keeps gravity from moving the fireball while it sits.
		mb.Acceleration = new Point(0, 0);
		mb.TimerDuration = SIT_TIME;
		mb.OnTimer = () =>
		{
			Remove = true;
			return BehaviorEventResult.Terminate;
		};
		return BehaviorEventResult.Terminate;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		// Hurt Keen on contact
		if (IsCollidingWith(Keen))
		{
			Keen.Die();
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
