/*
 * Flies an enemy that holds a set height above the ground, turns at walls, at ledges and toward
 * Keen, and shoots at Keen. When shot, it falls, explodes, releases a Bip and leaves debris.
 * Flight is a MomentumBehavior whose update handler measures the hover height, decides on turns
 * and steers vertical acceleration. Turning is a separate MomentumBehavior that goes back to
 * flight when its animation ends. _TurnLock, counted down in DoUpdate, holds off the Keen and
 * ledge turns, and Destroyed, set by Crash, stops all Keen and shot collision handling.
 */
using Microsoft.Xna.Framework;
using System;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using GalaxyReimagined.Tilemaps;

namespace GalaxyReimagined.Entities.EnemiesK6;

class BipshipEntity : GameEnemy
{
    /// <summary>
    /// Spawn offset for a shot, measured from the ship's position. X is mirrored by facing, so a
    /// left-facing ship fires from (-960, -256).
    /// </summary>
    private static readonly Point SHOT_OFFSET = new Point(960, -256);

    private const string ANIMATION_FLY = "Fly";
    private const string ANIMATION_TURN = "Turn";
    private const string ANIMATION_EXPLODE = "Explode";
    private const string ANIMATION_DEBRIS = "Debris";
    private const string ANIMATION_SMOKE = "Smoke";

    private const int TILE_SIZE = POSITION_FACTOR;
    private const int MAX_SPEED_X = 64;
    private const int MAX_SPEED_Y = 64;
    private const int ACCELERATION_X = 4;
    private const int ACCELERATION_Y = 3;

    private const int QUICK_STOP_MOMENTUM_CAP = 12;

    private const int RANDOM_TURN_LOCK_DURATION = 120;
    private const int RANDOM_TURN_LOCK_CHANCE = 384;
    private const int RANDOM_TURN_LOCK_HIGH_CHANCE = 128;
    private const int RANDOM_TURN_LOCK_HIGH_CHANCE_Y_OFFSET = 2560;

    private const int TARGET_HEIGHT = 1536;

    private const int SIDE_CHECK_OFFSET = 32;

    private const int FOLLOW_GROUND_MAX_HEIGHT = 2688;

    private const int KEEN_CHECK_FREQUENCY = 90;

    private const int SHOT_CHECK_LONG_DELAY = 48;
    private const int SHOT_CHECK_SHORT_DELAY = 9;
    private const int SHOT_CHANCE = 2;
    private const int SHOT_LONG_DELAY_CHANCE = 3;
    private const int SHOOT_MAX_X_DISTANCE = 9216;
    private const int SHOOT_MAX_Y_DISTANCE = 2560;
    private const int SHOOT_TURN_LOCK = 30;

    /// <summary>
    /// Updates left during which HandleKeenCheck and the ledge probe do not turn the ship. Wall
    /// turns still happen.
    /// </summary>
    private int _TurnLock;

    public bool Destroyed { get; private set; } = false;
    protected override int RenderPriority
    {
        get
        {
            // Debris is drawn one step below the normal priority; every other animation uses the
            // base value.
            if (Behavior.BaseAnimationName == ANIMATION_DEBRIS)
            {
                return base.RenderPriority - 1;
            }
            
            return base.RenderPriority;
        }
    }

    public BipshipEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/bipship.txt")
    {
        Behavior = CreateFlyBehavior();
    }

    protected override void DoUpdate()
    {
        // No new lock is rolled while one is running. Shooting sets the lock to SHOOT_TURN_LOCK.
        if (_TurnLock > 0)
        {
            _TurnLock--;
        }
        else if (Math.Sign(Behavior.AnimationDirection.X) == Math.Sign(Keen.InternalPosition.X - InternalPosition.X))
        {
            // This runs only while the ship already faces Keen horizontally. It rolls
            // RANDOM_TURN_LOCK_CHANCE each update, with an extra RANDOM_TURN_LOCK_HIGH_CHANCE roll
            // when Keen is at least 2560 further along Y.
            if ((Keen.InternalPosition.Y - InternalPosition.Y >= RANDOM_TURN_LOCK_HIGH_CHANCE_Y_OFFSET
                && Randomizer.GetOneInXChance(RANDOM_TURN_LOCK_HIGH_CHANCE))
                || Randomizer.GetOneInXChance(RANDOM_TURN_LOCK_CHANCE))
            {
                _TurnLock = RANDOM_TURN_LOCK_DURATION;
            }
        }

        base.DoUpdate();
    }

