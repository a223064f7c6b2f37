using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK5;

/// <summary>
/// Sparky (robot) that walks until it reaches a gap, wall, etc before turning around
/// </summary>
class SparkyEntity : GameEnemy
{
    // constants -----------------------------------------
    private const string ANIMATION_WALK = "Walk"; // animation while waking
    private const string ANIMATION_RUN = "Run"; // animation while running
    private const string ANIMATION_TURN = "Turn"; // animation while turning
    private const int WALK_SPEED = 72; // the speed threat walks
    private const int RUN_SPEED = 176; // the speed threat runs
    private const int KEEN_CHECK_TIME = 90; // the amount of time to wait in between checking Keen's position
    private const int KEEN_CHECK_CHANCE = 3; // 1/x chance of moving towards Keen when in view
    private const int SPRINT_CHANCE = 3; // 1/x chance of running towards Keen when in view
    private const int SPRINT_RECHECK_TIME = 20; // when deciding not to sprint/Keen is not in line, how long to wait before rechecking
    private const int SPRINT_DETECT_DISTANCE = 11264; // the maximum distance before can begin to sprint
    private const int SPRINT_WARNING_TIME = 24; // the warning amount of time before it begins sprinting
    private const int SPRINT_MAX_TIME = 150; // the amount of time it stays in the sprinting state for
    private const int TURN_FRAME_DURATION = 6; // the amount of frames before it switches to the next frame while turning

    // secondary vars ------------------------------------
    private readonly int _TurnFrames; // amount of turn frames
    private int _LastCheckTimer; // last check timer value

    // overridden: (internal) offset to apply when drawing stun stars
    public override Point? StunStarsOffset => new(128, -1536);

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="viewManager">reference to view manager</param>
    /// <param name="view">map view this entity's in</param>
    public SparkyEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/sparky.txt")
    {
        // The walk behavior is set before the turn frame count is read; _TurnFrames is only used
        // later by turn behaviors.
        Behavior = CreateWalkBehavior(Randomizer.GetRandomSign());
        // save the amount of turn frames        
        _TurnFrames = Sprite.Animations.First(a => string.Compare(a.Name, ANIMATION_TURN) == 0).Frames.Count;
    }

    /// <summary>
    /// creates and returns a walk behavior
    /// </summary>
    /// <param name="direction">team direction (-1,1)</param>
    /// <returns>walk behavior</returns>
    private WalkBehavior CreateWalkBehavior(int direction)
    {
        WalkBehavior result = new(this, ANIMATION_WALK, true);
        direction = direction < 0 ? -1 : 1;
        result.Momentum = WALK_SPEED * direction;
        // if no previous timer value (or it was 0), use default. Otherwise, use
        // at least the minimum
        if (_LastCheckTimer <= 0)
        {
            result.TimerDuration = KEEN_CHECK_TIME;
        }
        else
        {
            result.TimerDuration = Math.Max(_LastCheckTimer, SPRINT_RECHECK_TIME);
        }
        result.OnTimer = HandleWalkTimer;
        result.OnEncounterWall = (_) =>
        {
            // Save the current timer duration so the walk after the turn resumes with the same
            // wait.
            _LastCheckTimer = result.TimerDuration;
            Behavior = CreateTurnBehavior();
            return BehaviorEventResult.Terminate;
        };
        result.OnEncounterGap = (_) =>
        {
            _LastCheckTimer = result.TimerDuration;
            Behavior = CreateTurnBehavior();
            return BehaviorEventResult.Terminate;
        };

        return result;
    }

    /// <summary>
    /// handles walk timer
    /// </summary>
    /// <returns>behavior event result (terminate or continue)</returns>
    private BehaviorEventResult HandleWalkTimer()
    {
        // Cleared so the next fresh walk, e.g. after a sprint, starts with the full
        // KEEN_CHECK_TIME.
        _LastCheckTimer = 0;
        int keenXDifference = Keen.InternalPosition.X - InternalPosition.X;
        // Keen is behind when the sign of the offset differs from the facing direction; an offset
        // of 0 also lands here when facing either way.
        if (Math.Sign(keenXDifference) != Math.Sign(Behavior.AnimationDirection.X))
        {
            // if Keen isn't in our line of sight, and the "decide to turn" roll succeeds
            if (Randomizer.GetOneInXChance(KEEN_CHECK_CHANCE))
            {
                Behavior = CreateTurnBehavior();
                return BehaviorEventResult.Terminate;
            }
        }
        else if (Math.Abs(keenXDifference) <= SPRINT_DETECT_DISTANCE && Keen.Position.Y == Position.Y)
        {
            // if Keen is in our line of sight and we're within the "close enough" value, and the "decide to sprint"
            // roll succeeds
            if (Randomizer.GetOneInXChance(SPRINT_CHANCE))
            {
                Behavior = CreatePreSprintBehavior();
                PlaySound("data/sound/sparky_sprint.ogg");
                return BehaviorEventResult.Terminate;
            }
            // A failed sprint roll retries sooner than the normal check interval.
            Behavior.TimerDuration = SPRINT_RECHECK_TIME;
            return BehaviorEventResult.Continue;
        }

        Behavior.TimerDuration = KEEN_CHECK_TIME;
        return BehaviorEventResult.Continue;
    }

