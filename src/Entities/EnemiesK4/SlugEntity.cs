/*
 * Runs a Slug that walks in a random direction, drops slime entities at intervals, and pauses in a
 * pooping walk before moving on. The walk's update callback decides when to drop slime, and the
 * pooping behavior's timer returns it to a fresh walk. On the final collision check, contact kills
 * Keen and any colliding Keen shot stuns the Slug.
 */
namespace GalaxyReimagined.Entities.EnemiesK4;

using Behaviors;
using Entities.Game;
using Microsoft.Xna.Framework;
using UserData;
using Views;

/// <summary>
/// Slug enemy.
/// </summary>
internal class SlugEntity : GameEnemy {
    private const int MOVEMENT_SPEED = 28;

    private const int MINIMUM_POOP_DELAY = 45;
    private const int MINIMUM_POOP_DELAY_EASY = 210;
    private const int MAXIMUM_POOP_DELAY = 300;
    private const int POOP_ODDS = 360;
    private const int POOP_TIME = 60;

    private const string ANIMATION_MOVE = "Move";
    private const string ANIMATION_POOP = "Poop";

    public override Point? StunStarsOffset => new Point(0, -1280);

    // constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SlugEntity"/> class.
    /// </summary>
    public SlugEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/slug.txt") {
        this.Behavior = this.CreateMoveBehavior();
    }

    public WalkBehavior CreateMoveBehavior() {
        return new WalkBehavior(this, SlugEntity.ANIMATION_MOVE, true) {
            Momentum = Randomizer.GetHalfChance() ? SlugEntity.MOVEMENT_SPEED : -SlugEntity.MOVEMENT_SPEED,
            OnUpdate = this.CheckPoopTime
        };
    }

    private BehaviorEventResult CheckPoopTime() {
        // The walk's UpdatesRun decides the drop. On Normal nothing happens before update 45, then
        // a GetOneInXChance(POOP_ODDS) roll is made each update, and from 300 the drop is certain.
        // On Easy the rolls start at 210.
        if (this.Behavior.UpdatesRun >= (this.Difficulty == GameDifficulty.Easy ? SlugEntity.MINIMUM_POOP_DELAY_EASY : SlugEntity.MINIMUM_POOP_DELAY) && (this.Behavior.UpdatesRun >= SlugEntity.MAXIMUM_POOP_DELAY || Randomizer.GetOneInXChance(SlugEntity.POOP_ODDS))) {
            // The slime is placed at the Slug's position under the same parent, so it stays where
            // it was dropped while the Slug moves on.
            new SlugSlimeEntity(this.ViewManager, this.View) {
                InternalPosition = this.InternalPosition
            }.SetParent(this.Parent);

            // CreatePoopingBehavior runs before the assignment, while Behavior is still the walk,
            // so it can read the walk's direction.
            this.Behavior = this.CreatePoopingBehavior();
            this.PlaySound("data/sound/slug_slime.ogg");
            return BehaviorEventResult.TerminateAndUpdateAgain;
        } else {
            return BehaviorEventResult.Continue;
        }
    }

    private WalkBehavior CreatePoopingBehavior() {
        WalkBehavior result = new(this, SlugEntity.ANIMATION_POOP, true);
        result.TimerDuration = SlugEntity.POOP_TIME;
        result.OnTimer = () => {
            this.Behavior = this.CreateMoveBehavior();
            return BehaviorEventResult.Terminate;
        };

        if (this.Behavior is WalkBehavior oldWalkBehavior) {
            // FallbackDirection keeps the walk's heading: it uses the momentum sign, or the old
            // fallback if the momentum was zero.
            result.FallbackDirection = int.Sign(oldWalkBehavior.Momentum);
            if (result.FallbackDirection == 0) {
                result.FallbackDirection = oldWalkBehavior.FallbackDirection;
            }
        }

        return result;
    }

    // override functions
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
        if (this.Stunned) {
            return BehaviorEventResult.Continue;
        }

        // Non-final checks defer to the base class, while Keen contact and shots are handled only
        // on the final check.
        if (!isFinalCheck) {
            return base.CheckCollisions(isFinalCheck);
        }

        if (this.IsCollidingWith(this.Keen)) {
            this.Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
        }

        if (this.DestroyAllCollidingKeenShots(true)) {
            this.Stun(0);
            return BehaviorEventResult.Terminate;
        } else {
            return BehaviorEventResult.Continue;
        }
    }
}
