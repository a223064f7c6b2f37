/*
 * A door that does one of three things: sends Keen to Target, opens a keycard door, or stays shut
 * until enough destroyed Bipships lie nearby. While BipCount is non-negative, the door ignores
 * Keen. Each update counts destroyed BipshipEntity siblings in a box around the door. Once that
 * count reaches BipCount, matching tiles on layer 1 advance, and BipCount becomes -1, which makes
 * the door usable.
 */
using System.Linq;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.EnemiesK6;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game;

internal class DoorEntity : BaseEntity
{
	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	private const int BIP_DETECTION_HORIZONTAL = Constants.TileSize * 9 / 8;
	/// <summary>
	/// The detection box reaches BIP_DETECTION_HORIZONTAL to each side, BIP_DETECTION_ABOVE above
	/// and BIP_DETECTION_BELOW below the door's position. The +1 in each size makes the far edges
	/// inclusive.
	/// </summary>
	private const int BIP_DETECTION_ABOVE = Constants.TileSize * 9 / 8;
	private const int BIP_DETECTION_BELOW = Constants.TileSize - 16;

	public readonly Point Target;
	public bool Stealth;
	public int SecretUnlock = -1;
	public int KeycardLink = -1;
	public int BipCount = -1;

	public DoorEntity(ViewManager viewManager, BaseView view, Point target) : base(viewManager, view)
	{
		Target = target;
	}

	public override Rectangle CollisionRectangle => new Rectangle(-2, -16, 20, 16);

	public override bool ApplyClipping => false;

	protected override void DoUpdate()
	{
		if (BipCount >= 0 && GetBipsInRange() >= BipCount)
		{
			Tilemap tilemap = ((GameplayView)View).Level.Layers[1];
			// Only icons whose value equals 192 + BipCount are affected. Each such tile is
			// replaced by its SwitchNextTile and queued for solidity regeneration; tiles with no
			// next tile are left as they are.
			foreach (var icon in ((GameplayView)View).Level.Icons.Where(icon => (int)icon.Value == 192 + BipCount))
			{
				var iconPosition = icon.Position;
				var tileInfo = tilemap.GetTileInfo(iconPosition.X, iconPosition.Y);

				if (tileInfo.SwitchNextTile > 0)
				{
					tilemap.TileIndices[iconPosition.X, iconPosition.Y] = tileInfo.SwitchNextTile;
					((GameplayView)View).NeedRegenerateSolidityMapTiles.Add(iconPosition);
				}
			}
			BipCount = -1;
		}

		base.DoUpdate();
	}

	public int GetBipsInRange()
	{
		// A disabled count reports int.MaxValue, so any comparison of the form count >= required
		// succeeds.
		if (BipCount < 0)
			return int.MaxValue;

		else
		{
			var checkRect = new Rectangle(Position.X - BIP_DETECTION_HORIZONTAL, Position.Y - BIP_DETECTION_ABOVE, BIP_DETECTION_HORIZONTAL * 2 + 1, BIP_DETECTION_ABOVE + BIP_DETECTION_BELOW + 1);
			return Parent.Children.Count(e => (e is BipshipEntity { Destroyed: true } && checkRect.Contains(e.Position)));
		}
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (IsCollidingWith(Keen) && Keen.MayInteract && BipCount < 0)
		{
			Stealth = false;
			if (KeycardLink >= 0)
			{
				// The midpoint of the collision box, scaled by POSITION_FACTOR, gives the X position Keen
				// lines up on.
				Keen.OpenDoor((AbsoluteCollisionRectangle.X + AbsoluteCollisionRectangle.Right) * POSITION_FACTOR / 2, KeycardLink);
			}
			else
			{
				Keen.EnterDoor((AbsoluteCollisionRectangle.X + AbsoluteCollisionRectangle.Right) * POSITION_FACTOR / 2, Target);

				if (SecretUnlock >= 0)
				{
					ViewManager.SaveData.UnlockedSecretLevels[SecretUnlock] = true;
					ViewManager.SaveData.SecretTriggerOnMapLoad[SecretUnlock] = true;
				}
			}
		}

		return BehaviorEventResult.Continue;
	}
}
