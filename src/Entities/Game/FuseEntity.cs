/*
 * A fuse that Keen breaks by pogoing into it fast enough. Breaking it in play flips the switch at
 * FUSE_START_SWITCH_INDEX + FuseIndex, records it in the view's Fuses array, plays a sound and
 * spawns an explosion decoration. Break() only changes the fuse to its broken look, with no
 * switch, record, sound or effect.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Game;

internal class FuseEntity : BaseEntity
{
	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	//Animation names
	private const string ANIMATION_FUSE = "Fuse";
	private const string ANIMATION_BROKEN = "Broken";
	private const string ANIMATION_EXPLODE = "Explode";

	//Miscellaneous
	public const int BREAK_MOMENTUM = 256;

	//--------------------------------------------------------------------------
	// Other fields
	//--------------------------------------------------------------------------

	public int FuseIndex = 0;
	public bool Broken
	{
		get;
		private set;
	}

	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	public FuseEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/fuse.txt")
	{
		Behavior = new IdleBehavior(this, ANIMATION_FUSE);
	}

	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	public void Break()
	{
		// The Broken guard keeps repeated calls from rebuilding the behavior.
		if (!Broken)
		{
			InternalBreak(true);
		}
	}

	private void InternalBreak(bool breakingOnLoad)
	{
		Behavior = new IdleBehavior(this, ANIMATION_BROKEN);
		Broken = true;

		if (!breakingOnLoad)
		{
			//Fuse is being destroyed in a level - flip the switch and play sound + animation
			var view = (GameplayView)View;
			view.ApplySwitch(Constants.FUSE_START_SWITCH_INDEX + FuseIndex);
			view.Fuses[FuseIndex] = true;

			//Play sound

			PlaySound("data/sound/fuse_break.ogg");

			//Animation

			var destroyEntity = new DecorationEntity(ViewManager, View, "data/sprites/fuse.txt");
			// The explosion is parented to the fuse's parent, not to the fuse, and flags itself
			// for removal when its animation ends.
			destroyEntity.Position = Position + new Microsoft.Xna.Framework.Point(8, 2);
			destroyEntity.Behavior = new IdleBehavior(destroyEntity, ANIMATION_EXPLODE);
			destroyEntity.Behavior.OnAnimationEnd = () =>
			{
				destroyEntity.Remove = true;
				return BehaviorEventResult.Terminate;
			};
			destroyEntity.SetParent(Parent);
		}
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (Broken)
		{
			return BehaviorEventResult.Continue;
		}

		// Keen's pogo state and momentum are checked before the overlap test. The cast expects
		// Keen to be using a MomentumBehavior while pogoing.
		if (Keen.IsPogoing && ((MomentumBehavior)Keen.Behavior).Momentum.Y > BREAK_MOMENTUM && IsCollidingWith(Keen))
		{
			InternalBreak(false);
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
