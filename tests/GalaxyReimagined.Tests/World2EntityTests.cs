/*
 * Covers second-world machines, doors and the boss in levels 11 to 15. Each test starts a level
 * through the fixture, moves Keen or spawns shots and shrapnel next to a target, and then checks
 * entity state or layer 1 tile indices. Press builds a Demo that holds keys from their frames,
 * with EndFrame at int.MaxValue so it does not stop. For the boss, a test uses reflection to clear
 * its private _Invincible field, so shots can land before it opens on its own.
 */
using System.Reflection;
using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.EnemiesK5;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Input;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

using static GalaxyReimagined.Tests.GameFixture;

namespace GalaxyReimagined.Tests;

/// <summary>
/// The machines, doors and the boss of the second world's levels (10 to 15).
/// </summary>
[Collection("Game")]
public class World2EntityTests(GameFixture fixture)
{
    /// <summary>
    /// Single throws unless the view holds exactly one entity of the type.
    /// </summary>
    private static T Single<T>(BaseView view) => GameFixture.Entities(view).OfType<T>().Single();

    /// <summary>
    /// Reads a tile index from layer 1; the tests compare these against the indices expected after
    /// a switch.
    /// </summary>
    private static int Tile(GameplayView view, int x, int y) => view.Level.Layers[1].GetTileIndex(x, y);

    /// <summary>
    /// A demo that holds each given key down from its frame on.
    /// </summary>
    private static Demo Press(params (int Frame, KeyFunctions Key)[] keys)
    {
        Demo demo = new() { EndFrame = int.MaxValue };
        demo.Keys.AddRange(keys.Select(k => new DemoKeyEntry(k.Frame, k.Key)));
        return demo;
    }

    [Fact]
    public void PogoingOntoAFuseBreaksItAndSwitchesItsLinkedTiles()
    {
        // Pogo is held from frame 5; HasPogo is set below, so Keen can use it without picking it
        // up.
        GameplayView view = fixture.StartLevel(13, null, Press((5, KeyFunctions.Pogo)));
        fixture.Run(2);
        FuseEntity fuse = Single<FuseEntity>(view);
        Point place = fuse.Position;
        KeenEntity keen = Keen(view);
        keen.HasPogo = true;
        // Keen starts 136 pixels above the fuse and comes down onto it.
        keen.Position = new Point(place.X, place.Y - 136);
        fixture.Run(50);
        Assert.True(fuse.Broken);
        Assert.True(view.Fuses[fuse.FuseIndex]);
        // A broken fuse keeps its place.
        Assert.Equal(place, fuse.Position);
        // The fuse in Shikadi Vault carries link 2, so its tiles carry link 56 + 2 (Link3A).
        Assert.Equal(15, Tile(view, 25, 11));
    }

    [Fact]
    public void JumpingIntoASwitchFromBelowFlipsItsTilesOnce()
    {
        GameplayView view = fixture.StartLevel(12, null, Press((3, KeyFunctions.Jump)));
        fixture.Run(2);
        // 44 * 16 + 8 = 712 puts Keen under the switch at Y 256, so a held Jump carries him up
        // into it.
        Keen(view).Position = new Point(44 * 16 + 8, 256);
        fixture.Run(50);
        // Jump stays held for all 50 updates, yet the tile shows one flip.
        Assert.Equal(15, Tile(view, 45, 12));
    }

    [Fact]
    public void LandingOnASwitchSwitchesItsTilesOnceAlsoAfterACheckpointRestart()
    {
        GameplayView view = fixture.StartLevel(12);
        fixture.Run(2);
        KeenEntity keen = Keen(view);
        // Keen is dropped at 23 * 16 + 8 = 376 on row 12, just left of the switched row, so he
        // lands on the switch.
        keen.Position = new Point(23 * 16 + 8, 12 * 16);
        fixture.Run(30);
        // Columns 24 to 28 of row 11 are all switched.
        Assert.Equal([15, 15, 15, 15, 15], Enumerable.Range(24, 5).Select(x => Tile(view, x, 11)));
        // Sixty more updates leave the tile switched, so standing on the switch does not flip it
        // back.
        fixture.Run(60);
        Assert.Equal(15, Tile(view, 26, 11));
        // The checkpoint is set after the switch, and the restart from it must show the tiles
        // already switched.
        view.SetCheckpoint(keen.InternalPosition, false);
        GameplayView restarted = fixture.StartLevel(12, view.Checkpoint);
        fixture.Run(2);
        Assert.Equal(15, Tile(restarted, 26, 11));
    }

