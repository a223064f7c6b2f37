/*
 * Runs a flying enemy that settles at a hover height above ground, bobs, drifts toward Keen, and
 * at close range folds and bounces at him. Each phase is a behavior whose callbacks build the next
 * phase and assign it to Behavior: rise, hover, move, fold, bounce, unfold, then rise again. The
 * oscillation carries from hover into move and back as one shared instance. GetHoverHeight, which
 * scans down for standable ground, steers most of the decisions.
 */
namespace GalaxyReimagined.Entities.EnemiesK6 {
  using Entities;
  using Entities.Game;
  using Microsoft.Xna.Framework;
  using System;
  using System.Linq;
  using Behaviors;
  using Misc;
  using Tilemaps;
  using Views;

  internal class OrbatrixEntity : GameEnemy {
    private const int OSCILLATE_AMPLITUDE = 512;
    private const int OSCILLATE_DURATION = 120;
    private const int DESIRED_HOVER_HEIGHT = 1792;
    private const int RISE_SPEED = 32;
    private const int HOVER_TIME = 54;
    private const int MOVE_SPEED = 48;
    private const int DIRECTION_CHECK_TIME = 45;
    private const int RISE_CHECK_DELAY = 105;
    private const int PAUSE_CHANCE = 248;
    private const int FOLD_TIME = 15;
    private const int BOUNCE_SPEED_X = 224;
    private const int BOUNCE_SPEED_Y = 208;
    private const int BOUNCE_COUNT = 4;
    private const int BOUNCE_TRIGGER_DISTANCE = 5632;
    private const int BOUNCE_TRIGGER_CHANCE = 64;
    private const int BOUNCE_CONFIRM_CHANCE = 4;
    private const int BOUNCE_FORCE_CONFIRM_DISTANCE = 3072;

    private const string ANIMATION_FLOAT = "Float";
    private const string ANIMATION_MOVE = "Move";
    private const string ANIMATION_BOUNCE = "Bounce";
    private const string ANIMATION_FOLD = "Folding";

    public OrbatrixEntity(ViewManager viewManager, BaseView view)
      : base(viewManager, view, "data/sprites/orbatrix.txt") {
      this.Behavior = this.CreateRiseBehavior();
    }

    /// <summary>
    /// Finds the oscillation either as the current behavior or inside a combined behavior, so hover
    /// and move keep the same instance.
    /// </summary>
    private OscillateBehavior? GetExistingOscillateBehavior() {
      return this.Behavior switch {
        OscillateBehavior b => b,
        MultiBehavior m => m.Behaviors.FirstOrDefault(b => b is OscillateBehavior) as OscillateBehavior,
        _ => null,
      };
    }

    private MomentumBehavior CreateRiseBehavior() {
      // Rises at 32 when ground lies 1792 units below or less. Otherwise it sinks, including when
      // GetHoverHeight returns -1 because no ground is in range.
      MomentumBehavior behavior = new(this, ANIMATION_FLOAT, 0) {
        Momentum = this.GetHoverHeight() is >= 0 and <= DESIRED_HOVER_HEIGHT ? new Point(0, -RISE_SPEED) : new Point(0, RISE_SPEED),
        OnUpdate = this.HandleRiseUpdate,
        OnHitCeiling = this.FinishRise,
        OnHitFloor = this.FinishRise,
      };

      return behavior;
    }
    private BehaviorEventResult HandleRiseUpdate() {
      MomentumBehavior behavior = (MomentumBehavior)this.Behavior;

      // Rising stops once the height reaches 1792 or ground is lost. Sinking stops once the height
      // is back under 1792 with ground found. Example: sinking from 1900, the first update that
      // reads 1790 hands over to hover.
      bool thresholdReached = behavior.Momentum.Y < 0 ?
        this.GetHoverHeight() is >= DESIRED_HOVER_HEIGHT or < 0 :
        this.GetHoverHeight() is < DESIRED_HOVER_HEIGHT and not < 0;

      if (!thresholdReached) {
        return BehaviorEventResult.Continue;
      }

      return this.FinishRise();
    }

