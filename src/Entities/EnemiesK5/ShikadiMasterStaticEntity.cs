/*
 * Flies one piece of the teleport static shower. The index sets its launch: outer pieces go wide
 * and low, inner pieces high and narrow, and gravity of 3 pulls them down. Any hit on a ceiling,
 * floor, wall or Keen plays the disappear animation, and the piece is removed when that animation
 * ends.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class ShikadiMasterStaticEntity : BaseEntity
{
    private const string ANIMATION_STATIC = "Static";
    private const string ANIMATION_DISAPPEAR = "StaticDisappear";
    private const int MAX_SPEED_X = 3 * 24;
    private const int MAX_SPEED_Y = 4 * 24;
    private const int ACCELERATION_Y = 3;
    public const int INDEX_CAP = 5;

    public override bool SuspendWhenOutsideView => false;

    public ShikadiMasterStaticEntity(ViewManager viewManager, BaseView view, int index) : base(viewManager, view, "data/sprites/shikadi_master_projectiles.txt")
    {
        var behavior = new MomentumBehavior(this, ANIMATION_STATIC, 0);
        // Index -5..5 over INDEX_CAP 5: 5 gives X 72, 3 gives 43, 1 gives 14, with negatives
        // mirrored.
        behavior.Momentum.X = MAX_SPEED_X * index / INDEX_CAP;
        // Upward speed drops as |index| grows: 1 gives -80, 3 gives -48, 5 gives -16.
        behavior.Momentum.Y = -MAX_SPEED_Y * (INDEX_CAP + 1 - System.Math.Abs(index)) / (INDEX_CAP + 1);
        behavior.Acceleration.Y = ACCELERATION_Y;
        behavior.OnHitCeiling = HandleHit;
        behavior.OnHitFloor = HandleHit;
        behavior.OnHitWall = _ => HandleHit();
        Behavior = behavior;
    }

    private BehaviorEventResult HandleHit()
    {
        Destroy();
        return BehaviorEventResult.Terminate;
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
        // Only the flying animation is harmful; after killing Keen it returns before the base
        // collision check.
        if (Behavior.BaseAnimationName == ANIMATION_STATIC && IsCollidingWith(Keen))
        {
            Destroy();
            Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
            return BehaviorEventResult.Terminate;
        }
        return base.CheckCollisions(isFinalCheck);
    }
}