    [Fact]
    public void ConveyorCarriesKeenAndItsSwitchTurnsIt()
    {
        GameplayView view = fixture.StartLevel(11);
        fixture.Run(2);
        // Only a conveyor with a switch index of zero or more is linked to a switch.
        ConveyorEntity conveyor = GameFixture.Entities(view).OfType<ConveyorEntity>().First(c => c.SwitchIndex >= 0);
        KeenEntity keen = Keen(view);
        keen.Position = new Point(conveyor.Position.X, 256);
        int direction = conveyor.Direction;
        fixture.Run(2);
        int x = keen.InternalPosition.X;
        fixture.Run(10);
        // Keen's movement over ten updates has the same sign as the conveyor's direction.
        Assert.Equal(direction, Math.Sign(keen.InternalPosition.X - x));
        view.ApplySwitch(conveyor.SwitchIndex);
        x = keen.InternalPosition.X;
        fixture.Run(10);
        // After ApplySwitch Keen moves the other way, so the switch reversed the belt.
        Assert.Equal(-direction, Math.Sign(keen.InternalPosition.X - x));
    }

    [Fact]
    public void DoorTakesKeenToTheExitWithItsLink()
    {
        GameplayView view = fixture.StartLevel(14, null, Press((3, KeyFunctions.Up)));
        fixture.Run(2);
        KeenEntity keen = Keen(view);
        // Keen is put at the door's column, 33 * 16 + 8 = 536, while Up is held.
        keen.Position = new Point(33 * 16 + 8, 96);
        fixture.Run(80);
        // He comes out at the linked exit, 38 * 16 + 8 = 616, at Y 256.
        Assert.Equal(new Point(38 * 16 + 8, 256), keen.Position);
    }

    [Fact]
    public void BrokenQedOpensTheWayCountsDownThenExplodes()
    {
        // Clearing the save makes sure level 13 is not already completed.
        fixture.ViewManager.SaveData.Clear();
        GameplayView view = fixture.StartLevel(13);
        fixture.Run(2);
        QEDEntity qed = Single<QEDEntity>(view);
        KeenEntity keen = Keen(view);
        keen.Position = new Point(48 * 16, 256);
        fixture.Run(2);
        // A shrapnel piece spawned 8 pixels above the QED breaks it, as a mine blast would.
        new ShikadiMineShrapnelEntity(fixture.ViewManager, view, 0) { Position = qed.Position - new Point(0, 8) }.SetParent(qed.Parent);
        fixture.Run(2);
        Assert.True(qed.Broken);
        Assert.Equal(13, Tile(view, 56, 13));
        // Every digit of the countdown display is shown once the QED is broken.
        Assert.All(Single<QEDTimerEntity>(view).Children, c => Assert.False(c.Hidden));
        int explosions = GameFixture.Entities(view).OfType<QEDExplosionEntity>().Count();
        // At zero a burst of explosions comes every 20 updates.
        qed.CountdownTimer = 1;
        // With the timer at 1, it reaches zero within the 25 updates, and one 20-update burst
        // falls inside them.
        fixture.Run(25);
        Assert.True(GameFixture.Entities(view).OfType<QEDExplosionEntity>().Count() > explosions);
        // Level width is in tiles, so width times 16 less 4 puts Keen 4 pixels from the right
        // edge, where he exits the level.
        keen.Position = new Point(view.Level.Width * 16 - 4, 256);
        fixture.Run(40);
        Assert.True(fixture.ViewManager.SaveData[13].Completed);
    }