    private BehaviorEventResult FinishRise() {
      this.Behavior = this.CreateHoverBehavior();
      return BehaviorEventResult.Terminate;
    }

    private OscillateBehavior CreateHoverBehavior() {
      OscillateBehavior behavior = this.GetExistingOscillateBehavior() ?? this.CreateOscillateBehavior();
      behavior.TimerDuration = HOVER_TIME;
      behavior.OnTimer = this.HandleHoverTimer;
      return behavior;
    }
    private BehaviorEventResult HandleHoverTimer() {
      // Clears the hover timer from the oscillation before the move behavior takes over that same
      // instance.
      this.Behavior.OnTimer = null;
      this.Behavior = this.CreateMoveBehavior();
      return BehaviorEventResult.Terminate;
    }


    /// <summary>
    /// Combines a walk toward Keen with the carried oscillation; at equal X the walk momentum is 0.
    /// The update lowers the entity by its hover height and the post-update raises it again, so the
    /// walk's wall and gap handling runs at floor level.
    /// </summary>
    private MultiBehavior CreateMoveBehavior() {
      MultiBehavior result = new(this);

      OscillateBehavior oscillate = this.GetExistingOscillateBehavior() ?? this.CreateOscillateBehavior();

      WalkBehavior walk = new(this, ANIMATION_MOVE, true) {
        Momentum = MOVE_SPEED * Math.Sign(this.Keen.InternalPosition.X - this.InternalPosition.X),
      };

      int hoverHeight = 0;
      int adjustedHoverHeight = 0;
      walk.OnUpdate = () => {
        // Measures height with the bob offset removed, so the pause, rise and wall decisions do
        // not shift with the oscillation.
        this.InternalPosition = new(this.InternalPosition.X, this.InternalPosition.Y - oscillate.OscillationOffset.Y);
        adjustedHoverHeight = this.GetHoverHeight();
        this.InternalPosition = new(this.InternalPosition.X, this.InternalPosition.Y + oscillate.OscillationOffset.Y);

        // One-in-248 chance per update to stop: under 1344 units up it rises, otherwise it hovers.
        if (Randomizer.GetOneInXChance(PAUSE_CHANCE)) {
          if (adjustedHoverHeight < 1344) {
            this.Behavior = this.CreateRiseBehavior();
          } else {
            this.Behavior = this.CreateHoverBehavior();
          }
          return BehaviorEventResult.Terminate;
        }

        hoverHeight = this.GetHoverHeight();
        // From here the entity sits at floor level until OnPostUpdate raises it. That is why the
        // early exits below invoke OnPostUpdate first, and why the row tests compare Keen with the
        // floor row.
        this.InternalPosition = new(this.InternalPosition.X, this.InternalPosition.Y + hoverHeight);

        // Handle Keen bounce trigger
        if (this.Keen.Position.Y == this.Position.Y &&
          Math.Abs(this.Keen.InternalPosition.X - this.InternalPosition.X) <= BOUNCE_TRIGGER_DISTANCE &&
          Randomizer.GetOneInXChance(BOUNCE_TRIGGER_CHANCE)
        ) {
          this.Behavior = this.CreateFoldBehavior();
          walk.OnPostUpdate?.Invoke();
          return BehaviorEventResult.Terminate;
        }

        // Check if continued walking would put us on the other side of Keen
        if (result.OnTimer == null &&
          Math.Sign(this.Keen.InternalPosition.X - this.InternalPosition.X) != Math.Sign(walk.Momentum) &&
          this.Keen.Position.Y == this.Position.Y
        ) {
          result.OnTimer = this.HandleMoveDirectionTimer;
          result.TimerDuration = DIRECTION_CHECK_TIME;
        }

        // After 105 updates of moving, dropping under 1344 sends it back to rise.
        if (adjustedHoverHeight < 1344 && result.UpdatesRun >= RISE_CHECK_DELAY) {
          this.Behavior = this.CreateRiseBehavior();
          walk.OnPostUpdate?.Invoke();
          return BehaviorEventResult.Terminate;
        }

        return BehaviorEventResult.Continue;
      };
      walk.OnEncounterWall = (dir) => {
        // Outside the 1344 to 2240 band, a wall or a gap sends it to rise; inside the band it
        // turns around.
        if (adjustedHoverHeight is < 1344 or > 2240) {
          this.Behavior = this.CreateRiseBehavior();
        } else {
          walk.Momentum *= -1;
        }
        walk.OnPostUpdate?.Invoke();
        return BehaviorEventResult.Terminate;
      };
      walk.OnEncounterGap = walk.OnEncounterWall;
      walk.OnPostUpdate = () => {
        // While the cell above the lowered position is not non-solid, it steps up 64 units. It
        // then adds back the hover height, but only when ground was found.
        while (this.SolidityMap![this.Position.X, this.Position.Y - 1] != TileSolidity.NonSolid) {
          this.InternalPosition = new(this.InternalPosition.X, this.InternalPosition.Y - 64);
        }

        if (hoverHeight >= 0) {
          this.InternalPosition = new(this.InternalPosition.X, this.InternalPosition.Y - hoverHeight);
        }

        return BehaviorEventResult.Continue;
      };

      result.Behaviors.Add(walk);
      result.PrimaryBehavior = walk;
      result.Behaviors.Add(oscillate);

      return result;
    }
    private BehaviorEventResult HandleMoveDirectionTimer() {
      // Repeats the lowered-row test from the move update. If Keen is still behind, it pauses to
      // hover, and the next move heads toward Keen. Otherwise the timer is cleared so the update
      // can arm it again.
      WalkBehavior walk = (WalkBehavior)((MultiBehavior)this.Behavior).PrimaryBehavior;

      if (Math.Sign(this.Keen.InternalPosition.X - this.InternalPosition.X) != Math.Sign(walk.Momentum) &&
        this.Keen.Position.Y == Utils.DivideAlwaysDown(this.InternalPosition.Y + this.GetHoverHeight(), 64)
      ) {
        this.Behavior = this.CreateHoverBehavior();
        return BehaviorEventResult.Terminate;
      }

      this.Behavior.OnTimer = null;
      return BehaviorEventResult.Continue;
    }

