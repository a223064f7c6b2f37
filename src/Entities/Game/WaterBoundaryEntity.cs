using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game
{
	internal class WaterBoundaryEntity : BaseEntity
	{
		/// <summary>
		/// Creates a new water boundary entity and associates it with a parent.
		/// </summary>
		/// <param name="viewManager">
		/// The view manager containing this entity.
		/// </param>
		/// <param name="view">
		/// The view containing this entity.
		/// </param>
		public WaterBoundaryEntity(ViewManager viewManager, BaseView view)
			: base(viewManager, view)
		{ }

		public override Rectangle CollisionRectangle
		{
			get
			{
				return new Rectangle(-8, -16, 16, 16);
			}
		}

		public override bool ApplyClipping
		{
			get
			{
				return false;
			}
		}

		public override bool SuspendWhenOutsideView
		{
			get
			{
				return false;
			}
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			if (IsCollidingWith(Keen) == true)
			{
				if (Keen.HasWetsuit == true)
				{
					// With a wetsuit, being at or below the boundary means entering the water and
					// above it means leaving; a dying Keen is forced through too.
					if (Keen.Position.Y >= Position.Y)
					{
						if (Keen.IsSwimming == false || Keen.IsDying == true)
							Keen.EnterWater();
					}
					else if (Keen.IsSwimming == true || Keen.IsDying == true)
						Keen.ExitWater();
				}
				else
				{
					// Without a wetsuit touching the boundary kills Keen.
					if (Keen.IsDying == false)
						Keen.Die(KeenDeathForceLevel.IgnoreDying, false, KeenDeath.Normal);
				}
			}
			return BehaviorEventResult.Continue;
		}
	}
}
