/*
 * Switch that Keen triggers according to SwitchDirection: -1 is stepped on from above, 0 is
 * flipped by Keen interacting with it, and 1 is hit from below. Directions -1 and 1 call
 * GameplayView.ApplySwitch directly, while 0 goes through Keen.FlipSwitch.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game
{
	internal class SwitchEntity : BaseEntity
	{
		/// <summary>
		/// Keen's collision rectangle from the previous check, used by direction 1 to require that
		/// Keen's top was at or below the switch's position before the hit.
		/// </summary>
		private Rectangle _LastKeenRect;

		public readonly int SwitchIndex;
		public int SwitchDirection;
		/// <summary>
		/// -1 means unlimited; a positive value counts down on each flip, and at 0 Keen.FlipSwitch
		/// receives -1 instead of the index.
		/// </summary>
		public int SwitchLimit = -1;

		public SwitchEntity(ViewManager viewManager, BaseView view, int switchIndex)
			: base(viewManager, view)
		{
			SwitchIndex = switchIndex;
		}

		public override Rectangle CollisionRectangle
		{
			get
			{
				if (SwitchDirection == 0)
					return new Rectangle(-6, -14, 12, 12);
				else
					return new Rectangle(-8, -16, 16, 16);
			}
		}

		public override Color? MinimapColor
		{
			get
			{
				return MinimapView.SWITCH_COLOR;
			}
		}

		public override int MinimapPriority
		{
			get
			{
				return 3;
			}
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			switch (SwitchDirection)
			{
				case -1:
					if (!Keen.IsDying)
					{
						var keenEdge = Keen.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
						var switchEdge = GetEdgeCheckRectangle(EntityHitboxEdge.Top);
						// Extends the switch's top edge by one down and one across so Keen's
						// bottom point resting on it still intersects.
						switchEdge.Y++;
						switchEdge.Width++;
						if (switchEdge.Intersects(keenEdge))
						{
							var keenBHV = Keen.Behavior as MomentumBehavior;
							// Triggers only while Keen is not moving upward, and zeroes his
							// momentum so he stops on the switch.
							if (keenBHV == null || keenBHV.Momentum.Y >= 0)
							{
								if (keenBHV != null)
									keenBHV.Momentum = new Point(0, 0);
								// While pogoing, the switch is handed to Keen instead of being
								// applied here.
								if (Keen.IsPogoing)
									Keen.PogoTakeoffSwitch = this;
								else
								{
									PlaySound("data/sound/click.ogg");
									((GameplayView)View).ApplySwitch(SwitchIndex);
								}
							}
						}
					}
					break;
				case 0:
					if (IsCollidingWith(Keen) && Keen.MayInteract)
					{
						int switchId = SwitchLimit == 0 ? -1 : SwitchIndex;
						// Passes the horizontal centre of the switch's collision box, scaled by
						// POSITION_FACTOR.
						Keen.FlipSwitch((AbsoluteCollisionRectangle.X + AbsoluteCollisionRectangle.Right) * POSITION_FACTOR / 2, switchId);
						if (SwitchLimit > 0)
							SwitchLimit--;
					}
					break;
				case 1:
					if (_LastKeenRect.Top >= Position.Y && IsCollidingWith(Keen) && !Keen.IsDying)
					{
						var keenEdge = Keen.GetEdgeCheckRectangle(EntityHitboxEdge.TopPoint);
						if (AbsoluteCollisionRectangle.Intersects(keenEdge))
						{
							var keenBHV = Keen.Behavior as MomentumBehavior;
							// Upward momentum is cancelled so Keen stops on hitting the switch.
							if (keenBHV != null && keenBHV.Momentum.Y < 0)
								keenBHV.Momentum.Y = 0;
							PlaySound("data/sound/click.ogg");
							((GameplayView)View).ApplySwitch(SwitchIndex);
						}
					}
					break;
			}
			// Direction 0 never reads the previous rectangle, so it is only recorded for the other
			// directions.
			if (SwitchDirection != 0)
				_LastKeenRect = Keen.AbsoluteCollisionRectangle;
			return BehaviorEventResult.Continue;
		}
	}
}
