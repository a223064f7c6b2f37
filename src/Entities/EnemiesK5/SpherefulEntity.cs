using Microsoft.Xna.Framework;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK5;

/// <summary>
/// Sphereful entity is a large bouncing sphere that accelerates in a direction
/// </summary>
class SpherefulEntity : GameEnemy
{
    // constants -----------------------------------------
    private const string ANIMATION_SPHERE = "Sphere";
    private const string ANIMATION_SPIKE = "Spike";
    private const int SPEED_CAP_X = 40;
    private const int ACCELERATION_X = 1;
    private const int ACCELERATION_Y = 1;
    /// <summary>
    /// These are bounce momentum values, not a distance; a floor hit sets vertical momentum to the
    /// negated value.
    /// </summary>
    private const int MIN_BOUNCE_SPEED_Y = 32; // not actually the speed--this is kind of confusing--
    private const int MAX_BOUNCE_SPEED_Y = 96; // you need to look at the code
    private const int BOUNCE_SPEED_ADJUST_STEP = 12;
    private const int SPIKE_MOVE_SPEED = 32;
    /// <summary>
    /// Tracker rectangle in tile units; positions below are scaled by 64 plus 32, e.g. -13 becomes
    /// -800, the center of that tile.
    /// </summary>
    private static readonly Rectangle TrackerRect = new(-13, -22, 26, 24);

    // members -----------
    private int _BounceYSpeed = MIN_BOUNCE_SPEED_Y;

    // overridden: determines whether or not this entity should be activated when its horizontal part
    // is on-screen
    public override bool WideVerticalCollisionDetection => true;

    // secondary vars ------------------------------------
    private int _LastY; // last y position; used to track if the entity's gaining height (from bouncing)
    private int _HeightAdjustDir; // 1/-1 if the bounce height should change the next time the entity touches the ground

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="viewManager">reference to view manager</param>
    /// <param name="view">map view this entity's in</param>
    public SpherefulEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/sphereful.txt")
    {
        Behavior = CreateBounceBehavior();
        CreateTrackers();
    }

    /// <summary>
    /// creates and adds (to self) trackers
    /// </summary>
    private void CreateTrackers()
    {
        DecorationEntity PrepareTracker(Point initialDirection)
        {
            // create tracker
            DecorationEntity tracker = new(ViewManager, View, "data/sprites/sphereful.txt");
            TargetBehavior targetBehavior = new(tracker, ANIMATION_SPIKE, 0);
            tracker.Behavior = targetBehavior;
            tracker.SetParent(this, true);
            // A spike starts at the corner opposite its direction and travels to the corner in its
            // direction, e.g. (1, 1) goes from left-top to right-bottom.
            Point position = new()
            {
                X = initialDirection.X < 0 ? TrackerRect.Right : TrackerRect.Left,
                Y = initialDirection.Y < 0 ? TrackerRect.Bottom : TrackerRect.Top
            };
            position = new(position.X * 64 + 32, position.Y * 64 + 32);
            tracker.InternalPosition = position;
            // Render priority flips each leg so the spike draws in front on one pass and behind on
            // the return, giving an orbiting look.
            int initialRenderPriority = initialDirection.Y < 0 ? -1 : 1; 
            tracker.SetRenderPriority(initialRenderPriority);
            tracker.SetSuspendWhenOutsideView(false);
            Point target = new()
            {
                X = initialDirection.X < 0 ? TrackerRect.Left : TrackerRect.Right,
                Y = initialDirection.Y < 0 ? TrackerRect.Top : TrackerRect.Bottom
            };
            target = new(target.X * 64 + 32, target.Y * 64 + 32);
            targetBehavior.Target = target;
            targetBehavior.Speed = SPIKE_MOVE_SPEED;
            bool invert = true;
            // On each arrival the target swaps between start and end corner, so the spike shuttles
            // forever.
            targetBehavior.OnReachTarget = () =>
            {
                if (invert)
                {
                    targetBehavior.Target = position;
                    tracker.SetRenderPriority(-initialRenderPriority);
                }
                else
                {
                    targetBehavior.Target = target;
                    tracker.SetRenderPriority(initialRenderPriority);
                }
                invert = !invert;
                return BehaviorEventResult.Terminate;
            };

            return tracker;
        }

        PrepareTracker(new(1, 1)).SetParent(this, true);
        PrepareTracker(new(-1, 1)).SetParent(this, true);
        PrepareTracker(new(1, -1)).SetParent(this, true);
        PrepareTracker(new(-1, -1)).SetParent(this, true);
    }

