/*
 * Stationary enemy fixture that, every SHOT_TIMING updates, spawns a ShotEntity travelling in its
 * fixed Direction, either a dart or a spritefish shot, but only while it is near the view.
 */
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game
{
	internal class ShooterEntity : BaseEntity
	{
		private const int SHOT_TIMING = 120;
		private static readonly Point SHOT_OFFSET = new Point(1, 4);

		private int _Timer = 0;

		public readonly Point Direction;
		public readonly bool ShootDarts;

		public override Color? MinimapColor
		{
			get
			{
				return MinimapView.ENEMY_COLOR;
			}
		}

		/// <summary>
		/// Creates a new shooter entity.
		/// </summary>
		/// <param name="viewManager">
		/// The view manager containing this entity.
		/// </param>
		/// <param name="view">
		/// The view containing this entity.
		/// </param>
		public ShooterEntity(ViewManager viewManager, BaseView view, Point direction, bool shootDarts)
			: base(viewManager, view)
		{
			Direction = direction;
			ShootDarts = shootDarts;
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

		/// <summary>
		/// Fires the shooter!
		/// </summary>
		protected override void DoUpdate()
		{
			base.DoUpdate();

			// _Timer counts updates and resets at 120, giving one shot attempt per 120 updates.
			_Timer++;
			if (_Timer >= SHOT_TIMING)
			{
				_Timer = 0;

				var rect = View.ViewRectangle;
				// Inflating by half the width and height on each side doubles the view around its
				// centre, so a 320x200 view becomes 640x400 and shooters somewhat off-screen still
				// fire.
				rect.Inflate(rect.Width / 2, rect.Height / 2);
				if (AbsoluteCollisionRectangle.Intersects(rect))
				{
					PlaySound(ShootDarts ? "data/sound/dart_shooter.ogg" : "data/sound/enemy_shoot.ogg");
					var newShot = new ShotEntity(ViewManager, View, ShootDarts ? ShotOrigin.DartGun : ShotOrigin.Spritefish, Direction);
					// Darts start offset by SHOT_OFFSET (1, 4) from the shooter; other shots start
					// at its position.
					if (ShootDarts)
						newShot.Position = Position + SHOT_OFFSET;
					else
						newShot.Position = Position;
					// The shot is attached to this shooter's parent rather than to the shooter.
					newShot.SetParent(Parent, true, false);
				}
			}
		}
	}
}