    [Fact]
    public void BossTakesShotsOnlyWhenOpenTeleportsAndDropsTheExitKeycard()
    {
        GameplayView view = fixture.StartLevel(15);
        fixture.Run(2);
        KeenEntity keen = Keen(view);
        keen.Position = new Point(200, 288);
        // With no ammo, Keen is the case in which the teleporting boss leaves stunner ammo.
        keen.StunnerAmmo = 0;
        fixture.Run(3);
        ShikadiMasterEntity boss = Single<ShikadiMasterEntity>(view);
        BossHealthBarEntity bar = Single<BossHealthBarEntity>(view);
        // Each shot starts 16 pixels above the boss's position and flies right.
        void Shoot() => new ShotEntity(fixture.ViewManager, view, ShotOrigin.Keen, new Point(1, 0)) { Position = boss.Position - new Point(0, 16) }.SetParent(boss.Parent);
        void Open() => typeof(ShikadiMasterEntity).GetField("_Invincible", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(boss, false);

        // It cannot be hurt while it first warps in.
        Shoot();
        fixture.Run(2);
        // The boss still has all 3 lives.
        Assert.Equal(3, boss.Lives);

        Open();
        Shoot();
        fixture.Run(2);
        Assert.Equal(2, boss.Lives);
        // The health bar shows as many children as the boss has lives.
        Assert.Equal(2, bar.Children.Count(c => !c.Hidden));
        // Once it stands it teleports, leaving ammo behind for a Keen who has none.
        for (int i = 0; i < 150 && !GameFixture.Entities(view).Any(e => e is StunnerAmmoEntity); i++)
            fixture.Run(1);
        Assert.Contains(GameFixture.Entities(view), e => e is StunnerAmmoEntity);
        // After teleporting, the boss stands at the centre of a teleport-point icon's tile.
        Assert.Contains(view.Level.Icons, i => i.Value == Levels.IconValues.ShikadiMasterTeleportPoint && boss.Position == new Point(i.Position.X * 16 + 8, i.Position.Y * 16 + 8));

        // With one life left, the next shot finishes it: it is stunned, stays visible and drops a
        // keycard.
        boss.Lives = 1;
        Open();
        Shoot();
        fixture.Run(2);
        Assert.True(boss.Stunned);
        Assert.False(boss.Hidden);
        Assert.Contains(GameFixture.Entities(view), e => e is KeycardEntity);

        keen.Position = new Point(39 * 16 + 8, 288);
        keen.Keycards = 1;
        // OpenDoor takes the X in internal units, the pixel X times POSITION_FACTOR.
        keen.OpenDoor((39 * 16 + 8) * BaseEntity.POSITION_FACTOR, Single<DoorEntity>(view).KeycardLink);
        fixture.Run(5);
        Assert.Equal(13, Tile(view, 40, 15));
    }

    [Fact]
    public void ShotBossBallBurstsOnce()
    {
        GameplayView view = fixture.StartLevel(15);
        fixture.Run(2);
        KeenEntity keen = Keen(view);
        // The ball is spawned 80 pixels right of Keen and 40 above him.
        var ball = new ShikadiMasterBallEntity(fixture.ViewManager, view) { Position = keen.Position + new Point(80, -40) };
        ball.SetParent(keen.Parent);
        void Shoot() => new ShotEntity(fixture.ViewManager, view, ShotOrigin.Keen, new Point(1, 0)) { Position = ball.Position - new Point(0, 6) }.SetParent(ball.Parent);
        // Statics are collected into a set on every update, so ones that disappear between checks
        // are still counted, and each is counted once.
        HashSet<BaseEntity> statics = [];
        void Run(int updates)
        {
            for (int i = 0; i < updates; i++)
            {
                fixture.Run(1);
                statics.UnionWith(GameFixture.Entities(view).Where(e => e is ShikadiMasterStaticEntity));
            }
        }
        Run(1);
        statics.Clear();
        Shoot();
        Run(3);
        // One shot produces a burst of 13 statics.
        Assert.Equal(13, statics.Count);
        // A shot into the disappearing ball starts no second burst.
        Shoot();
        Run(3);
        Assert.Equal(13, statics.Count);
    }
}
