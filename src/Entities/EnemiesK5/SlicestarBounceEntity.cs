using GalaxyReimagined.Behaviors;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Views;
using GalaxyReimagined.Entities.Game;

namespace GalaxyReimagined.Entities.EnemiesK5;

/// <summary>
/// bouncing (map view, non-linear) slicestar (shikadi mine)
/// </summary>
class SlicestarBounceEntity : GameEnemy
{
    // constants -----------------------------------------
    private const int MOVEMENT_SPEED = 96; // speed of bounce
    private const string ANIMATION_ACTIVE = "Active"; // animation while moving
    private const string ANIMATION_DISAPPEAR = "Disappear"; // animation when shot enough times
    private const int SHOTS_TO_DESTROY = 5; // amount of times player's allowed to hit this before it can be shot
    private const int SHOTS_TO_DESTROY_EASY = 3; // same as above, but for easy difficulty

    // secondary vars ------------------------------------
    private int _ShotsTaken; // amount of times the entity's been shot

    // overridden: determines whether or not this entity should be activated
    // when its horizontal part is on-screen
    public override bool WideVerticalCollisionDetection => true;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="viewManager">reference to view manager</param>
    /// <param name="view">map view this entity's in</param>
    public SlicestarBounceEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/slicestar.txt")
    {
        Behavior = CreateBounceBehavior();
    }

    /// <summary>
    /// creates and returns basic bounce behavior
    /// </summary>
    /// <returns>basic bounce behavior instance</returns>
    private MomentumBehavior CreateBounceBehavior()
    {
        MomentumBehavior result = new(this, ANIMATION_ACTIVE, 0);
        // Each axis gets an independent random sign, so the mine starts in one of four diagonal
        // directions, e.g. (96, -96) moves right and up.
        result.Momentum = new(MOVEMENT_SPEED * Randomizer.GetRandomSign(), MOVEMENT_SPEED * Randomizer.GetRandomSign());
        result.PlatformHandling = true;
        result.OnHitCeiling = () =>
        {
            // Bounces only flip the sign of one axis, so the speed stays at MOVEMENT_SPEED on both
            // axes for the entity's whole life.
            result.Momentum.Y *= -1;
            PlaySound("data/sound/slicestar_bounce.ogg");
            return BehaviorEventResult.Terminate;
        };
        result.OnHitFloor = () =>
        {
            result.Momentum.Y *= -1;
            PlaySound("data/sound/slicestar_bounce.ogg");
            return BehaviorEventResult.Terminate;
        };
        result.OnHitWall = (_) =>
        {
            result.Momentum.X *= -1;
            PlaySound("data/sound/slicestar_bounce.ogg");
            return BehaviorEventResult.Terminate;
        };
        return result;
    }

    // overridden: check/handle collisions (returns false if loop should terminate due to something)
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // Only an active mine hurts Keen or takes hits; once disappearing it ignores both.
        if (Behavior.BaseAnimationName == ANIMATION_ACTIVE)
        {
            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            bool hit = false; // prevent sound from being played multiple times
            foreach (ShotEntity shot in Parent.Children
               .Where(e =>
               {
                   // Shots already disappearing are skipped so one shot cannot count twice over
                   // successive updates.
                   if (e is ShotEntity laser && laser.Origin == ShotOrigin.Keen && !laser.IsDisappearing && IsCollidingWith(laser))
                   {
                       return true;
                   }

                   return false;
               }
               ).Cast<ShotEntity>())
            {
                shot.Destroy(false);
                hit = true;
                _ShotsTaken++;
                // Stops consuming shots once the threshold is reached, so extra overlapping shots
                // in the same update survive and the counter never passes the threshold, e.g. 3
                // hits on easy end the loop at 3.
                if (_ShotsTaken == (Difficulty == UserData.GameDifficulty.Easy ? SHOTS_TO_DESTROY_EASY : SHOTS_TO_DESTROY))
                {
                    break;
                }
            }

            if (hit)
            {
                PlaySound("data/sound/shot_hit.ogg");
            }

            // Equality is enough because the loop above caps the counter at the threshold.
            if (_ShotsTaken == (Difficulty == UserData.GameDifficulty.Easy ? SHOTS_TO_DESTROY_EASY : SHOTS_TO_DESTROY))
            {
                Behavior = CreateDisappearBehavior();
                // Terminate so the replaced bounce behavior does not keep processing this update.
                return BehaviorEventResult.Terminate;
            }
        }

        return base.CheckCollisions(isFinalCheck);
    }

    /// <summary>
    /// creates and returns disappearing behavior
    /// </summary>
    /// <returns>disappearing behavior</returns>
    private IdleBehavior CreateDisappearBehavior()
    {
        IdleBehavior result = new(this, ANIMATION_DISAPPEAR, 0);
        result.OnAnimationEnd = () =>
        {
            Remove = true;
            return BehaviorEventResult.Terminate;
        };

        return result;
    }
}
