/*
 * Flies one shrapnel piece along a fanned arc under gravity, bouncing off walls and floors until
 * its fourth floor hit removes it. Touching Keen kills him, and the piece keeps updating outside
 * the view.
 */
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using System;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK5
{
	class ShikadiMineShrapnelEntity : BaseEntity
	{
		public const int INDEX_CAP = 3;
		private const int MAX_SPEED_X = 224;
		private const int MAX_SPEED_Y = 256;
		private const int REMOVE_ON_BOUNCES = 4;

		private int _Bounces;

		public override bool SuspendWhenOutsideView => false;

		public ShikadiMineShrapnelEntity(ViewManager viewManager, BaseView view, int index)
			: base(viewManager, view, "data/sprites/shikadi_mine_shrapnel.txt")
		{
			Behavior = CreateShrapnelBehavior(index);
		}

		private MomentumBehavior CreateShrapnelBehavior(int index)
		{
			MomentumBehavior b = new MomentumBehavior(this, "Shrapnel", 0);
			b.MinMomentumX = -MAX_SPEED_X;
			b.MaxMomentumX = MAX_SPEED_X;
			b.MinMomentumY = -MAX_SPEED_Y;
			// Index -3..3 sets the fan: X = 224·i/3 gives 0, ±74, ±149 and ±224, and Y =
			// -256·(4-|i|)/4 gives -256, -192, -128 and -64, so the centre piece rises highest.
			b.Momentum.X = MAX_SPEED_X * index / INDEX_CAP;
			b.Momentum.Y = -MAX_SPEED_Y * (INDEX_CAP + 1 - Math.Abs(index)) / (INDEX_CAP + 1);
			b.Acceleration = new Point(0, 8);
			b.OnHitWall = _ =>
			{
				b.Momentum.X *= -1;
				return BehaviorEventResult.Terminate;
			};
			b.OnHitFloor = HandleHitFloor;
			return b;
		}

		private BehaviorEventResult HandleHitFloor()
		{
			_Bounces++;
			if (_Bounces >= REMOVE_ON_BOUNCES)
				Remove = true;
			else
			{
				MomentumBehavior b = (MomentumBehavior)Behavior;
				// Each bounce that doesn't remove the piece keeps 3/4 of its X speed and reverses
				// half of its Y speed.
				b.Momentum.X = b.Momentum.X * 3 / 4;
				b.Momentum.Y = -b.Momentum.Y / 2;
			}
			return BehaviorEventResult.Terminate;
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			if (IsCollidingWith(Keen))
				Keen.Die(KeenDeathForceLevel.None);
			return base.CheckCollisions(isFinalCheck);
		}
	}
}
