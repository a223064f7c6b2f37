/*
 * Runs a Skypest through a cycle of perching, licking and flying, each state being a behavior
 * object that callbacks swap into Behavior. The constructor starts it flying unless something is
 * below it. While perched, it rolls at intervals to start a lick, and the lick's animation end
 * launches it into flight. In flight it drifts with capped momentum, bounces off surfaces, and
 * lands on a floor either by chance or after a difficulty-based time. Touching a flying Skypest
 * kills Keen, while a perched or licking one is squished by a pogoing Keen.
 */
namespace GalaxyReimagined.Entities.EnemiesK4;

using Behaviors;
using Entities.Game;
using Microsoft.Xna.Framework;
using Misc;
using UserData;
using Views;

/// <summary>
/// Skypest enemy.
/// </summary>
internal class SkypestEntity : GameEnemy {
    private const int MINIMUM_IDLE_TIME = 180;
    private const int IDLE_CHECK_FREQUENCY = 60;
    private const int EXIT_IDLE_CHANCE = 3;

    private const int SPEED = 64;
    private const int DIRECTION_CHANGE_ACCELERATION = 2;
    private const int DIRECTION_CHANGE_FREQUENCY = 90;
    private const int DIRECTION_CHANGE_CHANCE = 4;

    private const int LAND_CHANCE = 2;
    private const int MUST_LAND_TIME_EASY = 330;
    private const int MUST_LAND_TIME_NORMAL = 720;
    private const int ACCEPT_LAND_FAILURE_TIME = 1020;

    private const string ANIMATION_IDLE = "Idle";
    private const string ANIMATION_LICK = "Lick";
    private const string ANIMATION_FLY = "Fly";

    // constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SkypestEntity"/> class.
    /// </summary>
    public SkypestEntity(ViewManager viewManager, BaseView view, Point internalPosition) : base(viewManager, view, "data/sprites/skypest.txt") {
        this.InternalPosition = internalPosition;

        if (!this.IsObstructed(EntityHitboxEdge.Bottom, true, false)) {
            this.Behavior = this.CreateFlyBehavior();
        } else {
            this.Behavior = this.CreateIdleBehavior();
        }
    }

    // idle behavior functions

    private IdleBehavior CreateIdleBehavior() {
        return new IdleBehavior(this, SkypestEntity.ANIMATION_IDLE, 0) {
            TimerDuration = SkypestEntity.MINIMUM_IDLE_TIME,
            OnTimer = this.HandleIdleTimer,
            OnNoGround = () => {
                // Behavior is cleared first so CreateFlyBehavior does not see an IdleBehavior. It
                // then takes its random-direction branch instead of copying the perch's facing and
                // heading straight up.
                this.Behavior = null;
                this.Behavior = this.CreateFlyBehavior();
                return BehaviorEventResult.Terminate;
            }
        };
    }

    /// <summary>
    /// A successful GetOneInXChance(EXIT_IDLE_CHANCE) roll starts a lick. Otherwise the same timer
    /// is rearmed with IDLE_CHECK_FREQUENCY, so the first roll waits MINIMUM_IDLE_TIME and later
    /// rolls come at the shorter interval.
    /// </summary>
    private BehaviorEventResult HandleIdleTimer() {
        if (Randomizer.GetOneInXChance(SkypestEntity.EXIT_IDLE_CHANCE)) {
            this.Behavior = this.CreateLickBehavior();
            return BehaviorEventResult.Terminate;
        } else {
            this.Behavior.TimerDuration = SkypestEntity.IDLE_CHECK_FREQUENCY;
            return BehaviorEventResult.Continue;
        }
    }

    // lick behavior functions

    private IdleBehavior CreateLickBehavior() {
        IdleBehavior result = new(this, SkypestEntity.ANIMATION_LICK, 2);
        // The lick faces a random side, and CreateFlyBehavior later reads this facing to choose
        // the takeoff's horizontal direction.
        result.SetAnimationDirection(new(Randomizer.GetRandomSign(), 0));
        result.OnAnimationEnd = () => {
            this.Behavior = this.CreateFlyBehavior();
            return BehaviorEventResult.Terminate;
        };

        return result;
    }

    // fly behavior functions

    private MomentumBehavior CreateFlyBehavior() {
        MomentumBehavior result = new(this, SkypestEntity.ANIMATION_FLY, 2);
        // When reached from a lick, Behavior is still an IdleBehavior, so the Skypest takes off
        // upward at full SPEED toward its facing. In the other branch X is random, and Y is upward
        // on a coin flip or whenever the bottom is blocked, otherwise downward.
        if (this.Behavior is IdleBehavior idleBehavior) {
            result.Momentum.X = SkypestEntity.SPEED * int.Sign(idleBehavior.AnimationDirection.X);
            result.Momentum.Y = -SkypestEntity.SPEED;
        } else {
            result.Momentum.X = SkypestEntity.SPEED * Randomizer.GetRandomSign();
            result.Momentum.Y = SkypestEntity.SPEED * (Randomizer.GetHalfChance() || this.IsObstructed(EntityHitboxEdge.Bottom, true, false) ? -1 : 1);
        }

        // Acceleration starts out matching the momentum signs. For example, with Momentum.X = -64
        // the acceleration is -2 and speed stays at the -SPEED bound until a handler flips it.
        result.Acceleration.X = SkypestEntity.DIRECTION_CHANGE_ACCELERATION * int.Sign(result.Momentum.X);
        result.Acceleration.Y = SkypestEntity.DIRECTION_CHANGE_ACCELERATION * int.Sign(result.Momentum.Y);
        result.MinMomentumX = -SkypestEntity.SPEED;
        result.MinMomentumY = -SkypestEntity.SPEED;
        result.MaxMomentumX = +SkypestEntity.SPEED;
        result.MaxMomentumY = +SkypestEntity.SPEED;
        result.TimerDuration = SkypestEntity.DIRECTION_CHANGE_FREQUENCY;
        result.OnHitWall = this.HandleFlyHitWall;
        result.OnHitCeiling = this.HandleFlyHitCeiling;
        result.OnHitFloor = this.HandleFlyHitFloor;
        result.OnTimer = this.HandleFlyTimer;
        // After ACCEPT_LAND_FAILURE_TIME updates without landing, the counter restarts and the
        // must-land thresholds count again from zero. On Easy, for example, forced descent resumes
        // 330 updates later.
        result.OnUpdate = () => {
            if (this.Behavior.UpdatesRun >= SkypestEntity.ACCEPT_LAND_FAILURE_TIME) {
                this.Behavior.ResetUpdateCounter();
            }

            return BehaviorEventResult.Continue;
        };
        return result;
    }

