using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.EnemiesK4;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Tests;

[Collection("Game")]
public class EntityRulesTests(GameFixture fixture)
{
    /// <summary>
    /// A skypest that spawns on the floor idles there; one spawned over empty space takes off.
    /// </summary>
    [Fact]
    public void SkypestIdlesOnTheFloorAndFliesInTheAir()
    {
        GameplayView view = fixture.StartLevel(3);
        // Column 44 of Mossy Ridge has its floor at pixel 256 and open air above it.
        int x = (44 * 16 + 8) * BaseEntity.POSITION_FACTOR;
        var onFloor = new SkypestEntity(fixture.ViewManager, view, new Point(x, 256 * BaseEntity.POSITION_FACTOR));
        var inAir = new SkypestEntity(fixture.ViewManager, view, new Point(x, 200 * BaseEntity.POSITION_FACTOR));
        Assert.Equal("Idle", onFloor.Behavior.BaseAnimationName);
        Assert.Equal("Fly", inAir.Behavior.BaseAnimationName);
    }

    /// <summary>
    /// A walker copied from another turns itself at a wall, and walkers step on where there is no
    /// solidity map.
    /// </summary>
    [Fact]
    public void WalkersTurnThemselvesAndWalkWithoutASolidityMap()
    {
        BaseView menu = new MenuView(fixture.ViewManager);
        var slug = new DecorationEntity(fixture.ViewManager, menu, "data/sprites/slug.txt");
        var walk = new WalkBehavior(slug, "Move") { Momentum = 100 };
        var copy = new WalkBehavior(slug, "Move");
        copy.CopyParamsAndEventsFrom(walk);
        copy.OnEncounterWall(1);
        Assert.Equal((100, -100), (walk.Momentum, copy.Momentum));
        var step = new StepBehavior(slug, "Move") { Direction = 1, StepDistance = 64, StepFrequency = 1 };
        var stepCopy = new StepBehavior(slug, "Move");
        stepCopy.CopyParamsAndEventsFrom(step);
        stepCopy.OnEncounterGap!(1);
        Assert.Equal((1, -1), (step.Direction, stepCopy.Direction));

        int start = slug.InternalPosition.X;
        slug.Behavior = walk;
        slug.Update();
        slug.Behavior = step;
        slug.Update();
        Assert.Equal(start + 100 + 64, slug.InternalPosition.X);
    }

    /// <summary>
    /// An entity inside a moved parent collides where it stands in the level.
    /// </summary>
    [Fact]
    public void ChildEntityCollidesWhereItStands()
    {
        GameplayView view = fixture.StartLevel(3);
        fixture.Run(1);
        BaseEntity keen = GameFixture.Keen(view);
        var parent = new DecorationEntity(fixture.ViewManager, view, "data/sprites/slug.txt") { Position = keen.Position - new Point(40, 0) };
        parent.SetParent(keen.Parent);
        var child = new DecorationEntity(fixture.ViewManager, view, "data/sprites/slug.txt") { Position = new Point(40, 0) };
        child.SetParent(parent);
        Assert.True(child.IsCollidingWith(keen));
    }
}
