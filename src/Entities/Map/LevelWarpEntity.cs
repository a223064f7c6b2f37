/*
 * Starts the level tied to LevelIndex when Keen overlaps this warp and presses a confirm key.
 * Music is stopped and an entry sound is played first, and the check is skipped while the view is
 * already starting a new level.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Map;

internal class LevelWarpEntity : BaseEntity
{
	public readonly int LevelIndex;

	public override Rectangle CollisionRectangle => new(-4, -12, 8, 8);

	public LevelWarpEntity(ViewManager viewManager, BaseView view, int levelIndex) : base(viewManager, view)
	{
		LevelIndex = levelIndex;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (!((GameplayView)View).StartingNewLevel && IsCollidingWith(Keen) && Constants.CONFIRM_KEYS.Any(k => ViewManager.MappedInput.GetStatus(k) == ButtonStatus.Pressed))
		{
			ViewManager.AudioManager.Music.StopMusic();
			PlaySound("data/sound/enter_level.ogg");
			((GameplayView)View).StartNewLevel(LevelIndex, false, false);
		}
		return BehaviorEventResult.Continue;
	}
}