    private OscillateBehavior CreateOscillateBehavior() {
      return new(this, ANIMATION_FLOAT, 0) {
        Amplitude = new(0, OSCILLATE_AMPLITUDE),
        CycleDuration = new(0, OSCILLATE_DURATION),
      };
    }

    private IdleBehavior CreateFoldBehavior() {
      return new(this, ANIMATION_FOLD, 0) {
        TimerDuration = FOLD_TIME,
        OnTimer = this.HandleFoldTimer,
      };
    }

    /// <summary>
    /// Beyond 5632 units it gives up and hovers. Closer in, it bounces if nearer than 3072, if Keen
    /// faces it, or on a one-in-4 roll. Otherwise it stays folded and retries after another 15.
    /// Example: at 4000 units with Keen facing away, each retry has a one-in-4 chance.
    /// </summary>
    private BehaviorEventResult HandleFoldTimer() {
      int distance = Math.Abs(this.Keen.InternalPosition.X - this.InternalPosition.X);
      if (distance > BOUNCE_TRIGGER_DISTANCE) {
        this.Behavior = this.CreateHoverBehavior();
        return BehaviorEventResult.Terminate;
      } else if (distance < BOUNCE_FORCE_CONFIRM_DISTANCE ||
        this.Keen.Direction == Math.Sign(this.InternalPosition.X - this.Keen.InternalPosition.X) ||
        Randomizer.GetOneInXChance(BOUNCE_CONFIRM_CHANCE)
      ) {
        this.Behavior = this.CreateBounceBehavior();
        return BehaviorEventResult.Terminate;
      }

      this.Behavior.TimerDuration = FOLD_TIME;
      return BehaviorEventResult.Continue;
    }
    private IdleBehavior CreateUnfoldBehavior() {
      return new(this, ANIMATION_FOLD, 0) {
        TimerDuration = FOLD_TIME,
        OnTimer = () => {
          this.Behavior = this.CreateRiseBehavior();
          return BehaviorEventResult.Terminate;
        },
      };
    }

