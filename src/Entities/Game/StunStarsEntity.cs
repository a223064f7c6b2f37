/*
 * Stun stars drawn in front of other entities; when built with flashing set, they alternate
 * between visible and hidden in 20-update halves.
 */
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Game
{
	internal class StunStarsEntity : BaseEntity
	{
		private const int FLASH_FREQUENCY = 20;

		private bool _Flashing;
		private int _Iterations;

		protected override int RenderPriority
		{
			get
			{
				return Constants.PRIORITY_TO_FRONT_ENTITIES;
			}
		}

		public override bool ApplyClipping
		{
			get
			{
				return false;
			}
		}

		public StunStarsEntity(ViewManager viewManager, BaseView view, bool flashing = false)
			: base(viewManager, view, "data/sprites/stun_stars.txt")
		{
			_Flashing = flashing;
		}

		protected override void DoUpdate()
		{
			if (_Flashing)
			{
				Hidden = _Iterations >= FLASH_FREQUENCY;
			}
			// _Iterations cycles 0 to 39: visible for 0-19, hidden for 20-39.
			_Iterations = (_Iterations + 1) % (FLASH_FREQUENCY * 2);
			base.DoUpdate();
		}
	}
}
