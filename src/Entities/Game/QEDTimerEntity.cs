/*
 * A countdown panel that shows minutes and seconds for the first sibling QEDEntity. It builds four
 * digit children and a dots child, all hidden, reveals them the first time it sees the device
 * broken, and from then on sets each digit's frame from CountdownSeconds on every update.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System.Linq;

namespace GalaxyReimagined.Entities.Game
{
	internal class QEDTimerEntity : BaseEntity
	{
		const string ANIMATION_DIGITS = "Digits";
		const string ANIMATION_PANEL = "Panel";
		const string ANIMATION_DOTS = "Dots";
		const int DIGIT_COUNT = 4;

		private readonly DecorationEntity[] _Digits = new DecorationEntity[DIGIT_COUNT];
		private static readonly Point[] DIGIT_POSITIONS = new Point[] {
			new(-13, -2),
			new(-5, -2),
			new(5, -2),
			new(13, -2)
		};
		private static readonly Point DOTS_POSITION = new(0, -5);
		private bool _AttemptedSetQEDEntity;
		private bool _Activated;
		private QEDEntity _QED;

		protected override int RenderPriority => base.RenderPriority - 2;

		public override bool ApplyClipping => false;

		public QEDTimerEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, $"{DATA_SPRITES}/timer.txt")
		{
			Behavior = new IdleBehavior(this, ANIMATION_PANEL, 0);

			for (int i = 0; i < DIGIT_COUNT; i++)
			{
				DecorationEntity digit = new(ViewManager, View, $"{DATA_SPRITES}/timer.txt");
				IdleBehavior digitBehavior = new(digit, ANIMATION_DIGITS, 0);
				digit.Behavior = digitBehavior;
				// The frame index is the digit value, so each digit starts at 0.
				digitBehavior.SetFrameIndex(0);
				digit.Position = DIGIT_POSITIONS[i];
				digit.Hidden = true;
				digit.SetParent(this, true);
				_Digits[i] = digit;
			}

			DecorationEntity dots = new(ViewManager, View, $"{DATA_SPRITES}/timer.txt");
			dots.Behavior = new IdleBehavior(dots, ANIMATION_DOTS, 0);
			dots.Position = DOTS_POSITION;
			dots.Hidden = true;
			dots.SetParent(this, true);
		}

		protected override void DoUpdate()
		{
			base.DoUpdate();

			// The device is looked up only once, on the first update; if none is found the panel
			// stays hidden.
			if (!_AttemptedSetQEDEntity)
			{
				_AttemptedSetQEDEntity = true;
				_QED = Parent.Children.FirstOrDefault(e => e is QEDEntity) as QEDEntity;
			}

			if (_QED != null && _QED.Broken)
			{
				if (!_Activated)
				{
					foreach (BaseEntity child in Children)
					{
						child.Hidden = false;
					}
					_Activated = true;
				}

				// With 125 seconds, minutes is 2 and seconds is 5, so the frames are 0, 2, 0, 5
				// from left to right; minutes above 99 lose their hundreds digit.
				int minutes = _QED.CountdownSeconds / 60;
				int seconds = _QED.CountdownSeconds % 60;
				// Fills the rightmost digit first, dividing by ten after each.
				for (int i = 3; i >= 2; i--)
				{
					((IdleBehavior)_Digits[i].Behavior).SetFrameIndex(seconds % 10);
					seconds /= 10;
				}
				for (int i = 1; i >= 0; i--)
				{
					((IdleBehavior)_Digits[i].Behavior).SetFrameIndex(minutes % 10);
					minutes /= 10;
				}
			}
		}
	}
}