    private MomentumBehavior CreateBounceBehavior() {
      MomentumBehavior result = new(this, ANIMATION_BOUNCE, 0);

      int bounces = 0;
      // Launches toward Keen at 224 with a small -104 upward push, pulled down by 8 of
      // acceleration. Walls reverse the horizontal speed.
      result.Momentum = new(BOUNCE_SPEED_X * (this.Keen.InternalPosition.X < this.InternalPosition.X ? -1 : 1), -104);
      result.Acceleration = new(0, 8);
      result.OnHitCeiling = null;
      result.OnHitWall = (_) => {
        this.PlaySound("data/sound/orbatrix_bounce.ogg");
        result.Momentum.X = -result.Momentum.X;
        return BehaviorEventResult.Terminate;
      };
      // The counter is a captured local passed by reference, so its count persists across the
      // floor hits of this bounce.
      result.OnHitFloor = () => this.HandleBounceHitFloor(ref bounces);
      result.PlatformHandling = true;

      return result;
    }

    private BehaviorEventResult HandleBounceHitFloor(ref int bounces) {
      // Floor hits one to four relaunch toward Keen at -208 upward and count up. The fifth floor
      // hit ends the bounce with an unfold, which leads back to rise.
      if (bounces < BOUNCE_COUNT) {
        ((MomentumBehavior)this.Behavior).Momentum = new(BOUNCE_SPEED_X * (this.Keen.InternalPosition.X < this.InternalPosition.X ? -1 : 1), -BOUNCE_SPEED_Y);
        this.PlaySound("data/sound/orbatrix_bounce.ogg");
        bounces++;
      } else {
        this.Behavior = this.CreateUnfoldBehavior();
      }

      return BehaviorEventResult.Terminate;
    }

    /// <summary>
    /// A platform only holds when its row is a multiple of 16 or the cell above it is non-solid.
    /// </summary>
    private bool CanStandOn(Point location) {
      if (this.SolidityMap == null) {
        return false;
      }

      if (this.SolidityMap[location.X, location.Y] == TileSolidity.Solid) {
        return true;
      }

      return this.SolidityMap[location.X, location.Y] == TileSolidity.Platform &&
        (Utils.ModuloPositive(location.Y, 16) == 0 || this.SolidityMap[location.X, location.Y - 1] == TileSolidity.NonSolid);
    }

    private int GetHoverHeight() {
      // Returns 0 when already standing. Otherwise it starts at the distance to the next 64-unit
      // boundary and adds 64 per row down, returning -1 past about 2816. Example:
      // InternalPosition.Y of 1000 leaves 40 mod 64, so the first row below reads 24 and the next
      // reads 88.
      Point location = this.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location;

      if (this.CanStandOn(location)) {
        return 0;
      }

      int hoverHeight = 64 - Utils.ModuloPositive(this.InternalPosition.Y, 64);
      location.Y++;
      while (hoverHeight < 2816) {
        if (this.CanStandOn(location)) {
          return hoverHeight;
        }
        hoverHeight += 64;
        location.Y++;
      }

      if (this.CanStandOn(location)) {
        return hoverHeight;
      }

      return -1;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
      // Touching Keen while bouncing kills him. A shot hit makes it unfold instead of being
      // stunned.
      if (!this.Stunned && this.Behavior.BaseAnimationName == ANIMATION_BOUNCE && this.IsCollidingWith(this.Keen)) {
        this.Keen.Die();
      }

      if (!this.Stunned && this.DestroyAllCollidingKeenShots()) {
        this.Behavior = this.CreateUnfoldBehavior();
        return BehaviorEventResult.Terminate;
      }

      return base.CheckCollisions(isFinalCheck);
    }
  }
}
