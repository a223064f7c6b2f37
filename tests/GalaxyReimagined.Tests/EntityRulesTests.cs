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
}
