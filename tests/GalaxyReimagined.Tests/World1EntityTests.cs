/*
 * Exercises world-one entities by starting levels 3 to 6 through the fixture, moving Keen or other
 * entities by setting their positions, and running updates. Play feeds Keen's keys from a Demo
 * whose entries toggle keys at given frames. Its EndFrame is set far beyond any test's length, so
 * the demo keeps running. Run closes the popup that a picked-up tool opens, so play goes on. Most
 * tests run one update first, so the level has spawned its entities before they are looked up.
 */
using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.EnemiesK4;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Input;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

using static GalaxyReimagined.Tests.GameFixture;

namespace GalaxyReimagined.Tests;

/// <summary>
/// World one's moving platforms, traps and tools, driven in levels 3 to 6.
/// </summary>
[Collection("Game")]
public class World1EntityTests(GameFixture fixture)
{
    /// <summary>
    /// Returns the first entity of the type in the view; First throws if there is none.
    /// </summary>
    private static T One<T>(BaseView view) => GameFixture.Entities(view).OfType<T>().First();

    /// <summary>
    /// Plays a level with Keen's keys taken from (frame, key) toggles.
    /// </summary>
    private GameplayView Play(int level, params (int Frame, KeyFunctions Key)[] toggles)
    {
        Demo demo = new() { LevelIndex = level, EndFrame = 100000 };
        demo.Keys.AddRange(toggles.Select(t => new DemoKeyEntry(t.Frame, t.Key)));
        return fixture.StartLevel(level, null, demo);
    }

    /// <summary>
    /// Runs updates, closing the popup that a picked-up tool opens.
    /// </summary>
    private void Run(int updates)
    {
        for (int i = 0; i < updates; i++)
            fixture.RunClosingPopup();
    }

    [Fact]
    public void StandingShotStunsASlugOnKeensFloor()
    {
        // Shoot toggles on at frame 3 and off at frame 5, which gives one short press.
        GameplayView view = Play(1, (3, KeyFunctions.Shoot), (5, KeyFunctions.Shoot));
        fixture.Run(1);
        SlugEntity slug = One<SlugEntity>(view);
        KeenEntity keen = Keen(view);
        keen.StunnerAmmo = 5;
        // Keen is placed 48 pixels left of the slug at the slug's height, so the slug's Y stands
        // for the floor under both of them.
        keen.Position = slug.Position - new Point(48, 0);
        int floor = slug.Position.Y;
        Run(40);
        Assert.Equal(floor, keen.Position.Y);
        Assert.True(slug.Stunned);
    }

    [Fact]
    public void GoplatTurnsAtItsArrowsCarryingKeen()
    {
        GameplayView view = fixture.StartLevel(4);
        fixture.Run(1);
        // The red platform runs right, then turns down at the PathDown arrow over column 35.
        GoplatEntity red = GameFixture.Entities(view).OfType<GoplatEntity>().Single(p => p.Kind == GoplatKind.Red);
        Point start = red.Position;
        KeenEntity keen = Keen(view);
        // Placing Keen 24 pixels above the platform lets him land on it.
        keen.Position = red.Position - new Point(0, 24);
        fixture.Run(30);
        // The offset is taken after Keen has settled; if it is the same after the turn, he was
        // carried along rather than sliding.
        Point offset = keen.Position - red.Position;
        fixture.Run(130);
        // 35 * 16 + 8 = 568, the centre of column 35, where the platform turns.
        Assert.Equal(35 * 16 + 8, red.Position.X);
        Assert.True(red.Position.Y > start.Y + 8);
        Assert.True(red.Behavior.AnimationDirection.Y > 0);
        Assert.Same(red, keen.GetRidingBaseEntity());
        Assert.Equal(offset, keen.Position - red.Position);
    }

    [Fact]
    public void FallplatSinksUnderKeenAndStopsAtItsBlock()
    {
        GameplayView view = fixture.StartLevel(6);
        fixture.Run(1);
        FallplatEntity plat = One<FallplatEntity>(view);
        int startY = plat.Position.Y;
        KeenEntity keen = Keen(view);
        keen.Position = plat.Position - new Point(0, 24);
        fixture.Run(80);
        // Each fall platform of Crumbling Heights has a Block icon on row 18 below it.
        Assert.True(plat.Position.Y > startY);
        // The platform stops at 18 * 16 = 288, the top of row 18.
        Assert.Equal(18 * 16, plat.Position.Y);
        Assert.Same(plat, keen.GetRidingBaseEntity());
    }

    [Fact]
    public void DartFromAShooterHitsKeen()
    {
        GameplayView view = fixture.StartLevel(4);
        fixture.Run(1);
        KeenEntity keen = Keen(view);
        int lives = keen.Lives;
        // Right under the DartDown shooter at column 56.
        keen.Position = new Point(56 * 16 + 8, 8 * 16);
        fixture.Run(150);
        Assert.True(keen.IsDying);
        // Exactly one life is lost to the dart.
        Assert.Equal(lives - 1, keen.Lives);
    }

