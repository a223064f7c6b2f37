/*
 * Base class for items Keen picks up. Each collision check that finds Keen overlapping and not
 * dying calls the subclass's HandleCollected. CreateCollectedEntity spawns a short-lived
 * decoration that rises from the item's spot and then removes itself. Subclasses decide whether to
 * set Remove, so an item that declines pickup stays and is retried on later checks.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Collectibles;

abstract class CollectibleEntity : BaseEntity
{
    /// <summary>
    /// Timer length of the collected effect. Subclasses pass it together with DISAPPEAR_MOVEMENT,
    /// which sets the effect's upward speed.
    /// </summary>
    protected const int DISAPPEAR_TIME = 60;
    protected const int DISAPPEAR_MOVEMENT = 20;

    protected abstract void HandleCollected();

    public override Color? MinimapColor => MinimapView.POINT_ITEM_COLOR;
    public override int MinimapPriority => 3;

    public CollectibleEntity(ViewManager viewManager, BaseView view, string spriteFile) : base(viewManager, view, spriteFile) { }

    public override bool ApplyClipping => false;
    protected override int RenderPriority => Constants.PRIORITY_ENTITIES_ITEMS;

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (IsCollidingWith(Keen) && !Keen.IsDying)
        {
            HandleCollected();
        }

        return base.CheckCollisions(isFinalCheck);
    }

    protected void CreateCollectedEntity(string spriteFilename, string animation, int momentum, int time)
    {
        var collectedEntity = new DecorationEntity(ViewManager, View, spriteFilename);
        var behavior = new MomentumBehavior(collectedEntity, animation);
        // All three hit callbacks are cleared, so touching terrain does not change the rising
        // effect.
        behavior.OnHitCeiling = null;
        behavior.OnHitFloor = null;
        behavior.OnHitWall = null;
        // Y is negated so the effect rises; with DISAPPEAR_MOVEMENT it starts at (0, -20).
        behavior.Momentum = new(0, -momentum);
        behavior.TimerDuration = time;
        behavior.OnTimer = () =>
        {
            collectedEntity.Remove = true;
            return BehaviorEventResult.Terminate;
        };

        collectedEntity.Behavior = behavior;

        collectedEntity.Position = Position;
        collectedEntity.SetRenderPriority(Constants.PRIORITY_TO_FRONT_ENTITIES);
        collectedEntity.SetSuspendWhenOutsideView(false);
        collectedEntity.SetParent(Parent, true);
    }
}
