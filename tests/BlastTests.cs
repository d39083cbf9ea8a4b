using System.Linq;
using UnityEngine;
using Xunit;

namespace GalsaTia.Tests;

// The rooms lie in a row along X, 10 m each: the truck round x = 0, then rooms 1 to 4.
public class BlastTests
{
    private static PlayerAvatar Local => PlayerAvatar.instance;

    private static void Reach(int killRooms, int flashRooms, float minKillRadius)
    {
        Settings.NukeKillRooms.Value = killRooms;
        Settings.NukeFlashRooms.Value = flashRooms;
        Settings.NukeMinKillRadius.Value = minKillRadius;
    }

    // Spawns a bomb, arms it after the spawn grace and lets the fuse run out; returns the log since.
    private static string Blast(Vector3 at, out GameObject bomb)
    {
        int mark = Game.Log.Length;
        bomb = Game.Spawn(NukeBuilder.Registered, at);
        Game.Play(4.1f);
        bomb.GetComponent<PhysGrabObjectImpactDetector>().ImpactHeavy(Settings.NukeInstantArmForce.Value, Vector3.zero);
        Game.Play(Settings.NukeFuseSeconds.Value + 0.2f);
        return Game.Log.Substring(mark);
    }

    [Fact]
    public void TheBlastKillsWithinKillRoomsAndFlashesFurtherOut()
    {
        Game.Level();
        Reach(1, 2, 0f);
        Local.transform.position = new Vector3(30f, 1f, 0f);        // the next room
        var far = Game.Player(new Vector3(40f, 1f, 0f));             // two rooms away
        var near = GameContent.SpawnEnemy(new Vector3(28f, 0f, 0f)).GetComponentInChildren<EnemyHealth>();
        var farEnemy = EnemyDirector.instance.enemiesSpawned[0].GetComponentInChildren<EnemyHealth>();
        var sameRoom = Game.Spawn(TestSpawner.EnemyCompass, new Vector3(22f, 0f, 2f));

        string log = Blast(new Vector3(20f, 0f, 0f), out var bomb);
        Assert.True(Local.deadSet);
        Assert.True(near.health <= 0);
        Assert.False(far.deadSet);
        Assert.True(farEnemy.health > 0);
        Assert.True(sameRoom == null);
        Assert.True(bomb == null);
        Assert.Contains("camera is 1 room(s) away: Blinding flash", log);
        Assert.NotEmpty(Game.All<NukeFlash>());
        Assert.NotEmpty(Game.All<FadeLight>());
        Assert.Equal(7, Game.All<Transform>().Count(t => t.name == "Explosion"));   // the fireballs

        Local.transform.position = new Vector3(40f, 1f, 0f);
        Assert.Contains("camera is 2 room(s) away: Directional flash", Blast(new Vector3(20f, 0f, 0f), out _));
    }

    [Fact]
    public void MinKillRadiusReachesAPlayerOutsideTheKillRooms()
    {
        Game.Level();
        Reach(0, 0, 6f);
        var close = Game.Player(new Vector3(27f, 1f, 0f));           // the next room, 4 m off
        Local.transform.position = new Vector3(34f, 1f, 0f);         // the same room, 11 m off
        Blast(new Vector3(23f, 0f, 0f), out _);
        Assert.True(close.deadSet);
        Assert.False(Local.deadSet);
    }

    [Fact]
    public void TheTruckCountsAsARoom()
    {
        Game.Level();
        Reach(1, 1, 0f);
        var twoAway = Game.Player(new Vector3(30f, 1f, 0f));
        Blast(new Vector3(8f, 0f, 0f), out _);
        Assert.True(Local.deadSet);                                  // in the truck, next to room 1
        Assert.False(twoAway.deadSet);
    }
}