    /// <summary>
    /// creates and returns bounce behavior
    /// </summary>
    /// <returns>bounce behavior instance</returns>
    private MomentumBehavior CreateBounceBehavior()
    {
        MomentumBehavior result = new(this, ANIMATION_SPHERE, 0);
        result.PlatformHandling = true;
        result.MinMomentumX = -SPEED_CAP_X;
        result.MaxMomentumX = SPEED_CAP_X;
        result.MinMomentumY = -MAX_BOUNCE_SPEED_Y;
        result.MaxMomentumY = MAX_BOUNCE_SPEED_Y;
        // Starts with an upward bounce at the minimum strength.
        result.Momentum.Y = -MIN_BOUNCE_SPEED_Y;
        result.Acceleration.Y = ACCELERATION_Y;
        result.OnUpdate = HandleBounceUpdate;
        result.OnHitCeiling = () =>
        {
            result.Momentum.Y = 0;
            PlaySound("data/sound/sphereful_bounce_other.ogg");
            return BehaviorEventResult.Terminate;
        };
        result.OnHitWall = (_) =>
        {
            result.Momentum.X *= -1;
            PlaySound("data/sound/sphereful_bounce_other.ogg");
            return BehaviorEventResult.Terminate;
        };
        result.OnHitFloor = HandleBounceHitFloor;

        return result;
    }

    /// <summary>
    /// handles momentum behavior updates
    /// </summary>
    /// <returns>terminate or continue</returns>
    private BehaviorEventResult HandleBounceUpdate()
    {
        int yDifference = Math.Sign(InternalPosition.Y - _LastY);
        _LastY = InternalPosition.Y;
        // Once the sphere stops rising, one decision per bounce is recorded: grow the bounce when
        // Keen is above, shrink it when below.
        if (yDifference >= 0 && _HeightAdjustDir == 0)
        {
            _HeightAdjustDir = -Math.Sign(Keen.InternalPosition.Y - InternalPosition.Y);
        }

        // Horizontal acceleration always pushes toward Keen, capped at SPEED_CAP_X.
        if (Keen.InternalPosition.X < InternalPosition.X)
        {
            ((MomentumBehavior)Behavior).Acceleration.X = -ACCELERATION_X;
        }
        else
        {
            ((MomentumBehavior)Behavior).Acceleration.X = ACCELERATION_X;
        }
        return BehaviorEventResult.Continue;
    }

    /// <summary>
    /// handler for bounce hit floor
    /// </summary>
    /// <returns>terminate (obviously)</returns>
    private BehaviorEventResult HandleBounceHitFloor()
    {
        // Bounce strength moves one step per floor hit within range, e.g. 32 plus 12 gives 44;
        // from 96 it stays 96.
        _BounceYSpeed = Math.Clamp(_BounceYSpeed + BOUNCE_SPEED_ADJUST_STEP * _HeightAdjustDir, MIN_BOUNCE_SPEED_Y, MAX_BOUNCE_SPEED_Y);
        ((MomentumBehavior)Behavior).Momentum.Y = -_BounceYSpeed;
        // Reset so the next fall records a fresh direction.
        _HeightAdjustDir = 0;
        PlaySound("data/sound/sphereful_bounce_floor.ogg");
        return BehaviorEventResult.Terminate;
    }

    // overridden: check/handle collisions (returns false if loop should terminate due to something)
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (IsCollidingWith(Keen))
        {
            Keen.Die();
        }

        // Shots are destroyed but the sphere takes no damage.
        DestroyAllCollidingKeenShots();

        return base.CheckCollisions(isFinalCheck);
    }
}
