/*
 * A short-lived bolt that kills Keen on contact and removes itself once its RemainingUpdates count
 * runs out.
 */
namespace GalaxyReimagined.Entities.EnemiesK4;

using Behaviors;
using Entities.Game;
using Views;

/// <summary>
/// Thunderbolt enemy.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="ThunderboltEntity"/> class.
/// </remarks>
internal class ThunderboltEntity(ViewManager viewManager, BaseView view) : GameEnemy(viewManager, view, "data/sprites/thunderbolt.txt") {
    public int RemainingUpdates;

    public override bool SuspendWhenOutsideView => false;

    protected override void DoUpdate() {
        base.DoUpdate();

        // The count drops after the base update, and removal comes once it falls below zero. A
        // start of 20 is therefore removed on the 21st update.
        this.RemainingUpdates--;
        if (this.RemainingUpdates < 0) {
            this.Remove = true;
        }
    }

    public override bool ApplyClipping => false;

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
        if (this.IsCollidingWith(this.Keen)) {
            this.Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
        }

        return base.CheckCollisions(isFinalCheck);
    }
}
