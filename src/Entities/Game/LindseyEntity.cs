/*
 * A floating checkpoint pickup: it bobs vertically under an OscillateBehavior and, the first time
 * Keen touches it on a final collision check, records itself as collected, sets a checkpoint on
 * the ground below it and removes itself.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game
{
	internal class LindseyEntity : BaseEntity
	{
		const int MOVEMENT_AMPLITUDE = 768;
		const int MOVEMENT_DURATION = 180;
		const int MAX_BELOW_DISTANCE = 128;

		public bool RespawnFaceLeft;
		public bool Used;
		public Point OriginalPosition;

		public override Color? MinimapColor => Views.MinimapView.LINDSEY_COLOR;

		public LindseyEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, $"{DATA_SPRITES}/lindsey.txt")
		{
			Behavior = CreateFloatBehavior();
		}

		private OscillateBehavior CreateFloatBehavior()
		{
			return new OscillateBehavior(this, "Lindsey", 0)
			{
				Amplitude = new Point(0, MOVEMENT_AMPLITUDE),
				CycleDuration = new Point(0, MOVEMENT_DURATION)
			};
		}

		public override bool ApplyClipping => false;

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// Used blocks a second trigger before removal takes effect, and a dying Keen cannot
			// claim it.
			if (IsCollidingWith(Keen) && isFinalCheck && !Used && !Keen.IsDying)
			{
				Used = true;
				PlaySound($"{DATA_SOUND}/important_item.ogg");

				GameplayView gameView = (GameplayView)View;
				// The popup plays only in the first level, when save slot 0 is not completed and
				// no checkpoint has been reached yet.
				if (gameView.LevelIndex == 0 && !ViewManager.SaveData[0].Completed && gameView.Checkpoint == null)
				{
					gameView.StartPopupSequence("Lindsey", null);
				}

				gameView.RegisterCollectedItem(OriginalPosition);

				Point respawnPosition = new(OriginalPosition.X * POSITION_FACTOR, OriginalPosition.Y * POSITION_FACTOR);

				// Scans down at most 127 rows from OriginalPosition for the first Solid or
				// Platform entry; a floor 3 rows below moves the respawn Y down by 3 *
				// POSITION_FACTOR, and with no floor in range the respawn stays at
				// OriginalPosition.
				for (int y = 0; y < MAX_BELOW_DISTANCE; y++)
				{
					if (SolidityMap[OriginalPosition.X, OriginalPosition.Y + y] == TileSolidity.Solid
						|| SolidityMap[OriginalPosition.X, OriginalPosition.Y + y] == TileSolidity.Platform)
					{
						respawnPosition.Y += y * POSITION_FACTOR;
						break;
					}
				}

				gameView.SetCheckpoint(respawnPosition, RespawnFaceLeft);

				Remove = true;
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
