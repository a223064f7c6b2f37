using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalaxyReimagined.Fonts;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Map;

/// <summary>
/// Draws the info box for whichever level entrance Keen is standing on; with no entrance under him,
/// or while he rides the foot, nothing is drawn.
/// </summary>
internal class LevelInfoBoxEntity(ViewManager viewManager, BaseView view) : BaseEntity(viewManager, view)
{
	private GameFont Font => ViewManager.MediumFont;

	public override bool ApplyClipping => false;
	public override bool SuspendWhenOutsideView => false;

	protected override int RenderPriority => Constants.PRIORITY_UI;

	private static readonly Point LEVEL_INFO_SIZE = new(112, 68);
	private const int LEVEL_INFO_DISTANCE_FROM_BOTTOM = 8;

	protected override void CustomRender(SpriteBatch spriteBatch, Rectangle viewArea)
	{
		// Do not show anything while Keen is riding the foot
		if (Keen.IsRidingFoot)
		{
			return;
		}
		// Get the level the Keen is currently standing by
		LevelWarpEntity levelWarp = Parent.Children.FirstOrDefault(c => c is LevelWarpEntity w && Keen.IsCollidingWith(w)) as LevelWarpEntity;
		if (levelWarp == null)
		{
			return;
		}
		// Get the level title and difficulty
		string levelTitle = ViewManager.LevelTitles[levelWarp.LevelIndex];
		int levelDifficulty = ViewManager.LevelDifficulties[levelWarp.LevelIndex];
		// Render the box with the level's name only (if the level is in the list of levels to ignore for percent calculation or if the level wasn't completed yet)
		bool simpleDisplay = SaveData.IGNORE_IN_PERCENT_LEVELS.Contains(levelWarp.LevelIndex) || !ViewManager.SaveData[levelWarp.LevelIndex].Completed;
		if (simpleDisplay)
		{
			// Calculate the box size and position
			int boxWidth = Math.Max(LEVEL_INFO_SIZE.X, Font.GetSingleLineWidth(levelTitle)) + 24 + 32;
			int boxHeightExtra = levelDifficulty > 0 ? 12 : 0;
			// Box is centred horizontally on a 320x200 screen and sits
			// LEVEL_INFO_DISTANCE_FROM_BOTTOM above the bottom edge, with 12 extra pixels of
			// height to fit the dot row when the level has a difficulty.
			Rectangle boxArea = new((Constants.CANVAS_WIDTH - boxWidth)/2, Constants.CANVAS_HEIGHT - Font.LineHeight - 24 - boxHeightExtra - LEVEL_INFO_DISTANCE_FROM_BOTTOM, boxWidth, Font.LineHeight + 24 + boxHeightExtra);
			// Render the box background
			Utils.DrawNineSlice(spriteBatch, ViewManager.Graphics.MenuBorders, boxArea, new Rectangle(32, 0, 32, 32), new Rectangle(8, 8, 16, 16), Color.White, Misc.NineSliceBehavior.Stretch);
			// Render the title
			Font.RenderSingleLine(spriteBatch, levelTitle, new Point((boxArea.Left + boxArea.Right)/2, (boxArea.Top + boxArea.Bottom - boxHeightExtra)/2), 0, 0, Palette.Black);
			// Render the progress dots
			if (levelDifficulty > 0)
			{
				// Calculate how many dots need to be shown and where the first one is
				int progressTotal = Math.Max(5, levelDifficulty);
				// Dots are spaced 12 pixels apart and centred in the box; at least five are always
				// drawn, e.g. difficulty 3 gives 3 filled and 2 empty dots, and a 112-wide box
				// starts them at (112-60)/2+2 = 28.
				int progressSide = (boxArea.Width - progressTotal*12)/2 + 2;
				// Render them
				for (int p = 0; p < progressTotal; ++p)
				{
					if (p < levelDifficulty)
					{
						spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(boxArea.Left + progressSide + p*12, boxArea.Bottom - LEVEL_INFO_DISTANCE_FROM_BOTTOM - 16 + 4, 8, 8), new Rectangle(32, 48, 8, 8), Color.White);
					}
					else
					{
						spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(boxArea.Left + progressSide + p*12, boxArea.Bottom - LEVEL_INFO_DISTANCE_FROM_BOTTOM - 16 + 4, 8, 8), new Rectangle(40, 48, 8, 8), Color.White);
					}
				}
			}
		}
		// Otherwise, show the full display with high score and collectibles
		else
		{
			// Only levels that are completed and count toward the percentage reach this branch, so
			// the save entry is known to be populated.
			LevelSaveData save = ViewManager.SaveData[levelWarp.LevelIndex];
			LevelSaveData idealData = SaveData.IdealSaveData[levelWarp.LevelIndex];
			// Calculate the high score and the ideal high score's lengths
			string score = save.HighScore.ToString("N0", CultureInfo.InvariantCulture);
			string idealScore = "/" + idealData.HighScore.ToString("N0", CultureInfo.InvariantCulture);
			// Width of the wider of the two score lines plus room for the 16-pixel score icon and
			// a 4-pixel gap.
			int scoreWidth = Math.Max(Font.GetSingleLineWidth(score), Font.GetSingleLineWidth(idealScore)) + 16 + 4;
			// Count all available achievements
			int achievementCount = 0;
			// Only items present in the ideal run take a slot, so this count must match what
			// DrawCollectible advances itemX for, or the row will not be centred.
			for (int g = 0; g < 8; ++g)
			{
				if (idealData.Gnosticenes[g])
				{
					++achievementCount;
				}
			}
			for (int b = 0; b < 16; ++b)
			{
				if (idealData.Batteries[b])
				{
					++achievementCount;
				}
			}
			for (int f = 0; f < 4; ++f)
			{
				if (idealData.Fuses[f])
				{
					++achievementCount;
				}
			}
			if (idealData.Pogo)
			{
				++achievementCount;
			}
			if (idealData.Stunner)
			{
				++achievementCount;
			}
			if (idealData.Wetsuit)
			{
				++achievementCount;
			}
			if (idealData.GrapplingHook)
			{
				++achievementCount;
			}
			if (idealData.RadarChip)
			{
				++achievementCount;
			}
			int boxWidth = Math.Max(LEVEL_INFO_SIZE.X, Font.GetSingleLineWidth(levelTitle)) + 24 + 32;
			// Each collectible takes 24 pixels; e.g. a score width of 60 and 10 items need at
			// least 60+240+24 = 324 pixels.
			boxWidth = Math.Max(boxWidth, scoreWidth + achievementCount*24 + 24);
			Rectangle boxArea = new((Constants.CANVAS_WIDTH - boxWidth)/2, Constants.CANVAS_HEIGHT - LEVEL_INFO_SIZE.Y - LEVEL_INFO_DISTANCE_FROM_BOTTOM, boxWidth, LEVEL_INFO_SIZE.Y);
			// Render the box background
			Utils.DrawNineSlice(spriteBatch, ViewManager.Graphics.MenuBorders, boxArea, new Rectangle(32, 0, 32, 32), new Rectangle(8, 8, 16, 16), Color.White, Misc.NineSliceBehavior.Stretch);
			// Render the title
			Font.RenderSingleLine(spriteBatch, levelTitle, new Point((boxArea.Left + boxArea.Right)/2, boxArea.Y + 12 + 8), 0, 0, Palette.Black);
			// Render the doorways in the top-left and top-right corners if the level has no checkpoints and/or the level has been completed with a perfect score
			if (save.NoCheckpoints)
			{
				spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(boxArea.Left + 12, boxArea.Top + 12, 16, 16), new Rectangle(16, 0, 16, 16), Color.White);
			}
			if (save.Perfect)
			{
				spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(boxArea.Right - 12 - 16, boxArea.Top + 12, 16, 16), new Rectangle(16, 0, 16, 16), Color.White);
			}
			// Render the progress dots
			if (levelDifficulty > 0)
			{
				// Calculate how many dots need to be shown and where the first one is
				int progressTotal = Math.Max(5, levelDifficulty);
				int progressSide = (boxArea.Width - progressTotal*12)/2 + 2;
				// Render them
				for (int p = 0; p < progressTotal; ++p)
				{
					if (p < levelDifficulty)
					{
						spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(boxArea.Left + progressSide + p*12, boxArea.Top + 12 + 16 + 1, 8, 8), new Rectangle(32, 48, 8, 8), Color.White);
					}
					else
					{
						spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(boxArea.Left + progressSide + p*12, boxArea.Top + 12 + 16 + 1, 8, 8), new Rectangle(40, 48, 8, 8), Color.White);
					}
				}
			}
			// Render the score of the current save and the score of the Ideal save for comparison
			int itemX = (boxArea.Left + boxArea.Right)/2 - scoreWidth/2 - achievementCount*24/2;
			int itemY = boxArea.Top + 12 + 16 + 12;
			spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(itemX, itemY, 16, 16), new Rectangle(0, 16, 16, 16), Color.White);
			// Score and ideal score are right-aligned at the same x, so their digits line up one
			// above the other.
			Font.RenderSingleLine(spriteBatch, score, new Point(itemX + scoreWidth, itemY), 1, -1, Palette.Black);
			Font.RenderSingleLine(spriteBatch, idealScore, new Point(itemX + scoreWidth, itemY + Font.LineHeight), 1, -1, Palette.Black);
			itemX += scoreWidth + 8;
			// Render the gnosticenes
			for (int g = 0; g < 8; ++g)
			{
				DrawCollectible(idealData.Gnosticenes[g], save.Gnosticenes[g], new Point(16, 16));
			}
			// Render the batteries
			for (int b = 0; b < 16; ++b)
			{
				DrawCollectible(idealData.Batteries[b], save.Batteries[b], new Point(32, 0));
			}
			// Render the fuses
			for (int f = 0; f < 4; ++f)
			{
				DrawCollectible(idealData.Fuses[f], save.Fuses[f], new Point(32, 16));
			}
			// Render the powers
			DrawCollectible(idealData.Pogo, save.Pogo, new Point(0, 32));
			DrawCollectible(idealData.Stunner, save.Stunner, new Point(16, 32));
			DrawCollectible(idealData.Wetsuit, save.Wetsuit, new Point(0, 48));
			DrawCollectible(idealData.GrapplingHook, save.GrapplingHook, new Point(16, 48));
			DrawCollectible(idealData.RadarChip, save.RadarChip, new Point(32, 32));

			// Helper function to render a collectible of the Ideal playthrough: colored if it was collected in this one, darkened otherwise
			void DrawCollectible(bool isIdeal, bool isUnlocked, Point srcOrigin)
			{
				// Items that are absent in the ideal run get no slot at all, rather than a slot
				// left empty.
				if (isIdeal)
				{
					if (isUnlocked)
					{
						spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(itemX, itemY, 16, 16), new Rectangle(srcOrigin.X, srcOrigin.Y, 16, 16), Color.White);
					}
					else
					{
						// Drawing with a black tint turns the icon into a silhouette, which marks
						// an item the ideal run holds but this save has not collected.
						spriteBatch.Draw(ViewManager.Graphics.LevelProgressIcons, new Rectangle(itemX, itemY, 16, 16), new Rectangle(srcOrigin.X, srcOrigin.Y, 16, 16), Color.Black);
					}
					itemX += 24;
				}
			}
		}
	}
}
