/*
 * Runs a Thundercloud that sleeps until Keen touches it, then patrols horizontally and drops
 * lightning on him. A touch while dormant swaps in a short awakening, and its timer starts the
 * active momentum behavior. That behavior turns at walls, at Block icons two tiles ahead, and on
 * its timer, and after BOLT_DELAY updates it strikes when Keen enters the zone below. A strike
 * spawns a ThunderboltEntity, holds the pose, then passes back through awakening, and nothing here
 * returns the cloud to dormant.
 */
namespace GalaxyReimagined.Entities.EnemiesK4;

using Behaviors;
using Entities.Game;
using Levels;
using Microsoft.Xna.Framework;
using Misc;
using Views;

/// <summary>
/// Thundercloud enemy.
/// </summary>
internal class ThundercloudEntity : GameEnemy {
    private const int ACCELERATION = 2;
    private const int MOVEMENT_SPEED = 32;
    private const int DIRECTION_CHANGE_TIME = 180;

    private const int AWAKEN_TIME = 20;

    private const int BOLT_TIME = 20;
    private const int BOLT_DURATION = 40;
    private const int BOLT_DELAY = 60;

    private const int KEEN_DETECTION_DISTANCE = 80;

    private const string ANIMATION_DORMANT = "Dormant";
    private const string ANIMATION_ACTIVE = "Active";
    private const string ANIMATION_STRIKE = "Strike";

    /// <summary>
    /// This is a column from X-10 to X-4 and from Y-8 to Y+55 around Position. When Keen's
    /// collision rectangle touches it, the cloud strikes.
    /// </summary>
    private static readonly Rectangle BOLT_CHECK_RECT = new Rectangle(-10, -8, 6, 63);
    private static readonly Point BOLT_OFFSET = new Point(-8, 66);

    public override bool ApplyClipping => false;

    // constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ThundercloudEntity"/> class.
    /// </summary>
    public ThundercloudEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/thundercloud.txt") {
        this.Behavior = new IdleBehavior(this, ThundercloudEntity.ANIMATION_DORMANT, 0);
    }
    #region Awake

    private IdleBehavior CreateAwakenBehavior() {
        IdleBehavior result = new(this, ThundercloudEntity.ANIMATION_ACTIVE, 0) {
            TimerDuration = ThundercloudEntity.AWAKEN_TIME,
            OnTimer = () => {
                this.Behavior = this.CreateActiveBehavior();
                return BehaviorEventResult.Terminate;
            }
        };

        return result;
    }

    private MomentumBehavior CreateActiveBehavior() {
        // Direction comes from the current behavior's facing, or a random side when the facing has
        // none.
        int direction = int.Sign(this.Behavior.AnimationDirection.X);
        if (direction == 0) {
            direction = Randomizer.GetRandomSign();
        }

        MomentumBehavior result = new(this, ThundercloudEntity.ANIMATION_ACTIVE, 0);

        // A wall hit points acceleration away from the wall and restarts the turn timer.
        result.OnHitWall = (int hitDir) => {
            result.Acceleration.X = ThundercloudEntity.ACCELERATION * -hitDir;
            result.TimerDuration = ThundercloudEntity.DIRECTION_CHANGE_TIME;
            return BehaviorEventResult.Continue;
        };

        result.MinMomentumX = -ThundercloudEntity.MOVEMENT_SPEED;
        result.MaxMomentumX = ThundercloudEntity.MOVEMENT_SPEED;
        result.Acceleration = new Point(ThundercloudEntity.ACCELERATION * int.Sign(direction), 0);
        result.TimerDuration = ThundercloudEntity.DIRECTION_CHANGE_TIME;
        result.OnTimer = this.HandleActiveTimer;
        result.OnUpdate = this.HandleActiveUpdate;
        return result;
    }

    private BehaviorEventResult HandleActiveUpdate() {
        MomentumBehavior behavior = (MomentumBehavior)this.Behavior;

        // Strikes are held off until BOLT_DELAY updates into the active phase, so a freshly woken
        // cloud cannot strike at once.
        if (behavior.UpdatesRun >= ThundercloudEntity.BOLT_DELAY) {
            Rectangle checkRect = ThundercloudEntity.BOLT_CHECK_RECT;
            checkRect.Offset(this.Position.X, this.Position.Y);

            if (checkRect.Intersects(this.Keen.AbsoluteCollisionRectangle)) {
                this.Behavior = this.CreateStrikeBehavior();
                return BehaviorEventResult.Terminate;
            }
        }

        // if moving left and there is a wall
        if (behavior.Acceleration.X < 0) {
            // Looks two 16-unit tiles ahead, on the row just above Position.Y. For example, at
            // Position (100, 64) it checks tile (4, 3) when moving left and tile (8, 3) when
            // moving right.
            Point tilePosition = new(Utils.DivideAlwaysDown(this.Position.X, 16) - 2, Utils.DivideAlwaysDown(this.Position.Y - 1, 16));
            if ((this.View as GameplayView).Level.Icons.Where((icon) => icon.Position == tilePosition).Any((icon) => icon.Value == IconValues.Block)) {
                // A Block icon there turns the cloud around and restarts the direction timer, just
                // as a wall hit would.
                behavior.Acceleration.X = -behavior.Acceleration.X;
                behavior.TimerDuration = ThundercloudEntity.DIRECTION_CHANGE_TIME;
            }
        } else {
            Point tilePosition = new(Utils.DivideAlwaysDown(this.Position.X, 16) + 2, Utils.DivideAlwaysDown(this.Position.Y - 1, 16));
            if ((this.View as GameplayView).Level.Icons.Where((icon) => icon.Position == tilePosition).Any((icon) => icon.Value == IconValues.Block)) {
                behavior.Acceleration.X = -behavior.Acceleration.X;
                behavior.TimerDuration = ThundercloudEntity.DIRECTION_CHANGE_TIME;
            }
        }

        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleActiveTimer() {
        MomentumBehavior behavior = (MomentumBehavior)this.Behavior;
        // The cloud turns when Keen is within KEEN_DETECTION_DISTANCE but on the side opposite its
        // acceleration, or on a half-chance roll. For example, with the cloud at X 100
        // accelerating right and Keen at X 60, the signs differ and 40 < 80, so it turns toward
        // him.
        if ((int.Sign(this.Keen.Position.X - this.Position.X) != int.Sign(behavior.Acceleration.X) && int.Abs(this.Keen.Position.X - this.Position.X) < ThundercloudEntity.KEEN_DETECTION_DISTANCE) || Randomizer.GetHalfChance()) {
            behavior.Acceleration = new Point(-behavior.Acceleration.X, behavior.Acceleration.Y);
        }

        this.Behavior.TimerDuration = ThundercloudEntity.DIRECTION_CHANGE_TIME;
        return BehaviorEventResult.Continue;
    }
    #endregion
    #region Strike

    private IdleBehavior CreateStrikeBehavior() {
        return new IdleBehavior(this, ThundercloudEntity.ANIMATION_STRIKE, 0) {
            TimerDuration = ThundercloudEntity.BOLT_TIME,
            OnTimer = this.HandleStrikeTimerFire
        };
    }

    /// <summary>
    /// The bolt lives BOLT_TIME updates while the cloud holds the strike pose for BOLT_DURATION.
    /// After that the cloud goes back through awakening before patrolling again.
    /// </summary>
    private BehaviorEventResult HandleStrikeTimerFire() {
        new ThunderboltEntity(this.ViewManager, this.View) {
            Position = this.Position + ThundercloudEntity.BOLT_OFFSET,
            RemainingUpdates = ThundercloudEntity.BOLT_TIME
        }.SetParent(this.Parent);

        this.PlaySound("data/sound/lightning.ogg");

        this.Behavior.TimerDuration = ThundercloudEntity.BOLT_DURATION;
        this.Behavior.OnTimer = () => {
            this.Behavior = this.CreateAwakenBehavior();
            return BehaviorEventResult.Terminate;
        };

        return BehaviorEventResult.Continue;
    }
    #endregion

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
        // Only a dormant cloud reacts to touch, by waking up, and in every other state the base
        // class handles collisions.
        if (this.Behavior.BaseAnimationName == ThundercloudEntity.ANIMATION_DORMANT && this.IsCollidingWith(this.Keen)) {
            this.Behavior = this.CreateAwakenBehavior();
            return BehaviorEventResult.Terminate;
        } else {
            return base.CheckCollisions(isFinalCheck);
        }
    }
}