    /// <summary>
    /// creates and returns pre-sprint behavior (the "warning")
    /// </summary>
    /// <returns>sprint warning behavior instance</returns>
    private IdleBehavior CreatePreSprintBehavior()
    {
        // Direction is taken from the walk behavior before it is replaced, since the new behavior
        // is built from it.
        int direction = Behavior.AnimationDirection.X < 0 ? -1 : 1;
        // The run animation name gets an L or R suffix, so the sprite needs RunL and RunR
        // animations.
        IdleBehavior result = new(this, ANIMATION_RUN + (direction < 0 ? "L" : "R"), 0);
        result.SetAnimationDirection(new(direction, 0));
        result.TimerDuration = SPRINT_WARNING_TIME;
        result.OnTimer = () =>
        {
            Behavior = CreateSprintBehavior(direction);
            return BehaviorEventResult.Terminate;
        };

        return result;
    }

    /// <summary>
    /// creates and returns run behavior
    /// </summary>
    /// <param name="direction">team direction (-1,1)</param>
    /// <returns>sprint behavior</returns>
    private WalkBehavior CreateSprintBehavior(int direction)
    {
        // The sprint reuses the walk animation; only the speed and timer differ from a walk.
        WalkBehavior result = new(this, ANIMATION_WALK, true);
        direction = direction < 0 ? -1 : 1;
        result.Momentum = RUN_SPEED * direction;
        // After SPRINT_MAX_TIME the sprint ends and walking continues in the same direction.
        result.TimerDuration = SPRINT_MAX_TIME;
        result.OnTimer = () =>
        {
            Behavior = CreateWalkBehavior(direction);
            return BehaviorEventResult.Terminate;
        };
        result.OnEncounterWall = (_) =>
        {
            Behavior = CreateTurnBehavior();
            return BehaviorEventResult.Terminate;
        };
        result.OnEncounterGap = (_) =>
        {
            Behavior = CreateTurnBehavior();
            return BehaviorEventResult.Terminate;
        };

        return result;
    }

    /// <summary>
    /// creates and returns turn behavior
    /// </summary>
    /// <returns>turn behavior instance</returns>
    private IdleBehavior CreateTurnBehavior()
    {
        IdleBehavior result = new(this, ANIMATION_TURN, 0);
        result.SetAnimationDirection(Behavior.AnimationDirection);
        // Left-facing turns start at frame 0 and step upward; right-facing turns start at the last
        // frame and step downward, so both play toward the other end.
        result.SetFrameIndex(result.AnimationDirection.X < 0 ? 0 : _TurnFrames - 1);
        result.OnUpdate = HandleTurnUpdate;

        return result;
    }

    /// <summary>
    /// update function used with turn behavior; handles changing animation frame
    /// </summary>
    /// <returns>behavior event result; terminate or continue</returns>
    private BehaviorEventResult HandleTurnUpdate()
    {
        IdleBehavior behavior = (IdleBehavior)Behavior;
        // here's where we actually handle changing animation frames, so that the animation
        // doesn't look too fast
        if (behavior.UpdatesRun % TURN_FRAME_DURATION == TURN_FRAME_DURATION - 1)
        {
            int nextFrameIndex = behavior.AnimationFrame - Math.Sign(behavior.AnimationDirection.X);
            // this is kind of confusing, but essentially, in one frame before the frame would go
            // out of range of the animation frames, the frame index will equal that attempted
            // frame index
            if (nextFrameIndex == behavior.AnimationFrame || nextFrameIndex < 0 || nextFrameIndex >= _TurnFrames)
            {
                // Walks off in the opposite direction once the turn frames run out.
                Behavior = CreateWalkBehavior(-behavior.AnimationDirection.X);
            }
            else
            {
                // otherwise, just set the frame index to the next animation frame
                behavior.SetFrameIndex(nextFrameIndex);
            }
        }
        return BehaviorEventResult.Continue;
    }

    // overridden: check/handle collisions (returns false if loop should terminate due to something)
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (!Stunned)
        {
            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            // Any Keen shot that hits stuns the robot; Terminate keeps the removed walk behavior
            // from continuing.
            if (DestroyAllCollidingKeenShots())
            {
                Stun();
                return BehaviorEventResult.Terminate;
            }
        }
        return base.CheckCollisions(isFinalCheck);
    }
}