    [Fact]
    public void KeenPicksUpTheWetsuitAndSwimsInTheLagoon()
    {
        // Right goes on at frame 2 and stays on, so Keen walks into the wetsuit and then into the
        // water; Run closes the wetsuit popup.
        GameplayView view = Play(5, (2, KeyFunctions.Right));
        Run(130);
        KeenEntity keen = Keen(view);
        Assert.True(keen.HasWetsuit);
        Assert.True(keen.IsSwimming);
        Assert.False(keen.IsDying);
        // Keen ends up below 11 * 16 = 176, down in the lagoon.
        Assert.True(keen.Position.Y > 11 * 16);
    }

    [Fact]
    public void HookThrownUpAtTheHookPointLetsKeenClimb()
    {
        GameplayView view = Play(4, (2, KeyFunctions.Right), (30, KeyFunctions.Right), (36, KeyFunctions.Up),
            (52, KeyFunctions.Hook), (54, KeyFunctions.Hook), (58, KeyFunctions.Up), (112, KeyFunctions.Up));
        Run(32);
        KeenEntity keen = Keen(view);
        Assert.True(keen.HasGrapplingHook);
        // Keen is moved straight under the hook point, keeping his current height, which is then
        // taken as the floor.
        Point floor = new(GameFixture.Entities(view).OfType<HookPointEntity>().Single().Position.X, keen.Position.Y);
        keen.Position = floor;
        Run(140);
        Assert.Equal("Hooked", One<GrapplingHookEntity>(view).Behavior.BaseAnimationName);
        Assert.Equal("Climb", keen.Behavior.BaseAnimationName);
        // A rise of more than 48 pixels (three tiles) above the floor shows that he climbed.
        Assert.True(keen.Position.Y < floor.Y - 48);
    }

    [Fact]
    public void PogoPickedUpBounces()
    {
        GameplayView view = Play(3, (2, KeyFunctions.Right), (40, KeyFunctions.Right), (60, KeyFunctions.Pogo), (62, KeyFunctions.Pogo));
        Run(60);
        KeenEntity keen = Keen(view);
        int floorY = keen.Position.Y;
        int top = floorY;
        // Screen Y grows downward, so the smallest Y seen over 60 updates is the top of the
        // bounce.
        for (int i = 0; i < 60; i++)
        {
            Run(1);
            top = Math.Min(top, keen.Position.Y);
        }
        Assert.Equal("Pogo", keen.Behavior.BaseAnimationName);
        Assert.True(top < floorY - 24);
    }

    [Fact]
    public void TwelveInchwormsTogetherMakeAFoot()
    {
        GameplayView view = fixture.StartLevel(3);
        var worms = GameFixture.Entities(view).OfType<InchwormEntity>().ToList();
        // Level 3 spawns exactly twelve inchworms, the number that merge into a foot.
        Assert.Equal(12, worms.Count);
        // A thirteenth worm is left over and makes no second foot.
        worms.Add(new InchwormEntity(fixture.ViewManager, view));
        worms[^1].SetParent(worms[0].Parent);
        fixture.Run(1);
        // Keen is moved 100 pixels to the left, away from the stack of worms.
        Keen(view).Position = worms[0].Position - new Point(100, 0);
        // Stacking every worm on the first one's internal position lets them all touch in one
        // update.
        foreach (var worm in worms)
            worm.InternalPosition = worms[0].InternalPosition;
        fixture.Run(3);
        // Twelve worms become the foot, and only the extra worm is left.
        Assert.Single(GameFixture.Entities(view).OfType<InchwormEntity>());
        Assert.Single(GameFixture.Entities(view).OfType<FootEntity>());
    }

    [Fact]
    public void DopefishEatsASwimmingKeen()
    {
        GameplayView view = fixture.StartLevel(5);
        fixture.Run(1);
        KeenEntity keen = Keen(view);
        keen.HasWetsuit = true;
        // Keen starts 60 pixels left of the dopefish and 20 above it, and EnterWater puts him
        // straight into swimming.
        keen.Position = One<DopefishEntity>(view).Position - new Point(60, 20);
        keen.EnterWater();
        fixture.Run(100);
        Assert.True(keen.IsDying);
        // The test expects Lives to end at or below zero.
        Assert.True(keen.Lives <= 0);
    }

    [Fact]
    public void ThundercloudWakesAndItsBoltHitsKeen()
    {
        GameplayView view = fixture.StartLevel(3);
        fixture.Run(1);
        // The other enemies are removed, so only the cloud's bolt can hurt Keen.
        foreach (var enemy in GameFixture.Entities(view).Where(e => e is GameEnemy and not ThundercloudEntity))
            enemy.Remove = true;
        ThundercloudEntity cloud = One<ThundercloudEntity>(view);
        KeenEntity keen = Keen(view);
        int lives = keen.Lives;
        // Touching the cloud wakes it; Keen then stands on the floor right under it.
        keen.Position = cloud.Position + new Point(0, 20);
        fixture.Run(3);
        int updates = 0;
        // The loop waits up to 150 updates for a bolt, putting Keen back under the cloud, 7 pixels
        // left of its X and at 16 * 16 = 256, on each update.
        while (!GameFixture.Entities(view).OfType<ThunderboltEntity>().Any() && updates++ < 150)
        {
            keen.Position = new Point(cloud.Position.X - 7, 16 * 16);
            fixture.Run(1);
        }
        fixture.Run(3);
        Assert.True(keen.IsDying);
        Assert.Equal(lives - 1, keen.Lives);
    }
}
