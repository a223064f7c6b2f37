/*
 * Moves a spark straight up or down at 64 per update and kills Keen on contact. It removes itself
 * on hitting a ceiling or floor, or when the tile at its position is not a pole; it ignores
 * clipping and is not suspended outside the view.
 */
using GalaxyReimagined.Views;
using GalaxyReimagined.Behaviors;
using System;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Tilemaps;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class ShikadiSparkEntity : BaseEntity
	{
		private const int SPEED = 64;

		public override bool ApplyClipping => false;
		public override bool SuspendWhenOutsideView => false;

		public ShikadiSparkEntity(ViewManager viewManager, BaseView view, int vertDir)
			: base(viewManager, view, "data/sprites/shikadi_spark.txt")
		{
			MomentumBehavior b = new MomentumBehavior(this, "Spark", 0);
			// Only the sign of vertDir counts; zero gives no vertical motion.
			b.Momentum.Y = SPEED * Math.Sign(vertDir);
			b.OnUpdate = HandleUpdate;
			b.OnHitCeiling = () =>
			{
				Remove = true;
				return BehaviorEventResult.Terminate;
			};
			b.OnHitFloor = () =>
			{
				Remove = true;
				return BehaviorEventResult.Terminate;
			};
			b.OnHitWall = null;
			Behavior = b;
		}

		private BehaviorEventResult HandleUpdate()
		{
			// Reads the tile on layer 1 at the spark's pixel position to check the pole flag.
			KeenTileInfo center = ((GameplayView)View).Level.Layers[1].GetTileInfoAtPixel(Position.X, Position.Y);
			if (center.Special != TileSpecial.Pole)
			{
				Remove = true;
				return BehaviorEventResult.Terminate;
			}
			return BehaviorEventResult.Continue;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			if (IsCollidingWith(Keen))
				Keen.Die(KeenDeathForceLevel.None);
			return base.CheckCollisions(isFinalCheck);
		}
	}
}
