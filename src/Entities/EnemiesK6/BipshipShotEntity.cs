/*
 * A laser bolt that moves horizontally at 192 in the given direction under gravity. It disappears
 * on hitting any ceiling, wall or floor, and when it touches Keen it removes itself and calls
 * Keen.Die.
 */
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using GalaxyReimagined.Tilemaps;

namespace GalaxyReimagined.Entities.EnemiesK6;

class BipshipShotEntity : BaseEntity
{
    private const int SPEED_X = 192;

    protected override int RenderPriority => base.RenderPriority + 1;
    public override bool SuspendWhenOutsideView => false;

    public BipshipShotEntity(ViewManager viewManager, BaseView view, int direction) : base(viewManager, view, "data/sprites/bipship_laser.txt")
    {
        MomentumBehavior behavior = new MomentumBehavior(this, "Laser") {
            Momentum = new Point(SPEED_X * direction, 0),
            Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR),
            OnHitCeiling = HandleHit,
            OnHitWall = (_ => HandleHit()),
            OnHitFloor = HandleHit
        };
        Behavior = behavior;
    }

    private BehaviorEventResult HandleHit()
    {
        // The same handler serves all three hit events; the wall event's argument is discarded.
        Remove = true;
        return BehaviorEventResult.Terminate;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (IsCollidingWith(Keen))
        {
            Remove = true;
            Keen.Die();
            // Terminate skips the base collision check once the bolt has hit Keen.
            return BehaviorEventResult.Terminate;
        }

        return base.CheckCollisions(isFinalCheck);
    }
}
