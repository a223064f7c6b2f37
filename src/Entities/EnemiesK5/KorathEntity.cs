/*
 * Runs a ground enemy that alternates between walking and short standing pauses, and pushes Keen
 * out of its body. Walk and stand hand off to each other through their timer callbacks, and each
 * callback replaces Behavior. The stand phase reads the momentum of the walk it replaces to choose
 * the next direction.
 */
namespace GalaxyReimagined.Entities.EnemiesK5 {
  using Entities.Game;
  using Microsoft.Xna.Framework;
  using System;
  using Behaviors;
  using Views;

  internal class KorathEntity : GameEnemy {
    private const string ANIMATION_STAND = "Stand";
    private const string ANIMATION_WALK = "Walk";

    private const int WALK_SPEED = 48;

    private const int MINIMUM_WALK_TIME = 15;
    private const int MAXIMUM_WALK_TIME = 360;
    private const int CHANGE_DIRECTION_CHANCE = 8;
    private const int STAND_TIME = 15;

    public override Point? StunStarsOffset => new Point(0, -1024);

    public KorathEntity(ViewManager viewManager, BaseView view)
      : base(viewManager, view, "data/sprites/korath.txt") {
      this.Behavior = this.CreateWalkBehavior(0);
    }

    /// <summary>
    /// A nonzero direction is reduced to its sign, so 5 and 1 both give momentum 48 and -3 gives
    /// -48; zero picks a random sign. Each walk lasts a random duration from 15 to 360 before the
    /// stand pause.
    /// </summary>
    private WalkBehavior CreateWalkBehavior(int direction) {
      if (direction != 0) {
        direction = Math.Sign(direction);
      } else {
        direction = Randomizer.GetRandomSign();
      }

      return new(this, ANIMATION_WALK, true) {
        Momentum = direction * WALK_SPEED,
        TimerDuration = Randomizer.GetRandomValue(MINIMUM_WALK_TIME, MAXIMUM_WALK_TIME),
        OnTimer = this.HandleWalkTimer,
      };
    }
    private BehaviorEventResult HandleWalkTimer() {
      this.Behavior = this.CreateStandBehavior();
      return BehaviorEventResult.Continue;
    }

    private IdleBehavior CreateStandBehavior() {
      // The cast holds because this is only built from the walk timer, while that walk is still
      // current. Example: momentum -48 gives -1, which flips to 1 on a one-in-8 roll.
      int direction = Math.Sign(((WalkBehavior)this.Behavior).Momentum);
      if (direction == 0) {
        direction = Randomizer.GetRandomSign();
      } else if (Randomizer.GetOneInXChance(CHANGE_DIRECTION_CHANCE)) {
        direction *= -1;
      }

      return new(this, ANIMATION_STAND, 0) {
        TimerDuration = STAND_TIME,
        OnTimer = () => {
          // The captured direction carries into the next walk, so it resumes the same way unless
          // the flip above happened.
          this.Behavior = this.CreateWalkBehavior(direction);
          return BehaviorEventResult.Terminate;
        },
      };
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
      if (this.Stunned) {
        return BehaviorEventResult.Continue;
      }

      // When Keen overlaps only one of its own edge rectangles, Keen is moved 64 units per step
      // toward the side it already sits on. This stops once Keen is clear or blocked. If Keen
      // spans both edges, no push happens.
      if (this.Keen.ApplyClipping &&
        !(this.AbsoluteCollisionRectangle.Intersects(this.Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left)) &&
          this.AbsoluteCollisionRectangle.Intersects(this.Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right)))
      ) {
        while (this.AbsoluteCollisionRectangle.Intersects(this.Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left)) &&
          !this.Keen.IsObstructed(EntityHitboxEdge.Right, true, true)
        ) {
          this.Keen.InternalPosition = new(this.Keen.InternalPosition.X + 64, this.Keen.InternalPosition.Y);
        }

        while (this.AbsoluteCollisionRectangle.Intersects(this.Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right)) &&
          !this.Keen.IsObstructed(EntityHitboxEdge.Left, true, true)
        ) {
          this.Keen.InternalPosition = new(this.Keen.InternalPosition.X - 64, this.Keen.InternalPosition.Y);
        }
      }

      if (this.DestroyAllCollidingKeenShots()) {
        this.Stun();
        return BehaviorEventResult.Terminate;
      }

      return base.CheckCollisions(isFinalCheck);
    }
  }
}
