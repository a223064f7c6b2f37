using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK5;

/// <summary>
/// Spindred fireball bouncing entity
/// </summary>
class SpindredEntity : GameEnemy
{
    // constants -----------------------------------------
    private const string ANIMATION_BOUNCE = "Bounce";
    private const int MAX_SPEED = 192;
    private const int REBOUND_SPEED = 160;
    private const int ACCELERATION = 10;
    private const int BOUNCE_COUNT = 3;
    private const int ACCELERATION_DELAY = 5;

    // secondary vars ------------------------------------
    private int _Bounces; // amount of times the fireball's bounced

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="viewManager">reference to view manager</param>
    /// <param name="view">map view this entity's in</param>
    public SpindredEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/spindred.txt")
    {
        Behavior = CreateBounceBehavior();
    }

    /// <summary>
    /// creates and returns bounce behavior
    /// </summary>
    /// <returns>bounce behavior instance</returns>
    private MomentumBehavior CreateBounceBehavior()
    {
        MomentumBehavior result = new(this, ANIMATION_BOUNCE, 0);
        // Starts moving downward at full speed.
        result.Momentum.Y = MAX_SPEED;
        result.Acceleration.Y = ACCELERATION;
        result.PlatformHandling = true;
        result.MinMomentumY = -MAX_SPEED;
        result.MaxMomentumY = MAX_SPEED;
        result.OnHitFloor = HandleBounceHit;
        result.OnHitCeiling = HandleBounceHit;

        return result;
    }

    /// <summary>
    /// handles momentum behavior hitting floor/ceiling
    /// </summary>
    /// <returns>terminate</returns>
    private BehaviorEventResult HandleBounceHit()
    {
        MomentumBehavior behavior = (MomentumBehavior)Behavior;
        int accelerationYSign = Math.Sign(behavior.Acceleration.Y);
        _Bounces++;
        // The rebound goes against gravity, e.g. with acceleration +10 the momentum becomes -160.
        behavior.Momentum.Y = REBOUND_SPEED * -accelerationYSign;
        // pause acceleration here
        behavior.AccelerationDelay.Y = ACCELERATION_DELAY;
        // Every BOUNCE_COUNT bounces gravity reverses, so the fireball shifts its bounce between
        // floor and ceiling.
        if (_Bounces >= BOUNCE_COUNT)
        {
            _Bounces = 0;
            behavior.Acceleration.Y *= -1;
        }
        PlaySound("data/sound/spindred_bounce.ogg");
        return BehaviorEventResult.Terminate;
    }

    // overridden: check/handle collisions (returns false if loop should terminate due to something)
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // do Keen collision first, lasers continue after no matter what (if it's the case that this
        // collided with one)
        if (IsCollidingWith(Keen))
        {
            Keen.Die();
        }

        // Shots are destroyed but the fireball takes no damage.
        DestroyAllCollidingKeenShots();

        return base.CheckCollisions(isFinalCheck);
    }
}
