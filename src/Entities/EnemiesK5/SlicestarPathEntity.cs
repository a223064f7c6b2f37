using GalaxyReimagined.Behaviors;
using Microsoft.Xna.Framework;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Views;
using GalaxyReimagined.Entities.Game;

namespace GalaxyReimagined.Entities.EnemiesK5;

/// <summary>
/// slicestar (shikadi mine) moving on a path (all slicestars in world map view)
/// </summary>
class SlicestarPathEntity : PathEntity
{
    // constants -----------------------------------------
    private const int MOVEMENT_SPEED = 64; // speed of movement
    private const string ANIMATION_ACTIVE = "Active"; // animation while moving
    private const string ANIMATION_DISAPPEAR = "Disappear"; // animation when shot 3 times
    private const int SHOTS_TO_DESTROY = 3; // amount of times player's allowed to hit this before it can be shot
    private const int SHOTS_TO_DESTROY_EASY = 2; // same as above, but when the game's on the easy difficulty

    // secondary vars ------------------------------------
    private int _ShotsTaken; // amount of times the entity's been shot

    // overridden: color to use when drawing minimap marker
    public override Color? MinimapColor => MinimapView.ENEMY_COLOR;

    // overridden: determines whether or not this entity should be suspended
    // (removed from update calls) when it's outside the view
    public override bool SuspendWhenOutsideView => false;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="viewManager">reference to view manager</param>
    /// <param name="view">map view this entity's in</param>
    /// <param name="internalPosition">initial position of the entity</param>
    public SlicestarPathEntity(ViewManager viewManager, BaseView view, Point internalPosition)
        : base(viewManager, view, "data/sprites/slicestar.txt", internalPosition)
    { }

    // overridden: animation to use while following path
    protected override string MoveAnimation => ANIMATION_ACTIVE;  

    // overridden: speed of movement
    protected override int MoveSpeed => MOVEMENT_SPEED;  
    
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
                // in the same update survive and the counter never passes the threshold, e.g. 2
                // hits on easy end the loop at 2.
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
                // Terminate so the path behavior does not keep processing this update.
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
