/*
 * Moves one boss spark in an arc: fixed horizontal speed, an upward launch speed set by the
 * intensity from the boss, and gravity of 1 per update. Hitting a ceiling, floor, wall or Keen
 * switches it to the disappear animation, and it is removed when that animation ends.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using System;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class ShikadiMasterSparkEntity : BaseEntity
{
    private const string ANIMATION_SPARK = "Spark";
    private const string ANIMATION_DISAPPEAR = "SparkDisappear";
    private const int SPEED_X = 96;
    private const int MIN_INITIAL_SPEED_Y = 24;
    private const int MAX_INITIAL_SPEED_Y = 96;
    private const int ACCELERATION_Y = 1;
    public const int INTENSITY_SCALE = 100;
    private const int INTENSITY_VARIATION = 8;

    public override bool SuspendWhenOutsideView => false;

    public ShikadiMasterSparkEntity(ViewManager viewManager, BaseView view, int directionX, int intensityY) : base(viewManager, view, "data/sprites/shikadi_master_projectiles.txt")
    {
        var behavior = new MomentumBehavior(this, ANIMATION_SPARK, 0);
        // Intensity 0..100, plus up to 8 either way, maps linearly onto 24..96. Example: 50 with
        // no variation gives 72 × 50 / 100 + 24 = 60. Intensities below zero give less than 24 and
        // can go negative, as -63 gives -21, starting the spark downward.
        var speedY = (MAX_INITIAL_SPEED_Y - MIN_INITIAL_SPEED_Y) * (intensityY + Randomizer.GetRandomValue(-INTENSITY_VARIATION, INTENSITY_VARIATION)) / INTENSITY_SCALE + MIN_INITIAL_SPEED_Y;
        // Negated because negative Y is upward.
        behavior.Momentum = new(SPEED_X * Math.Sign(directionX), -speedY);
        behavior.Acceleration = new(0, ACCELERATION_Y);
        behavior.OnHitCeiling = () =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        behavior.OnHitFloor = () =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        behavior.OnHitWall = _ =>
        {
            Destroy();
            return BehaviorEventResult.Terminate;
        };
        Behavior = behavior;
    }

    private void Destroy()
    {
        Behavior = new IdleBehavior(this, ANIMATION_DISAPPEAR, 0);
        Behavior.OnAnimationEnd = () =>
        {
            Remove = true;
            return BehaviorEventResult.Terminate;
        };
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        // Only the moving animation kills, so a disappearing spark is harmless, and it switches
        // away from that animation before Keen dies.
        if (Behavior.BaseAnimationName == ANIMATION_SPARK && IsCollidingWith(Keen))
        {
            Destroy();
            Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
        }
        return base.CheckCollisions(isFinalCheck);
    }
}
