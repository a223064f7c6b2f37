using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Views;
using GalaxyReimagined.Entities.Game;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK5;

/// <summary>
/// Shockshund spark that's spit out at Keen at a high speed
/// </summary>
class ShockshundSparkEntity : BaseEntity
{
    // constants -----------------------------------------
    private const int SPEED = 192; // speed of the spark

    private const string ANIMATION_SPARK = "Spark"; // animation while the spark is active
    private const string ANIMATION_DISAPPEAR = "Disappear"; // animation when spark disappears (from touching a solid tile)

    // overridden: determines whether or not this entity should be suspended
    // (removed from update calls) when it's outside the view
    public override bool SuspendWhenOutsideView => false;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="viewManager">reference to view manager</param>
    /// <param name="view">map view this entity's in</param>
    /// <param name="direction">direction of spark (left/right)</param>
    public ShockshundSparkEntity(ViewManager viewManager, BaseView view, int direction) : base(viewManager, view, "data/sprites/shockshund_spark.txt")
    {
        MomentumBehavior behavior = new(this, ANIMATION_SPARK, 0);
        // Math.Sign maps any direction value to -1, 0 or 1, so the speed is always exactly SPEED;
        // a direction of 0 gives a spark with no momentum at all.
        behavior.Momentum = new(Math.Sign(direction) * SPEED, 0);
        // Touching any solid surface ends the spark; each handler swaps in the disappear behavior
        // and terminates so the old momentum behavior stops processing this update.
        behavior.OnHitCeiling = () =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        behavior.OnHitFloor = () =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        behavior.OnHitWall = (_) =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        // With slope handling off, a slope counts as a floor or wall hit, so the spark breaks on
        // slopes instead of riding along them.
        behavior.SlopeHandling = false;
        Behavior = behavior;
    }

    /// <summary>
    /// destroys spark
    /// </summary>
    private void Destroy()
    {
        // The spark stays on the map until the disappear animation finishes, and only then is
        // flagged for removal.
        IdleBehavior behavior = new(this, ANIMATION_DISAPPEAR, 0);
        behavior.OnAnimationEnd = () =>
        {
            Remove = true;
            return BehaviorEventResult.Terminate;
        };
        Behavior = behavior;
    }

    // overridden: check for collisions; returns false to terminate loop
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // The animation check keeps a spark that is already disappearing from killing Keen;
        // Destroy runs first so the spark stops being deadly even if Die has side effects.
        if (Behavior.BaseAnimationName == ANIMATION_SPARK && IsCollidingWith(Keen))
        {
            Destroy();
            Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
        }
        return base.CheckCollisions(isFinalCheck);
    }
}
