/*
 * Runs a Spritefish that drifts vertically while bobbing and shoots at Keen when he comes level
 * with it. Its normal state is a MultiBehavior of two parts: a momentum behavior that bounces
 * between ceiling and floor and watches for Keen, and an oscillation behavior that adds the bob.
 * Spotting Keen swaps in a shooting pose whose timer fires one shot after a difficulty-based
 * warning, then rebuilds the drifting pair.
 */
namespace GalaxyReimagined.Entities.EnemiesK4;

using Behaviors;
using Entities.Game;
using Microsoft.Xna.Framework;
using UserData;
using Views;

/// <summary>
/// Spritefish enemy.
/// </summary>
internal class SpritefishEntity : GameEnemy {
    private const int MOVE_SPEED = 12;

    private const int FLOAT_AMPLITUDE = 512;
    private const int FLOAT_DURATION = 120;

    /// <summary>
    /// This is the shot spawn offset. X is mirrored by facing, so a fish facing left uses (-12,
    /// -12).
    /// </summary>
    private static readonly Point SHOT_OFFSET = new(12, -12);

    private const int SHOOT_CHECK_X_CAP = 152;
    private const int SHOOT_CHECK_Y_ABOVE = 24;
    private const int SHOOT_CHECK_Y_BELOW = 8;
    private const int SHOOT_DELAY = 12;

    private const int SHOOT_WARNING_TIME_EASY = 45;
    private const int SHOOT_WARNING_TIME_NORMAL = 30;
    private const int SHOOT_WARNING_TIME_HARD = 21;
    /// <summary>
    /// The whole shoot pose lasts SHOOT_POSE_TIME, and the warning counts as part of it.
    /// </summary>
    private const int SHOOT_POSE_TIME = 72;

    private const string ANIMATION_FLOAT = "Float";
    private const string ANIMATION_SHOOT = "Shoot";

    public override bool ApplyClipping => false;

    // constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SpritefishEntity"/> class.
    /// </summary>
    public SpritefishEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/spritefish.txt") {
        this.Behavior = new MultiBehavior(this, [this.CreateMovementBehavior(), this.CreateFloatBehavior()]);
    }

    private MomentumBehavior CreateMovementBehavior() {
        MomentumBehavior result = new(this, SpritefishEntity.ANIMATION_FLOAT, 0) {
            PlatformHandling = true
        };

        result.Momentum.Y = SpritefishEntity.MOVE_SPEED * Randomizer.GetRandomSign();
        result.OnHitCeiling = this.HandleMoveHitVerticalSurface;
        result.OnHitFloor = this.HandleMoveHitVerticalSurface;
        result.OnUpdate = this.HandleMoveUpdate;

        return result;
    }

    private BehaviorEventResult HandleMoveUpdate() {
        // Fires when Keen is at most 152 away horizontally and his Y lies strictly between 24
        // above and 8 below the fish. SHOOT_DELAY keeps a freshly rebuilt drift from shooting
        // again at once.
        if (int.Abs(this.Keen.Position.X - this.Position.X) <= SpritefishEntity.SHOOT_CHECK_X_CAP && this.Keen.Position.Y > this.Position.Y - SpritefishEntity.SHOOT_CHECK_Y_ABOVE && this.Keen.Position.Y < this.Position.Y + SpritefishEntity.SHOOT_CHECK_Y_BELOW && this.Behavior.UpdatesRun >= SpritefishEntity.SHOOT_DELAY) {
            this.Behavior = this.CreateShootBehavior();
            return BehaviorEventResult.Terminate;
        }

        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleMoveHitVerticalSurface() {
        // Floor and ceiling hits both arrive here, and the momentum behavior is reached through
        // PrimaryBehavior. This handler therefore expects the drifting MultiBehavior to be the
        // current Behavior.
        MomentumBehavior behavior = (MomentumBehavior)((MultiBehavior)this.Behavior).PrimaryBehavior;
        behavior.Momentum.Y = -behavior.Momentum.Y;

        return BehaviorEventResult.Terminate;
    }

    private OscillateBehavior CreateFloatBehavior() {
        OscillateBehavior result = new(this, SpritefishEntity.ANIMATION_FLOAT, 0);
        result.Amplitude.Y = FLOAT_AMPLITUDE;
        result.CycleDuration.Y = FLOAT_DURATION;
        return result;
    }

    private IdleBehavior CreateShootBehavior() {
        IdleBehavior result = new(this, SpritefishEntity.ANIMATION_SHOOT, 2);
        // The fish faces left only when Keen is strictly to its left, and faces right when the X
        // positions are equal. The shot later uses this facing.
        result.SetAnimationDirection(new(this.Keen.InternalPosition.X < this.InternalPosition.X ? -1 : 1, 0));
        result.OnTimer = this.HandleShootTimerFire;
        result.TimerDuration = this.Difficulty switch {
            GameDifficulty.Easy => SpritefishEntity.SHOOT_WARNING_TIME_EASY,
            GameDifficulty.Normal => SpritefishEntity.SHOOT_WARNING_TIME_NORMAL,
            GameDifficulty.Hard => SpritefishEntity.SHOOT_WARNING_TIME_HARD,
            _ => SpritefishEntity.SHOOT_WARNING_TIME_NORMAL,
        };
        return result;
    }

    private BehaviorEventResult HandleShootTimerFire() {
        this.PlaySound("data/sound/spritefish_shoot.ogg");
        new ShotEntity(this.ViewManager, this.View, ShotOrigin.Spritefish, this.Behavior.AnimationDirection) {
            Position = this.Position + new Point(SpritefishEntity.SHOT_OFFSET.X * this.Behavior.AnimationDirection.X, SpritefishEntity.SHOT_OFFSET.Y)
        }.SetParent(this.Parent);

        this.Behavior.OnTimer = this.HandleShootTimerEnd;
        // The timer is rearmed for the rest of the pose. For example, Normal gives 30 warning plus
        // 42, and Hard gives 21 plus 51.
        this.Behavior.TimerDuration = SpritefishEntity.SHOOT_POSE_TIME - this.Difficulty switch {
            GameDifficulty.Easy => SpritefishEntity.SHOOT_WARNING_TIME_EASY,
            GameDifficulty.Normal => SpritefishEntity.SHOOT_WARNING_TIME_NORMAL,
            GameDifficulty.Hard => SpritefishEntity.SHOOT_WARNING_TIME_HARD,
            _ => SpritefishEntity.SHOOT_WARNING_TIME_NORMAL,
        };
        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleShootTimerEnd() {
        // A new drift pair restarts UpdatesRun, which the SHOOT_DELAY check depends on.
        this.Behavior = new MultiBehavior(this, [this.CreateMovementBehavior(), this.CreateFloatBehavior()]);
        return BehaviorEventResult.Terminate;
    }
}
