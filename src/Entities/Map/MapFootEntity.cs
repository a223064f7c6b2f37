/*
 * A vertically bobbing foot on the map that Keen can ride; it stays hidden for as long as Keen is
 * riding any foot.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Map;

internal class MapFootEntity : BaseEntity
{
	public override bool ApplyClipping => false;

	protected override int RenderPriority => Constants.PRIORITY_TO_FRONT_ENTITIES;

	private const int OSCILLATE_AMPLITUDE = 288;
	private const int OSCILLATE_PERIOD = 180;

	public MapFootEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/foot_map.txt")
	{
		Behavior = CreateOscillateBehavior();
	}

	protected override void DoUpdate()
	{
		base.DoUpdate();
		// This overwrites Hidden on every update, so the Hidden = true set on boarding lasts only
		// until the ride state is read again.
		Hidden = Keen.IsRidingFoot;
	}

	private OscillateBehavior CreateOscillateBehavior()
	{
		return new OscillateBehavior(this, "Foot")
		{
			Amplitude = new Point(0, OSCILLATE_AMPLITUDE),
			CycleDuration = new Point(0, OSCILLATE_PERIOD),
		};
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		// If Keen touches the foot, it can be ridden again
		if (IsCollidingWith(Keen) && Constants.CONFIRM_KEYS.Any(k => ViewManager.MappedInput.GetStatus(k) == ButtonStatus.Pressed) && !Keen.IsRidingFoot)
		{
			// Find the foot farthest from this one and make Keen start from that one
			MapFootEntity foot = Parent.Children.Where(e => e is MapFootEntity).Cast<MapFootEntity>().MaxBy(t => (InternalPosition.ToVector2() - t.InternalPosition.ToVector2()).Length());
			Keen.RideFoot(foot.InternalPosition);
			// Hide this one
			Hidden = true;
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
