/*
 * A bobbing foot that completes the level when Keen touches it and unlocks the Foot secret level.
 * On creation it spawns a one-shot puff child that removes itself when its animation ends. While
 * that child remains, Children is not empty, and touching the foot does nothing.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game;

internal class FootEntity : BaseEntity
{
	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	private const int OSCILLATE_AMPLITUDE = POSITION_FACTOR * 19 / 2;
	private const int OSCILLATE_PERIOD = 180;

	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	public FootEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/foot.txt")
	{
		Behavior = CreateOscillateBehavior();
		CreatePuff();
	}

	private void CreatePuff()
	{
		var puff = new DecorationEntity(ViewManager, View, "data/sprites/puff.txt");
		puff.SetRenderPriority(Constants.PRIORITY_TO_FRONT_ENTITIES);
		puff.Behavior = new IdleBehavior(puff, "Puff");
		// Flags the puff for removal when its animation finishes, which is what later lets the
		// foot respond to Keen.
		puff.Behavior.OnAnimationEnd = () =>
		{
			puff.Remove = true;
			return BehaviorEventResult.Terminate;
		};
		puff.SetParent(this);
	}

	private OscillateBehavior CreateOscillateBehavior()
	{
		return new OscillateBehavior(this, "Foot")
		{
			Amplitude = new(0, OSCILLATE_AMPLITUDE),
			CycleDuration = new(0, OSCILLATE_PERIOD)
		};
	}

	//--------------------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------------------

	public override bool ApplyClipping => false;

	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (IsCollidingWith(Keen) && !Keen.IsDying && Children.Count == 0)
		{
			//Finish the Foot secret level and instantly complete it (without reaching the exit icon)
			ViewManager.SaveData.SecretTriggerOnMapLoad[Constants.FOOT_SECRET_LEVEL_INDEX] = true;
			ViewManager.SaveData.UnlockedSecretLevels[Constants.FOOT_SECRET_LEVEL_INDEX] = true;
			((GameplayView)View).CompleteLevel();
		}

		return base.CheckCollisions(isFinalCheck);
	}
}
