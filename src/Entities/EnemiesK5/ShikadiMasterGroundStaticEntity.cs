/*
 * Runs one floor-hugging static piece that walks at a fixed speed in the given direction and kills
 * Keen on contact. Reaching a gap or a wall swaps in the disappear animation, and the entity
 * removes itself when that animation ends.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using System;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class ShikadiMasterGroundStaticEntity : BaseEntity
{
    private const string ANIMATION_STATIC = "Static";
    private const string ANIMATION_DISAPPEAR = "StaticDisappear";
    private const int SPEED = 2 * 64;

    public override bool SuspendWhenOutsideView => false;

    public ShikadiMasterGroundStaticEntity(ViewManager viewManager, BaseView view, int direction) : base(viewManager, view, "data/sprites/shikadi_master_projectiles.txt")
    {
        var behavior = new WalkBehavior(this, ANIMATION_STATIC, false);
        // Speed 128 with the sign of direction; the boss passes -1 or 1, and 0 would leave it
        // standing still.
        behavior.Momentum = SPEED * Math.Sign(direction);
        behavior.OnEncounterGap = _ =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        behavior.OnEncounterWall = _ =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        Behavior = behavior;
    }

    private void Destroy()
    {
        var behavior = new IdleBehavior(this, ANIMATION_DISAPPEAR, 0);
        behavior.OnAnimationEnd = () =>
        {
            Remove = true;
            return BehaviorEventResult.Terminate;
        };
        Behavior = behavior;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // Only the walking animation is harmful, so a disappearing piece no longer kills; unlike
        // the other projectiles, this one does not vanish on touching Keen.
        if (Behavior.BaseAnimationName == ANIMATION_STATIC && IsCollidingWith(Keen))
        {
            Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
        }
        return base.CheckCollisions(isFinalCheck);
    }
}
