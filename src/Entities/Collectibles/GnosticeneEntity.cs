/*
 * A rescuable character that wanders by alternating timed stand and walk behaviors, each timer
 * handler building the other. Touching it while Keen is alive and his bottom edge is obstructed
 * rescues it through the gameplay view. CheckSpecialEvent can instead park it at the level's event
 * icon under a bobbing alert marker. Once Rescued is true, touching it plays the chosen event
 * popup, records the event in save data and sends it walking.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities.Collectibles;

class GnosticeneEntity : BaseEntity
{
    private const string EVENT_TEXTBANK_PREFIX = "PopupGnosticeneEvent";

    private const string ANIMATION_WALK = "Walk";
    private const string ANIMATION_STAND = "Stand";
    private const string ANIMATION_ALERT_MARKER = "AlertMarker";

    private const int WALK_SPEED = 16;
    private const int MINIMUM_WALK_TIME = 60;
    private const int MAXIMUM_WALK_TIME = 320;
    private const int MINIMUM_STAND_TIME = 60;
    private const int MAXIMUM_STAND_TIME = 150;
    private const int ALERT_MARKER_OFFSET = 2560;
    private const int ALERT_OSCILLATION_MAGNITUDE = 14 * 16;
    private const int ALERT_OSCILLATION_TIME = 240;

    // Rescue
    public bool Rescued = false;
    /// <summary>
    /// Index passed to RescueGnosticene. Below 8 the entity is removed on rescue; otherwise it is
    /// set to -1, so the rescue branch cannot fire again.
    /// </summary>
    public int GnosticeneIndex = 0;

    /// <summary>
    /// -1 means no pending event. Values 0 to 3 select the save-data event flag and the popup text
    /// bank suffix.
    /// </summary>
    public int SpecialIndex = -1;

    public override Color? MinimapColor => Rescued ? null : MinimapView.POINT_ITEM_COLOR;
    public override int MinimapPriority => 3;

    public GnosticeneEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/gnosticene.txt")
    {
        Behavior = CreateStandBehavior();
    }

    /// <summary>
    /// A walk that is ending passes on its FallbackDirection; any other current behavior gets a
    /// random sign. The stand time is drawn between 60 and 150.
    /// </summary>
    private IdleBehavior CreateStandBehavior()
    {
        // "Fall back" to our last known direction, if we're currently walking
        int fallbackDirection = Behavior is WalkBehavior walk ? walk.FallbackDirection : Randomizer.GetRandomSign();

        IdleBehavior behavior = new(this, ANIMATION_STAND, 2);
        behavior.SetAnimationDirection(new(fallbackDirection, 0));

        behavior.OnTimer = HandleStandTimer;
        behavior.TimerDuration = Randomizer.GetRandomValue(MINIMUM_STAND_TIME, MAXIMUM_STAND_TIME);

        return behavior;
    }

    private BehaviorEventResult HandleStandTimer()
    {
        Behavior = CreateWalkBehavior();
        return BehaviorEventResult.Terminate;
    }

    /// <summary>
    /// Picks at most one event: the first of 0 to 3 whose save flag is unset and whose
    /// combined-save counts meet its thresholds. Event 3 also needs non-negative stunner ammo. If
    /// none qualifies, SpecialIndex is left unchanged.
    /// </summary>
    public void CheckSpecialEvent()
    {
        if (!ViewManager.SaveData.Events[0] && ViewManager.SaveData.GetCombinedData().GnosticeneCount >= Constants.GNOSTICENES_TO_UNLOCK_FRIBBULUS_XAX)
        {
            SpecialIndex = 0;
        }
        else if (!ViewManager.SaveData.Events[1] && ViewManager.SaveData.GetCombinedData().GnosticeneCount >= Constants.GNOSTICENES_TO_UNLOCK_OMEGAMATIC &&
            ViewManager.SaveData.GetCombinedData().BatteryCount >= Constants.BATTERIES_TO_UNLOCK_OMEGAMATIC)
        {
            SpecialIndex = 1;
        }
        else if (!ViewManager.SaveData.Events[2] && ViewManager.SaveData.GetCombinedData().GnosticeneCount >= 8)
        {
            SpecialIndex = 2;
        }
        else if (!ViewManager.SaveData.Events[3] && ViewManager.SaveData.GetCombinedData().BatteryCount >= 16 && Keen.StunnerAmmo >= 0)
        {
            SpecialIndex = 3;
        }

        if (SpecialIndex >= 0)
        {
            // LINQ First throws if the level has no GnosticeneEventPosition icon, so any level
            // that reaches this must have one.
            Levels.LevelIcon icon = ((GameplayView)View).Level.Icons.First(ic => ic.Value == Levels.IconValues.GnosticeneEventPosition);

            // Converts tile coordinates to a point 8 units right of the icon tile's left edge and
            // 1 unit above that tile's bottom edge.
            Position = new(icon.Position.X * Tileset.TILE_SIZE + 8, (icon.Position.Y + 1) * Tileset.TILE_SIZE - 1);

            Behavior = new IdleBehavior(this, ANIMATION_STAND, 2);
            Behavior.OnUpdate = HandleSpecialEventUpdate;

            // The marker child sits 2560 units above the entity and bobs vertically by 224 over a
            // 240-long cycle. Children.Clear removes it when the event triggers.
            DecorationEntity marker = new(ViewManager, View, "data/sprites/gnosticene.txt")
                { InternalPosition = new(0, -ALERT_MARKER_OFFSET) };
            marker.SetParent(this, true);

            OscillateBehavior markerBehavior = new(marker, ANIMATION_ALERT_MARKER);
            marker.Behavior = markerBehavior;
            markerBehavior.Amplitude = new(0, ALERT_OSCILLATION_MAGNITUDE);
            markerBehavior.CycleDuration = new(0, ALERT_OSCILLATION_TIME);
        }
    }

    private BehaviorEventResult HandleSpecialEventUpdate()
    {
        int sign = Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
        if (sign != 0)
            ((IdleBehavior)Behavior).SetAnimationDirection(new(sign, 0));

        return BehaviorEventResult.Continue;
    }

    private WalkBehavior CreateWalkBehavior()
    {
        // Precondition: the current behavior must be an IdleBehavior, as both the stand and event
        // behaviors are. For example, facing left gives a momentum of -16.
        var stand = (IdleBehavior)Behavior;

        WalkBehavior behavior = new(this, ANIMATION_WALK, true);
        behavior.Momentum = WALK_SPEED * stand.AnimationDirection.X;

        behavior.OnTimer = HandleWalkTimer;
        behavior.TimerDuration = Randomizer.GetRandomValue(MINIMUM_WALK_TIME, MAXIMUM_WALK_TIME);

        return behavior;
    }

    private BehaviorEventResult HandleWalkTimer()
    {
        Behavior = CreateStandBehavior();
        return BehaviorEventResult.Terminate;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (isFinalCheck)
        {
            if (IsCollidingWith(Keen) && !Keen.IsDying && Keen.IsObstructed(EntityHitboxEdge.Bottom, true, true))
            {
                if (!Rescued && GnosticeneIndex >= 0)
                {
                    ((GameplayView)View).RescueGnosticene(GnosticeneIndex);

                    if (GnosticeneIndex < 8)
                    {
                        Remove = true;
                    }
                    else
                    {
                        GnosticeneIndex = -1;
                    }

                    return BehaviorEventResult.Terminate;
                }
                else if (Rescued && SpecialIndex >= 0)
                {
                    // Clears the alert marker. SpecialIndex is reset after saving, so the event
                    // fires once, and the saved flag stops CheckSpecialEvent from choosing it
                    // again.
                    Children.Clear();
                    PlaySound("data/sound/gnosticene.ogg");
                    ((GameplayView)View).StartPopupSequence(EVENT_TEXTBANK_PREFIX + SpecialIndex.ToString(), null);

                    ViewManager.SaveData.Events[SpecialIndex] = true;
                    ((GameplayView)View).SaveSaveData();
                    SpecialIndex = -1;

                    Behavior = CreateWalkBehavior();
                }
            }
        }
        else
        {
            return base.CheckCollisions(isFinalCheck);
        }

        return BehaviorEventResult.Continue;
    }
}
