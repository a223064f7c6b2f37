/*
 * Runs the Shikadi Master boss as a chain of behaviors: a flickering warp-in, a fall, and a stand
 * that picks an attack or a teleport. A spark volley or ball pose then returns it to standing.
 * Each step replaces Behavior from inside a timer or event callback and returns Terminate so the
 * old behavior stops. DoUpdate adds air and ground sparks around the grounded boss on fixed update
 * counts. CheckCollisions turns Keen's shots into lost lives when the vulnerability rule allows.
 * _Invincible, _AirSparkDelay and _TeleportWhenFree carry state between these handlers, and losing
 * the last life stuns the boss and drops a keycard.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class ShikadiMasterEntity : GameEnemy
{
    private const string ANIMATION_STAND = "Stand";
    private const string ANIMATION_FALL = "Fall";
    private const string ANIMATION_SHOOT = "Shoot";
    /// <summary>
    /// Lives also scale the attack limits in HandleStandTimer through INITIAL_LIVES - Lives, so
    /// Easy, starting at 2, begins with the limits of a boss already hit once.
    /// </summary>
    private const int INITIAL_LIVES = 3;
    private const int MAX_AMMO_TO_DROP_MORE = 4;
    private const int WARP_IN_FLICKER_FREQUENCY = 3;
    private const int WARP_IN_TIME = 60;
    private const int TELEPORT_WARNING_TIME = 15;
    private const int STAND_ACTION_TIME = 60;
    private const int AIR_SPARK_FREQUENCY = 2;
    private const int GROUND_SPARK_FREQUENCY = 24;
    private const int AIR_SPARK_DELAY = 165;
    private const int AIR_SPARK_BORDER_X = 28;
    private const int AIR_SPARK_BORDER_Y = 44;
    private const int AIR_SPARK_CORNER_HEIGHT = 7;
    private const int AIR_SPARK_VARIANCE = 2;
    private const int SPARK_FALL_ANIM_TIME = 18;
    private const int SPARK_CHARGE_TIME = 21;
    private const int SPARK_FREQUENCY = 6;
    private const int SPARK_COUNT = 18;
    private const int SPARK_MIN_KEEN_DISTANCE = 4096;
    private const int SPARK_MAX_KEEN_DISTANCE = 20480;
    private const int SPARK_MAX_KEEN_Y_BONUS = 8192;
    private const int SPARK_INTENSITY_MAX_Y_BONUS = 55;
    private const int BALL_EXTRA_POSE_TIME = 24;
    private const int BASE_MINIMUM_ATTACK_COUNT = 1;
    private const int BASE_MAXIMUM_ATTACK_COUNT = 4;
    private const int MAXIMUM_ATTACK_INCREASE_STEP = 2;
    private const int KEYCARD_SPAWN_MOMENTUM_Y = 72;

    /// <summary>
    /// Muzzle point for sparks and balls in internal units; X is multiplied by the facing direction
    /// so it mirrors, and the negative Y places it above InternalPosition.
    /// </summary>
    private static readonly Point SPARK_OFFSET = new(0x380, -0x480);

    /// <summary>
    /// Counts every DoUpdate call, stunned or not, and paces air and ground sparks by modulo.
    /// </summary>
    private int _TotalUpdates = 0;
    /// <summary>
    /// Starts true so the first landing gets no air-spark delay; set again on a hit and when a
    /// damage teleport begins, and cleared on every landing.
    /// </summary>
    private bool _Invincible = true;
    private int _SparkCount = 0;
    private int _AttacksSinceTeleport = 0;
    /// <summary>
    /// Updates left in which air sparks are withheld and a grounded boss can still be damaged.
    /// </summary>
    private int _AirSparkDelay = 0;
    /// <summary>
    /// Set by a non-fatal hit and read only by the stand behavior, so the teleport waits until a
    /// running attack has handed back to standing.
    /// </summary>
    private bool _TeleportWhenFree = false;

    public int Lives = INITIAL_LIVES;

    /// <summary>
    /// Keeps the boss and its timers running while it is off screen.
    /// </summary>
    public override bool SuspendWhenOutsideView => false;

    public override Point? StunStarsOffset => new(0, -40 * 64);

    public ShikadiMasterEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/shikadi_master.txt")
    {
        Behavior = CreateWarpInBehavior();
        if (Difficulty == GameDifficulty.Easy)
        {
            Lives--;
        }
    }

    private void GenerateStaticShower()
    {
        // i runs -5, -3, -1, 1, 3, 5, giving six static pieces that fan out symmetrically;
        // ShikadiMasterStaticEntity turns the index into launch speed.
        for (var i = -5; i <= 5; i += 2)
        {
            new ShikadiMasterStaticEntity(ViewManager, View, index: i)
            {
                // Starts the pieces half the hitbox height above InternalPosition, with the height
                // multiplied by 64 to match internal units.
                InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - (CollisionRectangle.Height * 64 / 2))
            }.SetParent(Parent);
        }
    }

    private void GenerateGroundSparks()
    {
        // Two pieces, direction -1 and 1, run left and right along the floor from the boss's
        // position.
        for (var i = -1; i <= 1; i += 2)
        {
            new ShikadiMasterGroundStaticEntity(ViewManager, View, direction: i)
            {
                InternalPosition = this.InternalPosition
            }.SetParent(Parent);
        }
        PlaySound("data/sound/ampton_walk2.ogg");
    }

    private void GenerateAirSpark()
    {
        var airSparkEntity = new ShikadiMasterAirSparkEntity(ViewManager, View);
        // Values 0 to 43 out of 0 to 65 choose the side branch, so about two thirds of air sparks
        // appear on a side edge and the rest along the top.
        var cornerOnly = Randomizer.GetRandomValue(0, 65) < AIR_SPARK_BORDER_Y;
        // Works on Position rather than InternalPosition, so the border constants are in
        // Position's units.
        var sparkPosition = this.Position;
        if (cornerOnly)
        {
            // Side branch: 28 left or right of center and 0 to 37 above the base.
            sparkPosition.X += AIR_SPARK_BORDER_X * Randomizer.GetRandomSign();
            sparkPosition.Y -= Randomizer.GetRandomValue(0, 37);
        }
        else
        {
            // Top branch: 0 to 27 from center on a random side, 44 above the base.
            var distanceToCenter = Randomizer.GetRandomValue(0, AIR_SPARK_BORDER_X - 1);
            sparkPosition.X += distanceToCenter * Randomizer.GetRandomSign();
            sparkPosition.Y -= AIR_SPARK_BORDER_Y;
            // Distances 22 to 27 lower the spark to bevel the corners: 27 gives -44 + 6 = -38,
            // just above the side band's top at -37, and 22 gives -43.
            if (distanceToCenter > AIR_SPARK_BORDER_X - AIR_SPARK_CORNER_HEIGHT)
            {
                sparkPosition.Y += AIR_SPARK_CORNER_HEIGHT - (AIR_SPARK_BORDER_X - distanceToCenter);
            }
        }
        // Jitter of up to 2 on each axis so sparks do not sit on a fixed outline.
        sparkPosition.X += Randomizer.GetRandomValue(-AIR_SPARK_VARIANCE, AIR_SPARK_VARIANCE);
        sparkPosition.Y += Randomizer.GetRandomValue(-AIR_SPARK_VARIANCE, AIR_SPARK_VARIANCE);
        airSparkEntity.Position = sparkPosition;
        airSparkEntity.SetParent(Parent);
    }

    private void PerformSparkAttack()
    {
        // Reset here because HandleSparkTimer counts up to SPARK_COUNT across its repeated timers.
        _SparkCount = 0;
        Behavior = new IdleBehavior(this, ANIMATION_FALL, 0)
        {
            TimerDuration = SPARK_FALL_ANIM_TIME,
            OnTimer = () =>
            {
                var shootBehavior = new IdleBehavior(this, ANIMATION_SHOOT, 2)
                {
                    TimerDuration = SPARK_CHARGE_TIME,
                    OnTimer = HandleSparkBeginTimer,
                };
                // Faces Keen as of the end of the fall pose; that facing is then kept for the
                // whole volley even if Keen crosses over.
                shootBehavior.SetAnimationDirection(new Point(Keen.InternalPosition.X < InternalPosition.X ? -1 : 1, 0));
                Behavior = shootBehavior;
                return BehaviorEventResult.Terminate;
            }
        };
    }

    private BehaviorEventResult HandleSparkBeginTimer()
    {
        // Intensity is worked out once per volley from Keen's offset at the end of the charge.
        var intensityOffset = Keen.InternalPosition - InternalPosition;
        intensityOffset.X = Math.Clamp(Math.Abs(intensityOffset.X), SPARK_MIN_KEEN_DISTANCE, SPARK_MAX_KEEN_DISTANCE);
        // Negated so Keen above the boss, with smaller Y, gives a positive bonus.
        intensityOffset.Y = Math.Clamp(-intensityOffset.Y, -SPARK_MAX_KEEN_Y_BONUS, SPARK_MAX_KEEN_Y_BONUS);
        // Horizontal part maps 4096..20480 to 0..100 and the vertical part adds -55..55. Example:
        // Keen 12288 away and 4096 higher gives 50 + 27 = 77.
        var sparkYIntensity = (intensityOffset.X - SPARK_MIN_KEEN_DISTANCE) * 100 / (SPARK_MAX_KEEN_DISTANCE - SPARK_MIN_KEEN_DISTANCE);
        sparkYIntensity += intensityOffset.Y * SPARK_INTENSITY_MAX_Y_BONUS / SPARK_MAX_KEEN_Y_BONUS;
        // The replacement behavior would lose the facing, so it is copied from the charge pose
        // first.
        var direction = Behavior.AnimationDirection;
        Behavior = new IdleBehavior(this, ANIMATION_SHOOT, 2);
        ((IdleBehavior)Behavior).SetAnimationDirection(direction);
        Behavior.TimerDuration = 1; // This is technically inaccurate, but I would rather keep the total length of the attack well-defined
        Behavior.OnTimer = () => HandleSparkTimer(sparkYIntensity);
        return BehaviorEventResult.Terminate;
    }

    private BehaviorEventResult HandleSparkTimer(int intensityY)
    {
        // The sign of the facing picks the spark's side and its X velocity.
        var direction = Math.Sign(Behavior.AnimationDirection.X);
        new ShikadiMasterSparkEntity(ViewManager, View, direction, intensityY)
        {
            InternalPosition = InternalPosition + new Point(SPARK_OFFSET.X * direction, SPARK_OFFSET.Y)
        }.SetParent(Parent);
        _SparkCount++;
        // After the 18th spark the next timer, still SPARK_FREQUENCY later, returns to standing
        // instead of firing.
        if (_SparkCount >= SPARK_COUNT)
        {
            Behavior.OnTimer = () =>
            {
                Behavior = CreateStandBehavior();
                return BehaviorEventResult.Terminate;
            };
        }
        // Sound on odd counts only, nine times per volley.
        if (_SparkCount % 2 == 1)
        {
            ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_attack.ogg");
        }
        // Re-armed each time, and Continue keeps this behavior alive so the timer repeats: 18
        // sparks 6 updates apart.
        Behavior.TimerDuration = SPARK_FREQUENCY;

        return BehaviorEventResult.Continue;
    }

    private void PerformBallAttack()
    {
        // Holds the pose for the ball's charge time plus 24 updates, then stands again; the ball
        // itself is spawned right away below.
        Behavior = new IdleBehavior(this, ANIMATION_SHOOT, 2)
        {
            TimerDuration = ShikadiMasterBallEntity.CHARGE_TIME + BALL_EXTRA_POSE_TIME,
            OnTimer = () =>
            {
                Behavior = CreateStandBehavior();
                return BehaviorEventResult.Terminate;
            }
        };
        // Faces Keen and mirrors SPARK_OFFSET the same way the sparks do.
        var direction = Keen.InternalPosition.X < InternalPosition.X ? -1 : 1;
        ((IdleBehavior)Behavior).SetAnimationDirection(new Point(direction, 0));
        var position = InternalPosition + new Point(SPARK_OFFSET.X * direction, SPARK_OFFSET.Y);
        var ball = new ShikadiMasterBallEntity(ViewManager, View);
        ball.InternalPosition = position;
        ball.SetParent(Parent);
        ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_attack.ogg");
        ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_teleport.ogg");
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();
        _TotalUpdates++;
        // While stunned nothing is spawned and the random stream is not advanced.
        if (!Stunned)
        {
            if (_AirSparkDelay > 0)
            {
                _AirSparkDelay--;
            }
            else if (_TotalUpdates % AIR_SPARK_FREQUENCY == 0 && IsObstructed(EntityHitboxEdge.Bottom))
            {
                GenerateAirSpark();
            }
            // Ground sparks every 24th update while on the floor, regardless of the air-spark
            // delay.
            if (_TotalUpdates % GROUND_SPARK_FREQUENCY == 0 && IsObstructed(EntityHitboxEdge.Bottom))
            {
                GenerateGroundSparks();
            }
            // Advances Randomizer by 1 to 5 draws derived from Keen's position, so later random
            // choices depend on where Keen is. Example: Position (100, 60) gives 160 / 4 = 40, 40
            // mod 5 = 0, so one draw.
            var skipUpdates = Utils.ModuloPositive((Keen.Position.X + Keen.Position.Y) / 4, 5) + 1;
            for (var i = 0; i < skipUpdates; i++)
            {
                Randomizer.GetRandomSign();
            }
        }
    }

    private BehaviorEventResult HandleFlickerUpdate()
    {
        // Toggles on every third update, so the boss shows and hides in three-update stretches.
        if (Behavior.UpdatesRun % WARP_IN_FLICKER_FREQUENCY == 0)
        {
            Hidden = !Hidden;
        }
        return BehaviorEventResult.Continue;
    }

    private void Teleport()
    {
        // The shower is left at the old spot before InternalPosition moves.
        GenerateStaticShower();
        _AttacksSinceTeleport = 0;
        _TeleportWhenFree = false;
        // A negative ammo count skips the drop entirely.
        if (Keen.StunnerAmmo >= 0)
        {
            // Counts Keen's ammo plus ammo pickups still among the siblings. A count of 0 always
            // drops one; 1 to 3 drops via GetOneInXChance(count + 1), e.g. GetOneInXChance(3) at
            // 2; 4 or more never drops.
            var ammoPositions = Keen.StunnerAmmo + Parent.Children.Count(e => e is StunnerAmmoEntity);
            if (ammoPositions == 0 || (ammoPositions < MAX_AMMO_TO_DROP_MORE && Randomizer.GetOneInXChance(ammoPositions + 1)))
            {
                var ammoEntity = new StunnerAmmoEntity(ViewManager, View);
                ammoEntity.InternalPosition = InternalPosition;
                // Pops the pickup upward at 72 with gravity 8, the same launch as the keycard in
                // DoStun.
                ammoEntity.Behavior = new MomentumBehavior(ammoEntity, ammoEntity.Behavior.AnimationName, 0)
                {
                    Momentum = new(0, -KEYCARD_SPAWN_MOMENTUM_Y),
                    Acceleration = new(0, 8),
                };
                ammoEntity.SetParent(Parent);
            }
        }
        // Teleport icons are converted to the centre of their 16-unit cell, then scaled by 64 into
        // internal units; the level needs at least one such icon.
        var spawnPoints = (View as GameplayView).Level.Icons.Where(icon => icon.Value == IconValues.ShikadiMasterTeleportPoint).Select(icon => new Point((icon.Position.X * 16 + 8) * 64, (icon.Position.Y * 16 + 8) * 64)).ToArray();
        InternalPosition = spawnPoints[Randomizer.GetRandomValue(0, spawnPoints.Length - 1)];
        Behavior = CreateWarpInBehavior();
    }

    private IdleBehavior CreateWarpInBehavior()
    {
        // Holds the fall animation for 60 updates while flickering; the boss does not move until
        // FallFromWarpIn swaps in the momentum behavior.
        return new IdleBehavior(this, ANIMATION_FALL, 0)
        {
            TimerDuration = WARP_IN_TIME,
            OnTimer = () =>
            {
                FallFromWarpIn();
                return BehaviorEventResult.Terminate;
            },
            OnUpdate = () =>
            {
                return HandleFlickerUpdate();
            },
        };
    }

    private void FallFromWarpIn()
    {
        Behavior = CreateFallBehavior();
        // Clears whatever hidden state the flicker left behind.
        Hidden = false;
        GenerateStaticShower();
        ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_teleport.ogg");
        ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_spark.ogg");
    }

    private MomentumBehavior CreateFallBehavior()
    {
        var fallBehavior = new MomentumBehavior(this, ANIMATION_FALL, 0);
        // Gravity only with no horizontal speed; the fall ends through OnHitFloor.
        fallBehavior.Acceleration.Y = 8;
        fallBehavior.OnHitFloor = HandleFallHitFloor;
        return fallBehavior;
    }
    private BehaviorEventResult HandleFallHitFloor()
    {
        Behavior = CreateStandBehavior();
        // _Invincible is still true after the first warp-in and after a damage teleport, so those
        // landings get no delay. A teleport chosen by HandleStandTimer leaves it false, giving 165
        // updates of grounded vulnerability without air sparks.
        _AirSparkDelay = _Invincible ? 0 : AIR_SPARK_DELAY;
        _Invincible = false;
        return BehaviorEventResult.Terminate;
    }

    private IdleBehavior CreateStandBehavior()
    {
        return new IdleBehavior(this, ANIMATION_STAND, 0)
        {
            TimerDuration = STAND_ACTION_TIME,
            OnTimer = HandleStandTimer,
            OnUpdate = HandleStandUpdate,
        };
    }

    private BehaviorEventResult HandleStandUpdate()
    {
        if (_TeleportWhenFree)
        {
            // Keeps the boss unhittable through the warning, warp-in and fall, and makes the next
            // landing skip the air-spark delay.
            _Invincible = true;
            ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_teleport.ogg");
            Behavior = CreatePreTeleportBehavior();
            return BehaviorEventResult.Terminate;
        }
        return BehaviorEventResult.Continue;
    }

    private BehaviorEventResult HandleStandTimer()
    {
        // Forces a teleport once attacks reach 2 × lives lost + 4: 4 at full lives, 6 after one
        // hit, 8 after two.
        if (_AttacksSinceTeleport >= MAXIMUM_ATTACK_INCREASE_STEP * (INITIAL_LIVES - Lives) + BASE_MAXIMUM_ATTACK_COUNT)
        {
            ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_teleport.ogg");
            Behavior = CreatePreTeleportBehavior();
            return BehaviorEventResult.Terminate;
        }
        // Until 1 + lives lost attacks have been made, the roll is 0..1, spark or ball. After that
        // it is 0..2, and 2 means teleport. The check runs before the increment, so at full lives
        // the first attack after a teleport is never another teleport.
        var attackTypeCount = BASE_MINIMUM_ATTACK_COUNT + (_AttacksSinceTeleport >= BASE_MINIMUM_ATTACK_COUNT + (INITIAL_LIVES - Lives) ? 1 : 0);
        _AttacksSinceTeleport++;
        switch (Randomizer.GetRandomValue(0, attackTypeCount))
        {
            case 0:
                PerformSparkAttack();
                return BehaviorEventResult.Terminate;
            case 1:
                PerformBallAttack();
                return BehaviorEventResult.Terminate;
            default:
                ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_teleport.ogg");
                Behavior = CreatePreTeleportBehavior();
                return BehaviorEventResult.Terminate;
        }
    }

    private IdleBehavior CreatePreTeleportBehavior()
    {
        return new IdleBehavior(this, ANIMATION_FALL, 0)
        {
            TimerDuration = TELEPORT_WARNING_TIME,
            OnTimer = () =>
            {
                Teleport();
                return BehaviorEventResult.Terminate;
            },
            OnUpdate = () =>
            {
                return HandleFlickerUpdate();
            }
        };
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (!Stunned)
        {
            if (IsCollidingWith(Keen))
            {
                Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
            }
            // Shots are destroyed even when they do no damage.
            if (DestroyAllCollidingKeenShots())
            {
                if (!_Invincible && (_AirSparkDelay > 0 || !IsObstructed(EntityHitboxEdge.Bottom))) // To enforce constraint of jump through air spark
                {
                    _AirSparkDelay = 0;
                    Lives--;
                    _Invincible = true;
                    ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_master_damage.ogg");
                    if (Lives == 0)
                    {
                        // The last life stuns instead of teleporting and returns before the base
                        // collision check.
                        DoStun();
                        return BehaviorEventResult.Terminate;
                    }
                    // The teleport is deferred to HandleStandUpdate so an attack in progress
                    // finishes first.
                    _TeleportWhenFree = true;
                }
            }
        }
        return base.CheckCollisions(isFinalCheck);
    }
    private void DoStun()
    {
        Stun();
        // Unhides the boss because the final hit can land mid-flicker.
        Hidden = false;
        ViewManager.AudioManager.Music.StopMusic();
        var keycard = new KeycardEntity(ViewManager, View);
        keycard.InternalPosition = InternalPosition;
        // The keycard pops up from the boss's position with the same launch as the ammo drop.
        keycard.Behavior = new MomentumBehavior(keycard, keycard.Behavior.AnimationName, 0)
        {
            Momentum = new(0, -KEYCARD_SPAWN_MOMENTUM_Y),
            Acceleration = new(0, 8),
        };
        PlaySound("data/sound/blooglet_item.ogg");
        keycard.SetParent(Parent);
    }
}
