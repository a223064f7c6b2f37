/*
 * Moves one robot shot in a straight line until it meets a ceiling, floor, wall or Keen, then
 * plays its disappear animation and removes itself when that animation ends. It keeps updating
 * outside the view.
 */
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class RoboRedShotEntity : BaseEntity
	{
		private const string ANIMATION_SHOT = "Shot";
		private const string ANIMATION_DISAPPEAR = "Disappear";

		private const int HORIZONTAL_SPEED = 192;
		private const int VERTICAL_BASE_SPEED = 24;

		public override bool SuspendWhenOutsideView => false;

		#region Init
		public RoboRedShotEntity(ViewManager viewManager, BaseView view, Point direction)
			: base(viewManager, view, "data/sprites/robo_red_shot.txt")
		{
			Behavior = CreateShotBehavior(direction);
		}
		#endregion

		private MomentumBehavior CreateShotBehavior(Point direction)
		{
			MomentumBehavior behavior = new(this, ANIMATION_SHOT, 0);
			// Horizontal speed depends only on the sign of direction.X; direction.Y scales the
			// vertical speed, so steps -2 to 2 give -48 to 48.
			behavior.Momentum.X = HORIZONTAL_SPEED * Math.Sign(direction.X);
			behavior.Momentum.Y = VERTICAL_BASE_SPEED * direction.Y;
			behavior.SlopeHandling = false;
			behavior.OnHitCeiling = HandleShotHit;
			behavior.OnHitFloor = HandleShotHit;
			behavior.OnHitWall = _ => HandleShotHit();
			return behavior;
		}

		private BehaviorEventResult HandleShotHit()
		{
			PlaySound("data/sound/robo_red_shot_hit.ogg");
			Behavior = CreateDisappearBehavior();
			return BehaviorEventResult.Terminate;
		}

		private IdleBehavior CreateDisappearBehavior()
		{
			return new IdleBehavior(this, ANIMATION_DISAPPEAR, 0)
			{
				OnAnimationEnd = delegate
				{
					Remove = true;
					return BehaviorEventResult.Terminate;
				},
			};
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// Only a flying shot can kill; one already disappearing ignores Keen.
			if (Behavior.BaseAnimationName == ANIMATION_SHOT && IsCollidingWith(Keen))
			{
				Keen.Die(KeenDeathForceLevel.IgnoreDying);
				PlaySound("data/sound/robo_red_shot_hit.ogg");
				Behavior = CreateDisappearBehavior();
				return BehaviorEventResult.Terminate;
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
