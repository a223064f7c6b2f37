/*
 * Walks a randomly colored enemy back and forth and turns it toward Keen each time its walk timer
 * fires. While it is not stunned, touching it calls Keen.Die, and a Keen shot stuns it.
 */
using Microsoft.Xna.Framework;
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK6;

class BloogEntity : GameEnemy
{
    public override Point? StunStarsOffset => new Point(0, -2304);

    private const int WALK_SPEED = 32;
    private const int MINIMUM_DIRECTION_CHANGE_TIME = 120;
    private const int MAXIMUM_DIRECTION_CHANGE_TIME = 450;
    private const string ANIMATION_WALK = "Walk";

    public BloogEntity(ViewManager viewManager, BaseView view, int color = -1) : base(viewManager, view, GetColoredSpriteFilename("data/sprites/bloog_#COLOR#.txt", color))
    {
        Behavior = CreateWalkBehavior();
    }

    /// <summary>
    /// Maps a color index to a name and puts it in place of #COLOR#: 2 turns
    /// data/sprites/bloog_#COLOR#.txt into data/sprites/bloog_blue.txt. A negative index draws from
    /// the global randomizer, since a static method has no entity Randomizer. Any other index
    /// outside 0 to 3 throws ArgumentException.
    /// </summary>
    public static string GetColoredSpriteFilename(string baseFilename, int color)
    {
        if (color < 0)
        {
            color = Misc.Randomizer.GlobalRandomizer.GetRandomValue(0, 3);
        }

        string colorName = color switch
        {
            0 => "red",
            1 => "yellow",
            2 => "blue",
            3 => "green",
            _ => throw new ArgumentException("Invalid color"),
        };

        return baseFilename.Replace("#COLOR#", colorName);
    }

    private WalkBehavior CreateWalkBehavior()
    {
        // Starts at 32 in a random direction. The first turn toward Keen comes after a duration
        // drawn by GetRandomValue between 120 and 450.
        WalkBehavior result = new WalkBehavior(this, ANIMATION_WALK)
        {
            Momentum = Randomizer.GetRandomSign() * WALK_SPEED,
            TimerDuration = Randomizer.GetRandomValue(MINIMUM_DIRECTION_CHANGE_TIME, MAXIMUM_DIRECTION_CHANGE_TIME),
            OnTimer = HandleWalkTimer
        };

        return result;
    }

    private BehaviorEventResult HandleWalkTimer()
    {
        int directionDifference = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);

        // When Keen is level in X, the current direction is kept.
        if (directionDifference != 0)
        {
            ((WalkBehavior)Behavior).Momentum = directionDifference * WALK_SPEED;
        }

        return BehaviorEventResult.Continue;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (!Stunned)
        {
            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            if (DestroyAllCollidingKeenShots())
            {
                Stun();
                return BehaviorEventResult.Terminate;
            }
        }

        return base.CheckCollisions(isFinalCheck);
    }
}
