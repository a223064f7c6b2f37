/*
 * A gem slot that takes one gem of its Color from Keen and starts the placing action tied to
 * SwitchIndex. Animations are chosen by appending the colour number to Empty or Full, so colour 2
 * uses Empty2 and Full2. _Triggered prevents a second placement, and setting Full also sets
 * _Triggered to the same value.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Game;

internal class GemHolderEntity : BaseEntity
{
	//--------------------------------------------------------------------------
	// Animation names
	//--------------------------------------------------------------------------

	private const string ANIMATION_EMPTY = "Empty";
	private const string ANIMATION_FULL = "Full";

	//--------------------------------------------------------------------------
	// Other fields
	//--------------------------------------------------------------------------

	public readonly int Color;
	public readonly int SwitchIndex;
	private bool _Triggered;
	private bool _Full;

	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	public GemHolderEntity(ViewManager viewManager, BaseView view, int color, int switchIndex)
		: base(viewManager, view, "data/sprites/gem_holder.txt")
	{
		SwitchIndex = switchIndex;
		Color = color;
		SpriteInstance.Animation = ANIMATION_EMPTY + Color.ToString();
	}

	//--------------------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------------------
	
	public override Microsoft.Xna.Framework.Rectangle CollisionRectangle => new(-6, -14, 12, 12);
	protected override int RenderPriority => -1;
	public bool Full
	{
		get => _Full;
		set
		{
			// Setting Full to false re-arms the holder as well as showing it empty.
			SpriteInstance.Animation = ((value ? ANIMATION_FULL : ANIMATION_EMPTY) + (Color.ToString()));
			_Full = value;
			_Triggered = _Full;
		}
	}
	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		// Keen must be allowed to place a gem and must hold at least one gem of this colour. The
		// gem is deducted here and _Triggered is set at once, so later checks do nothing until
		// Full is set to false.
		if (!_Triggered && IsCollidingWith(Keen) && Keen.MayPlaceGem && Keen.Gems[Color] > 0)
		{
			Keen.Gems[Color]--;
			Keen.PlaceGem((AbsoluteCollisionRectangle.X + AbsoluteCollisionRectangle.Right) * POSITION_FACTOR / 2, SwitchIndex);
			_Triggered = true;
		}
		return BehaviorEventResult.Continue;
	}
}
