/*
 * Drives a walking enemy that kills Keen on contact, is stunned by his shots and walks again once
 * the stun ends. While walking it sometimes turns to face Keen at random, and GetPostStunBehavior
 * builds a fresh walk whenever the base class needs one after a stun.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK4;

internal class ArachnutEntity : GameEnemy
{
	private const string ANIMATION_WALK = "Walk";

	private const int MOVEMENT_SPEED = 112;

	private const int DIRECTION_CHANGE_CHANCE = 180;

	private const int REVIVE_TIME = 420;

	public override Point? StunStarsOffset => new Point(-128, -1280);

	public ArachnutEntity(ViewManager viewManager, BaseView view)
		: base(viewManager, view, "data/sprites/arachnut.txt")
	{
		Behavior = CreateWalkBehavior();
	}

	private WalkBehavior CreateWalkBehavior()
	{
		// Starts in a random direction, so momentum is either -112 or +112.
		return new WalkBehavior(this, ANIMATION_WALK, animationAppendDirection: false)
		{
			Momentum = Randomizer.GetRandomSign() * MOVEMENT_SPEED,
			OnUpdate = HandleUpdateWalk
		};
	}

	private BehaviorEventResult HandleUpdateWalk()
	{
		// About once in 180 updates it turns toward Keen. If Keen's X is smaller it walks at -112,
		// otherwise at +112, which includes when both are level.
		if (Randomizer.GetOneInXChance(DIRECTION_CHANGE_CHANCE))
		{
			int momentum = ((!(Keen.InternalPosition.X < InternalPosition.X)) ? 1 : (-1)) * MOVEMENT_SPEED;
			((WalkBehavior)Behavior).Momentum = momentum;
		}
		return BehaviorEventResult.Continue;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (!Stunned)
		{
			if (IsCollidingWith(Keen))
			{
				Keen.Die(KeenDeathForceLevel.None, ignoreGodMode: false, KeenDeath.Normal);
			}
			if (DestroyAllCollidingKeenShots(playSound: true))
			{
				Stun(REVIVE_TIME);
				// Terminate so that the base collision check is skipped for the update in which
				// the stun begins.
				return BehaviorEventResult.Terminate;
			}
		}
		return base.CheckCollisions(isFinalCheck);
	}

	protected override BaseBehavior GetPostStunBehavior()
	{
		return CreateWalkBehavior();
	}
}