    private MomentumBehavior CreateFlyBehavior()
    {
        MomentumBehavior result = new MomentumBehavior(this, ANIMATION_FLY, 2);

        // When a turn behavior is being replaced, its momentum and acceleration carry over, so the
        // speed reached during the turn is kept. Only the first flight starts at full speed in a
        // random direction.
        if (Behavior is MomentumBehavior momentumBehavior)
        {
            result.Momentum = momentumBehavior.Momentum;
            result.Acceleration = momentumBehavior.Acceleration;
        }
        else
        {
            result.Momentum = new Point(Randomizer.GetRandomSign() * MAX_SPEED_X, 0);
        }

        result.MinMomentumX = -MAX_SPEED_X;
        result.MaxMomentumX = MAX_SPEED_X;
        result.MinMomentumY = -MAX_SPEED_Y;
        result.MaxMomentumY = MAX_SPEED_Y;

        result.OnUpdate = HandleFlyUpdate;
        result.OnHitWall = HandleFlyHitWall;
        // The first shot check comes after SHOT_CHECK_SHORT_DELAY; HandleFlyTimer re-arms the
        // timer each time it runs.
        result.TimerDuration = SHOT_CHECK_SHORT_DELAY;
        result.OnTimer = HandleFlyTimer;

        return result;
    }

