/*
 * A teleporter reuses the elevator's behavior and adds a floor mat decoration as a child at its
 * origin. A receive-only teleporter is hidden and skips the collision checks, so it can only act
 * as an arrival point.
 */
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Map;

internal class TeleporterEntity : ElevatorEntity
{
	private readonly bool _ReceiveOnly;

	protected override int RenderPriority => -10;

	/// <summary>
	/// The one-unit-high strip along the top edge is the only area that triggers it.
	/// </summary>
	public override Rectangle CollisionRectangle => new(0, 0, 16, 1);

	public override string SoundEffect => "data/sound/teleporter.ogg";

	public TeleporterEntity(ViewManager viewManager, BaseView view, bool receiveOnly) : base(viewManager, view)
	{
		_ReceiveOnly = receiveOnly;
		Hidden = receiveOnly;
		new DecorationEntity(ViewManager, View, "data/sprites/teleport_mat.txt")
		{
			Position = new Point(0, 0),
		}.SetParent(this, true);
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (_ReceiveOnly)
		{
			return BehaviorEventResult.Continue;
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
