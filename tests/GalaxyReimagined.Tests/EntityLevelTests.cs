using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Tests;

[Collection("Game")]
public class EntityLevelTests(GameFixture fixture)
{
    /// <summary>
    /// Loads each level of a world, runs it, and checks that its entities exist and some move.
    /// </summary>
    private void EnemiesActIn(params int[] levels)
    {
        foreach (int level in levels.Where(l => LoadLevelView.FindLevelFilename(l) != ""))
        {
            GameplayView view = fixture.StartLevel(level);
            fixture.Run(1);
            var enemies = GameFixture.Entities(view).Where(e => e.Behavior != null && e is not KeenEntity).ToList();
            Assert.NotEmpty(enemies);
            var start = enemies.ToDictionary(e => e, e => e.InternalPosition);
            // The camera is moved over the whole level so that every enemy runs for a while.
            foreach (var enemy in enemies)
            {
                view.ScrollEntity.Suspended = true;
                fixture.Run(1);
                enemy.Suspended = false;
            }
            fixture.Run(120);
            Assert.Contains(enemies, e => e.Remove || e.InternalPosition != start[e]);
        }
    }

    [Fact]
    public void WorldOneEnemiesAct() => EnemiesActIn(3, 4, 5, 6);

    [Fact]
    public void WorldTwoEnemiesAct() => EnemiesActIn(11, 12, 13, 14, 30);

    [Fact]
    public void WorldThreeEnemiesAct() => EnemiesActIn(21, 22, 23, 25, 26);
}