    private BehaviorEventResult HandleFlyTimer()
    {
        // Fires only when the ship faces Keen, Keen is within 9216 horizontally and 2560
        // vertically, and the SHOT_CHANCE roll succeeds.
        if (Math.Sign(Keen.InternalPosition.X - InternalPosition.X) == Math.Sign(Behavior.AnimationDirection.X)
            && Math.Abs(Keen.InternalPosition.X - InternalPosition.X) <= SHOOT_MAX_X_DISTANCE
            && Math.Abs(Keen.InternalPosition.Y - InternalPosition.Y) <= SHOOT_MAX_Y_DISTANCE
            && Randomizer.GetOneInXChance(SHOT_CHANCE))
        {
            PlaySound("data/sound/shoot.ogg");

            BipshipShotEntity shot = new BipshipShotEntity(ViewManager, View, Math.Sign(Behavior.AnimationDirection.X))
            {
                InternalPosition = InternalPosition + new Point(SHOT_OFFSET.X * Math.Sign(Behavior.AnimationDirection.X), SHOT_OFFSET.Y)
            };

            shot.SetParent(Parent, true, false);

            _TurnLock = SHOOT_TURN_LOCK;
        }

        // Whether or not it fired, the next check comes after 48 on a SHOT_LONG_DELAY_CHANCE roll
        // and after 9 otherwise.
        if (Randomizer.GetOneInXChance(SHOT_LONG_DELAY_CHANCE))
        {
            Behavior.TimerDuration = SHOT_CHECK_LONG_DELAY;
        }
        else
        {
            Behavior.TimerDuration = SHOT_CHECK_SHORT_DELAY;
        }

        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleKeenCheck(int hoverHeight)
    {
        // Turns toward Keen only when the row at the ship's Y plus its hover height equals Keen's
        // Position.Y and no lock is active. When Keen is level in X (difference 0), the ship does
        // not turn.
        if (Utils.DivideAlwaysDown(InternalPosition.Y + hoverHeight, TILE_SIZE) == Keen.Position.Y && _TurnLock <= 0)
        {
            int difference = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);

            if (difference != 0 && difference != Math.Sign(Behavior.AnimationDirection.X))
            {
                Behavior = CreateTurnBehavior();
                return BehaviorEventResult.Terminate;
            }
        }

        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleFlyUpdate()
    {
        int hoverHeight = GetHoverHeight();
        MomentumBehavior behavior = (MomentumBehavior)Behavior;

        if (hoverHeight <= FOLLOW_GROUND_MAX_HEIGHT)
        {
            // The remainder test runs the Keen check once per KEEN_CHECK_FREQUENCY updates, at
            // counts 89, 179 and so on, and only while the ship follows the ground.
            if (behavior.UpdatesRun % KEEN_CHECK_FREQUENCY == KEEN_CHECK_FREQUENCY - 1)
            {
                BehaviorEventResult turningCheckResult = HandleKeenCheck(hoverHeight);

                if (turningCheckResult != BehaviorEventResult.Continue)
                {
                    return turningCheckResult;
                }
            }

            if (_TurnLock <= 0)
            {
                // Probes SIDE_CHECK_OFFSET ahead in the facing direction, at ground level. If
                // neither that spot nor the one SIDE_CHECK_OFFSET below can be stood on, the
                // ground drops away and the ship turns.
                Point checkPosition = new Point(Utils.DivideAlwaysDown(InternalPosition.X, TILE_SIZE) + (SIDE_CHECK_OFFSET * Math.Sign(behavior.AnimationDirection.X)),
                    Utils.DivideAlwaysDown(InternalPosition.Y + hoverHeight, TILE_SIZE));
                if (!CanStandOn(checkPosition))
                {
                    checkPosition.Y += SIDE_CHECK_OFFSET;

                    if (!CanStandOn(checkPosition))
                    {
                        Behavior = CreateTurnBehavior();
                        return BehaviorEventResult.Terminate;
                    }
                }
            }
        }

        // The wall probe sits at the ship's own height, the same distance ahead. A solid tile
        // there turns the ship only if the spot SIDE_CHECK_OFFSET above is also solid or the ship
        // is not following the ground; a lower step is left to height targeting.
        Point wallCheckPosition = new Point(Utils.DivideAlwaysDown(InternalPosition.X, TILE_SIZE) + (SIDE_CHECK_OFFSET * Math.Sign(behavior.AnimationDirection.X)),
            Utils.DivideAlwaysDown(InternalPosition.Y, TILE_SIZE));

        if (SolidityMap[wallCheckPosition.X, wallCheckPosition.Y] == TileSolidity.Solid)
        {
            wallCheckPosition.Y -= SIDE_CHECK_OFFSET;

            if (hoverHeight > FOLLOW_GROUND_MAX_HEIGHT || SolidityMap[wallCheckPosition.X, wallCheckPosition.Y] == TileSolidity.Solid)
            {
                Behavior = CreateTurnBehavior();
                return BehaviorEventResult.Terminate;
            }
        }

        // Height is steered only on updates where no turn was started.
        HandleHeightTargeting(hoverHeight);

        return BehaviorEventResult.Continue;
    }

    private void HandleHeightTargeting(int? suppliedHoverHeight = null)
    {
        int hoverHeight = suppliedHoverHeight ?? GetHoverHeight();
        MomentumBehavior behavior = (MomentumBehavior)Behavior;

        // Compares whole pixels, so any hover within the target pixel row counts; it snaps to a stop
        // only when vertical speed is already below QUICK_STOP_MOMENTUM_CAP.
        if (hoverHeight / TILE_SIZE == TARGET_HEIGHT / TILE_SIZE
            && Math.Abs(behavior.Momentum.Y) < QUICK_STOP_MOMENTUM_CAP)
        {
            behavior.Momentum.Y = 0;
            behavior.Acceleration.Y = 0;
        }
        else if (hoverHeight > TARGET_HEIGHT)
        {
            // Too high: the ground lies at larger Y, so positive acceleration brings the ship
            // down. It is 3 while still moving away (negative momentum) and 1 otherwise. With no
            // ground in range the height is 2689, so the ship sinks through this branch.
            if (behavior.Momentum.Y < 0)
            {
                behavior.Acceleration.Y = ACCELERATION_Y;
            }
            else
            {
                behavior.Acceleration.Y = 1;
            }
        }
        else if (hoverHeight < TARGET_HEIGHT)
        {
            // Too low: the mirror case, -3 while still moving toward the ground and -1 otherwise.
            if (behavior.Momentum.Y > 0)
            {
                behavior.Acceleration.Y = -ACCELERATION_Y;
            }
            else
            {
                behavior.Acceleration.Y = -1;
            }
        }
    }

    private BehaviorEventResult HandleFlyHitWall(int _)
    {
        Behavior = CreateTurnBehavior();
        return BehaviorEventResult.Terminate;
    }

    private MomentumBehavior CreateTurnBehavior()
    {
        MomentumBehavior behavior = (MomentumBehavior)Behavior;

        // The turn keeps the current momentum and vertical acceleration and brakes horizontally
        // against the old facing. The L or R suffix records that facing, and a facing of 0 counts
        // as R.
        return new MomentumBehavior(this, ANIMATION_TURN + (Behavior.AnimationDirection.X < 0 ? "L" : "R"))
        {
            Momentum = behavior.Momentum,
            Acceleration = new Point(Math.Sign(-behavior.AnimationDirection.X) * ACCELERATION_X, behavior.Acceleration.Y),
            OnUpdate = HandleTurnUpdate,
            OnAnimationEnd = HandleTurnAnimationEnd,
            MinMomentumX = -MAX_SPEED_X,
            MaxMomentumX = MAX_SPEED_X,
            MinMomentumY = -MAX_SPEED_Y,
            MaxMomentumY = MAX_SPEED_Y
        };
    }

    private BehaviorEventResult HandleTurnUpdate()
    {
        MomentumBehavior behavior = (MomentumBehavior)Behavior;

        // Recovers the old facing from the animation suffix: 'L' gives -1, anything else gives 1.
        int expectedDirection = (behavior.AnimationName[behavior.AnimationName.Length - 1] == 'L' ? -1 : 1);

        // Until the turn animation reaches frame 2, braking may bring X momentum to 0 but not past
        // it. Example: facing left at -64 with +4 acceleration, momentum climbs to 0 and is held
        // there with acceleration cleared.
        if (SpriteInstance.FrameIndex < 2 || SpriteInstance.Animation != behavior.AnimationName)
        {
            if (expectedDirection < 0)
            {
                behavior.Momentum.X = Math.Min(behavior.Momentum.X, 0);
            }
            else
            {
                behavior.Momentum.X = Math.Max(behavior.Momentum.X, 0);
            }

            if (behavior.Momentum.X == 0)
            {
                behavior.Acceleration.X = 0;
            }
        }
        else
        {
            // From frame 2 on, the ship accelerates away from its old facing, up to ±64, and the
            // fly behavior created at animation end inherits that momentum.
            behavior.Acceleration.X = -expectedDirection * ACCELERATION_X;
        }

        HandleHeightTargeting();
        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleTurnAnimationEnd()
    {
        Behavior = CreateFlyBehavior();
        return BehaviorEventResult.Terminate;
    }

    private void Crash()
    {
        // Set before the behavior swap, so every later CheckCollisions skips Keen and shot
        // handling.
        Destroyed = true;

        PlaySound("data/sound/bipship_crash.ogg");
        Behavior = CreateExplodeBehavior();
    }

    private MomentumBehavior CreateExplodeBehavior()
    {
        MomentumBehavior behavior = (MomentumBehavior)Behavior;
        MomentumBehavior result = new MomentumBehavior(this, ANIMATION_EXPLODE, 2);
        result.Momentum = behavior.Momentum;
        result.Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR);
        result.OnAnimationEnd = HandleExplodeAnimationEnd;
        // Landing zeroes the momentum. The debris behavior copies this handler.
        result.OnHitFloor = delegate {
            result.Momentum = Point.Zero;
            return BehaviorEventResult.Terminate;
        };

        return result;
    }

    private BehaviorEventResult HandleExplodeAnimationEnd()
    {
        DecorationEntity smoke = new DecorationEntity(ViewManager, View, "data/sprites/bipship.txt");
        smoke.Behavior = new IdleBehavior(smoke, ANIMATION_SMOKE, 0);
        smoke.Behavior.OnAnimationEnd = delegate {
            smoke.Remove = true;
            return BehaviorEventResult.Terminate;
        };
        smoke.InternalPosition = InternalPosition;
        // The smoke is drawn one step above the ship and removes itself when its animation ends.
        smoke.SetRenderPriority(RenderPriority + 1);
        smoke.SetParent(Parent);

        // The Bip is created from the explode behavior before Behavior is replaced, so it starts
        // with the explosion's momentum. If the wreck has already landed, that momentum is zero.
        BipEntity bip = new BipEntity(ViewManager, View, (MomentumBehavior)Behavior);
        bip.InternalPosition = InternalPosition;
        bip.SetParent(Parent);

        Behavior = CreateDebrisBehavior();
        return BehaviorEventResult.Terminate;
    }

    private MomentumBehavior CreateDebrisBehavior()
    {
        MomentumBehavior behavior = (MomentumBehavior)Behavior;
        MomentumBehavior result = new MomentumBehavior(this, ANIMATION_DEBRIS, 0);
        result.Momentum = behavior.Momentum;
        result.Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR);
        result.OnHitFloor = delegate {
            result.Momentum = Point.Zero;
            return BehaviorEventResult.Terminate;
        };

        return result;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (!Destroyed)
        {
            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            if (DestroyAllCollidingKeenShots())
            {
                Crash();
            }
        }

        return base.CheckCollisions(isFinalCheck);
    }

