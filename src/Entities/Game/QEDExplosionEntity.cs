/*
 * A one-shot explosion that plays the Explosion animation from the QED sprite file, removes itself
 * when the animation ends and instantly kills Keen on any collision check, final or not.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Game
{
	internal class QEDExplosionEntity : BaseEntity
	{
		const string ANIMATION_EXPLOSION = "Explosion";

		public QEDExplosionEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, $"{DATA_SPRITES}/qed.txt")
		{
			Behavior = new IdleBehavior(this, ANIMATION_EXPLOSION, 0);
			Behavior.OnAnimationEnd = () =>
			{
				Remove = true;
				return BehaviorEventResult.Terminate;
			};
		}

		/// <summary>
		/// One above the QED's extra priority.
		/// </summary>
		protected override int RenderPriority => base.RenderPriority + 2;

		public override bool ApplyClipping => false;

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			if (IsCollidingWith(Keen))
			{
				Keen.Die(KeenDeathForceLevel.InstantKill, false, KeenDeath.Normal);
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
