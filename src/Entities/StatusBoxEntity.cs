/*
 * Draws the heads-up status box in one of two layouts chosen by the collectible type passed to the
 * constructor. Any type other than None gives the map layout, with a row of collectible icons,
 * equipment icons and the completion percent; None gives the in-level layout, with score, lives,
 * keycard, gems and stunner ammo. The save data, percent and perfect score are read once in the
 * constructor, so rendering uses that snapshot, while the in-level values are read from Keen and
 * the view on every frame. RenderNumber draws every number digit by digit from the right.
 */
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities
{
	internal class StatusBoxEntity : BaseEntity
	{
		private const int STATUS_BOX_X = 4;
		private const int STATUS_BOX_Y = 4;

		private const int SCORE_LAST_DIGIT_X = 69;
		private const int SCORE_LAST_DIGIT_Y = 4;

		private const int LIVES_LAST_DIGIT_X = 17;
		private const int LIVES_LAST_DIGIT_Y = 20;
		private const int STUNNER_ABSENT_OVERLAY_X = 53;
		private const int STUNNER_ABSENT_OVERLAY_Y = 19;
		private const int AMMO_LAST_DIGIT_X = 69;
		private const int AMMO_LAST_DIGIT_Y = 20;

		private const int GNOSTICENCES_Y = 4;
		private const int ITEMS_START_X = 2;
		private const int ITEMS_Y = 19;

		private const int COMPLETION_X = 60;
		private const int COMPLETION_Y = 20;

		private readonly Graphics Graphics;

		private LevelSaveData _CombinedSaveData;
		private readonly CollectibleType _CollectibleType;
		private int _CollectibleCount;
		private int _Percent;

		public override bool SuspendWhenOutsideView => false;

		/// <summary>
		/// Score target that turns the score green; set in the constructor from the level's ideal
		/// save data, or int.MaxValue when that level has no entry.
		/// </summary>
		private int _PerfectScore = -1;

		public StatusBoxEntity(ViewManager viewManager, BaseView view, CollectibleType collectibleType) : base(viewManager, view)
		{
			_CollectibleType = collectibleType;
			Graphics = viewManager.Graphics;
			if (SaveData.IdealSaveData.TryGetValue(((GameplayView)View).LevelIndex, out LevelSaveData value))
				_PerfectScore = value.HighScore;
			else
				_PerfectScore = int.MaxValue;

			_CombinedSaveData = ViewManager.SaveData.GetCombinedData();
			// Number of icon slots in the collectible row: None and Blank get zero, so no row is
			// drawn; any other unlisted type throws here.
			switch (_CollectibleType)
			{
				case CollectibleType.None:
				case CollectibleType.Blank:
					_CollectibleCount = 0;
					break;
				case CollectibleType.Gnosticenes:
					_CollectibleCount = 8;
					break;
				case CollectibleType.Batteries:
					_CollectibleCount = 16;
					break;
				case CollectibleType.Fuses:
					_CollectibleCount = 4;
					break;
				default:
					throw new NotImplementedException();
			}

			_Percent = ViewManager.SaveData.CompletionPercent;
		}

		protected override int RenderPriority => Constants.PRIORITY_UI;

		public override bool ApplyClipping => false;

		protected override void CustomRender(SpriteBatch spriteBatch, Rectangle viewArea)
		{
			if (_CollectibleType != CollectibleType.None)
			{
				spriteBatch.Draw(Graphics.StatusBoxMap, new Rectangle(STATUS_BOX_X, STATUS_BOX_Y, Graphics.StatusBoxMap.Width, Graphics.StatusBoxMap.Height), Color.White);
				// Blank reaches this point with a count of zero, so it gets the map box and
				// equipment icons but no collectible row.
				if (_CollectibleCount > 0)
				{
					Rectangle inactiveIcon, activeIcon;
					bool[] collectibleValues;
					switch (_CollectibleType)
					{
						case CollectibleType.Gnosticenes:
							activeIcon = new Rectangle(16, 40, 8, 8);
							inactiveIcon = new Rectangle(0, 48, 8, 8);
							collectibleValues = _CombinedSaveData.Gnosticenes;
							break;
						case CollectibleType.Batteries:
							activeIcon = new Rectangle(24, 32, 4, 8);
							inactiveIcon = new Rectangle(28, 32, 4, 8);
							collectibleValues = _CombinedSaveData.Batteries;
							break;
						case CollectibleType.Fuses:
							activeIcon = new Rectangle(16, 56, 15, 8);
							inactiveIcon = new Rectangle(0, 56, 15, 8);
							collectibleValues = _CombinedSaveData.Fuses;
							break;
						default:
							throw new NotImplementedException();
					}
					int iconWidth = inactiveIcon.Width;
					// Centres the row inside the box image; for example, eight gnosticene icons 8
					// px wide span 64 px, so the row starts 32 px left of the box's midpoint, plus
					// the 4 px box offset added when drawing.
					int startX = Graphics.StatusBoxMap.Width / 2 - ((_CollectibleCount * iconWidth) / 2);
					// Only the number of true entries is used, so collected icons always fill the
					// leftmost slots whichever ones were actually collected.
					int trueIcons = collectibleValues.Count(cs => cs);
					for (int i = 0; i < _CollectibleCount; i++)
					{
						if (i < trueIcons)
							spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(startX + (i * iconWidth) + 4, 8, iconWidth, 8), activeIcon, Color.White);
						else
							spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(startX + (i * iconWidth) + 4, 8, iconWidth, 8), inactiveIcon, Color.White);
					}
				}
				if (_CombinedSaveData.Pogo)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(6, 23, 8, 8), new Rectangle(0, 32, 8, 8), Color.White);
				if (_CombinedSaveData.Stunner)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(14, 23, 8, 8), new Rectangle(8, 32, 8, 8), Color.White);
				if (_CombinedSaveData.Wetsuit)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(22, 23, 8, 8), new Rectangle(16, 32, 8, 8), Color.White);
				if (_CombinedSaveData.GrapplingHook)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(31, 23, 8, 8), new Rectangle(0, 40, 8, 8), Color.White);
				if (_CombinedSaveData.RadarChip)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(39, 23, 8, 8), new Rectangle(8, 40, 8, 8), Color.White);

				RenderNumber(spriteBatch, _Percent, new Point(64, 24), false);

				//Add "%" element
				spriteBatch.Draw(Graphics.StatusBoxMap, new Rectangle(4, 23, 3, 8), new Rectangle(0, 19, 3, 8), Color.White);
				spriteBatch.Draw(Graphics.StatusBoxMap, new Rectangle(48, 24, 4, 8), new Rectangle(44, 20, 4, 8), Color.White);
			}
			else
			{
				// Normal Game
				spriteBatch.Draw(Graphics.StatusBox, new Rectangle(STATUS_BOX_X, STATUS_BOX_Y, Graphics.StatusBox.Width, Graphics.StatusBox.Height), Color.White);

				// The score is hidden when the stored perfect score is zero or less; without ideal
				// data the target is int.MaxValue, so the score turns green only at that value.
				if (_PerfectScore > 0)
					RenderNumber(spriteBatch, ((GameplayView)View).Score, new Point(STATUS_BOX_X + SCORE_LAST_DIGIT_X, STATUS_BOX_Y + SCORE_LAST_DIGIT_Y), ((GameplayView)View).Score >= _PerfectScore);
				// Clamping keeps lives to a single digit, so a count above nine shows as 9.
				RenderNumber(spriteBatch, Math.Clamp(Keen.Lives, 0, 9), new Point(STATUS_BOX_X + LIVES_LAST_DIGIT_X, STATUS_BOX_Y + LIVES_LAST_DIGIT_Y));
				if (Keen.Keycards > 0)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(11, 10, 8, 8), new Rectangle(2 * 8, 3 * 8, 8, 8), Color.White);

				if (Keen.Gems[0] > 0)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(37, 22, 8, 8), new Rectangle(2 * 8, 2 * 8, 8, 8), Color.White);
				if (Keen.Gems[1] > 0)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(45, 22, 8, 8), new Rectangle(3 * 8, 2 * 8, 8, 8), Color.White);
				if (Keen.Gems[2] > 0)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(37, 28, 8, 8), new Rectangle(0 * 8, 3 * 8, 8, 8), Color.White);
				if (Keen.Gems[3] > 0)
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(45, 28, 8, 8), new Rectangle(1 * 8, 3 * 8, 8, 8), Color.White);

				// Negative ammo means Keen has no stunner, and an overlay replaces the digit.
				if (Keen.StunnerAmmo >= 0)
					RenderNumber(spriteBatch, Math.Clamp(Keen.StunnerAmmo, 0, 9), new Point(STATUS_BOX_X + AMMO_LAST_DIGIT_X, STATUS_BOX_Y + AMMO_LAST_DIGIT_Y));
				else
					spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(STATUS_BOX_X + STUNNER_ABSENT_OVERLAY_X, STATUS_BOX_Y + STUNNER_ABSENT_OVERLAY_Y, 16, 8), new Rectangle(1 * 8, 6 * 8, 16, 8), Color.White);
			}
		}

		/// <summary>
		/// Digits are drawn right to left, each 8 px left of the one before; for example, 305 draws
		/// 5 at lastDigitPos, 0 at 8 px left and 3 at 16 px left. A value of zero still draws one
		/// "0" because padToDigits defaults to 1.
		/// </summary>
		private void RenderNumber(SpriteBatch spriteBatch, int value, Point lastDigitPos, Boolean green = false, int padToDigits = 1)
		{
			int i = 0;
			bool isNegative = false;
			if (value < 0)
			{
				isNegative = true;
				value = Math.Abs(value);
				// The minus sign takes one of the padded slots and is drawn after the digits, left
				// of the leftmost one.
				padToDigits--;
			}
			Point position = lastDigitPos;
			while (value > 0 || i < padToDigits)
			{
				int digit = value % 10;
				value /= 10;
				// Digit glyphs sit in a four-column grid of 8 px cells; for example, 5 maps to
				// column 1, row 1, which is source (8, 8).
				Rectangle sourceRectangle = new Rectangle((digit % 4) * 8, (digit / 4) * 8, 8, 8);
				spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(position, new Point(8, 8)), sourceRectangle, (green) ? Palette.LightGreen : Palette.LightRed);
				position.X -= 8;
				i++;
			}
			if (isNegative)
				spriteBatch.Draw(Graphics.StatusBoxIcons, new Rectangle(position, new Point(8, 8)), new Rectangle(3 * 8, 3 * 8, 8, 8), (green) ? Palette.LightGreen : Palette.LightRed);
		}
	}
}
