/*
 * Opens the world-selection menu when Keen stands inside this trigger zone on solid footing and
 * presses Up. The check runs on every collision pass and never stops the behavior chain.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game;

internal class BWBEntryEntity : BaseEntity
{
	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	public BWBEntryEntity(ViewManager viewManager, BaseView view)
		: base(viewManager, view)
	{
	}

	//--------------------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------------------

	public override Rectangle CollisionRectangle => new Rectangle(-8, -16, 72, 16);

	public override bool ApplyClipping => false;

	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		// All four conditions must hold in the same check: Keen overlaps the zone, he is not
		// dying, something solid is directly below his bottom edge, and Up's status is Pressed.
		if (IsCollidingWith(Keen) && !Keen.IsDying && Keen.IsObstructed(EntityHitboxEdge.Bottom, true, true) && ViewManager.MappedInput.GetStatus(Input.KeyFunctions.Up) == Input.ButtonStatus.Pressed)
		{
			((GameplayView)View).OpenSelectWorldMenu();
		}
		return BehaviorEventResult.Continue;
	}
}