    private bool CanStandOn(Point location)
    {
        if (SolidityMap == null)
        {
            return false;
        }

        if (SolidityMap[location.X, location.Y] == TileSolidity.Solid)
        {
            return true;
        }
        else if (SolidityMap[location.X, location.Y] == TileSolidity.Platform)
        {
            // A platform counts only on a row that is a multiple of 16 or below a NonSolid tile.
            // Row 32 always counts; row 33 counts only if row 32 is NonSolid.
            return Utils.ModuloPositive(location.Y, 16) == 0
                || SolidityMap[location.X, location.Y - 1] == TileSolidity.NonSolid;
        }

        return false;
    }

    private int GetHoverHeight()
    {
        Rectangle edgeCheckRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
        Point checkLocation = edgeCheckRectangle.Location;

        // Returns 0 when the point under the bottom edge can already be stood on.
        if (CanStandOn(checkLocation))
        {
            return 0;
        }

        // Starts with the remainder of the current pixel row, then adds a whole pixel per row searched.
        int result = TILE_SIZE - Utils.ModuloPositive(InternalPosition.Y, TILE_SIZE);
        checkLocation.Y++;

        // Scans down one row at a time. With the current row 3 units in, the heights tested are
        // TILE_SIZE-3, 2*TILE_SIZE-3 and so on.
        while (result < FOLLOW_GROUND_MAX_HEIGHT)
        {
            if (CanStandOn(checkLocation))
            {
                return result;
            }

            result += TILE_SIZE;
            checkLocation.Y++;
        }

        // The row reached at the limit is still tested, so a returned height can slightly exceed
        // FOLLOW_GROUND_MAX_HEIGHT. Only a miss there yields FOLLOW_GROUND_MAX_HEIGHT + 1, which
        // callers treat as not following the ground.
        if (CanStandOn(checkLocation))
        {
            return result;
        }

        return FOLLOW_GROUND_MAX_HEIGHT + 1;
    }
}