    private BehaviorEventResult HandleFlyHitFloor() {
        Rectangle checkRect = this.GetEdgeCheckRectangle(EntityHitboxEdge.Bottom);
        checkRect.Y++;

        // inWater is true only when no WaterBoundaryEntity sibling overlaps the strip one unit
        // below the bottom edge, and landing requires it to be true.
        bool inWater = !this.Parent.Children.Any((e) => e is WaterBoundaryEntity waterBoundary && checkRect.Intersects(waterBoundary.AbsoluteCollisionRectangle));
        // The Skypest lands when inWater is true and either the difficulty's must-land time has
        // passed or a GetOneInXChance(LAND_CHANCE) roll succeeds. On Hard only the roll applies.
        if (inWater && ((this.Difficulty == GameDifficulty.Easy && this.Behavior.UpdatesRun >= SkypestEntity.MUST_LAND_TIME_EASY) || (this.Difficulty == GameDifficulty.Normal && this.Behavior.UpdatesRun >= SkypestEntity.MUST_LAND_TIME_NORMAL)) || (inWater && Randomizer.GetOneInXChance(SkypestEntity.LAND_CHANCE))) {
            this.Behavior = this.CreateIdleBehavior();
            return BehaviorEventResult.Terminate;
        } else {
            // Otherwise it bounces: vertical momentum flips and vertical acceleration points up.
            MomentumBehavior flyBehavior = (MomentumBehavior)this.Behavior;
            flyBehavior.Momentum.Y *= -1;
            flyBehavior.Acceleration.Y = -SkypestEntity.DIRECTION_CHANGE_ACCELERATION;
            return BehaviorEventResult.Continue;
        }
    }

    /// <summary>
    /// Horizontal motion stops and acceleration points away from the side given by direction's
    /// sign.
    /// </summary>
    private BehaviorEventResult HandleFlyHitWall(int direction) {
        MomentumBehavior flyBehavior = (MomentumBehavior)this.Behavior;
        flyBehavior.Momentum.X = 0;
        flyBehavior.Acceleration.X = -int.Sign(direction) * SkypestEntity.DIRECTION_CHANGE_ACCELERATION;

        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleFlyHitCeiling() {
        ((MomentumBehavior)this.Behavior).Momentum.Y *= -1;
        return BehaviorEventResult.Continue;
    }

    /// <summary>
    /// Every DIRECTION_CHANGE_FREQUENCY this may flip the horizontal drift. Once the must-land time
    /// has passed it points vertical acceleration down, but the second roll can still flip it back
    /// up for this period.
    /// </summary>
    private BehaviorEventResult HandleFlyTimer() {
        MomentumBehavior flyBehavior = (MomentumBehavior)this.Behavior;
        if (Randomizer.GetOneInXChance(SkypestEntity.DIRECTION_CHANGE_CHANCE)) {
            flyBehavior.Acceleration.X *= -1;
        }

        if ((this.Difficulty == GameDifficulty.Easy && flyBehavior.UpdatesRun >= SkypestEntity.MUST_LAND_TIME_EASY) || (this.Difficulty == GameDifficulty.Normal && flyBehavior.UpdatesRun >= SkypestEntity.MUST_LAND_TIME_NORMAL)) {
            flyBehavior.Acceleration.Y = SkypestEntity.DIRECTION_CHANGE_ACCELERATION;
        }

        if (Randomizer.GetOneInXChance(SkypestEntity.DIRECTION_CHANGE_CHANCE)) {
            flyBehavior.Acceleration.Y *= -1;
        }

        flyBehavior.TimerDuration = SkypestEntity.DIRECTION_CHANGE_FREQUENCY;
        return BehaviorEventResult.Continue;
    }

    /// <summary>
    /// A flying Skypest is deadly to touch. When perched or licking, only a pogoing Keen affects
    /// it: it is squished and stunned, and this update's checks end.
    /// </summary>
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
        if (!this.Stunned && this.IsCollidingWith(this.Keen)) {
            if (this.Behavior is MomentumBehavior) {
                this.Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
            } else if (this.Keen.IsPogoing) {
                this.Behavior = this.CreateSquishedBehavior();
                this.Stunned = true;
                this.PlaySound("data/sound/skypest_squish.ogg");
                return BehaviorEventResult.Terminate;
            }
        }

        return base.CheckCollisions(isFinalCheck);
    }

    private IdleBehavior CreateSquishedBehavior() {
        return new IdleBehavior(this, GameEnemy.ANIMATION_STUNNED, 0);
    }
}
