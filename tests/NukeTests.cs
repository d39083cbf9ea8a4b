/*
 * Checks the A-Bomb valuable against the one shared game that Game loads: the prefab's shape and
 * presets, where a level places it and how it stays out of the valuable budget, how heavy hits arm
 * it on the host, and that a breaking hit spares its value. Tests that change shared state, such
 * as the director's wide pool or Photon's room flags, restore it in finally blocks, because every
 * test uses the same loaded game.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace GalsaTia.Tests;

public class NukeTests
{
    private static ValuableObject Bomb(Vector3 at) => Game.Spawn(NukeBuilder.Registered, at).GetComponent<ValuableObject>();

    /// <summary>
    /// A bomb counts as armed once a NukeSmoke component exists anywhere beneath it.
    /// </summary>
    private static bool Armed(ValuableObject bomb) => bomb.GetComponentInChildren<NukeSmoke>() != null;

    [Fact]
    public void TheBombIsBuiltOnThePiano()
    {
        Game.Load();
        var prefab = NukeBuilder.Registered.Prefab;
        var size = NukeBuilder.LocalMeshBounds(prefab.transform).size;
        Assert.Equal(0.85f * 1.8f, size.z, 3);                       // SizeVsPiano x the piano's longer side (Z)
        Assert.True(size.x < size.z);
        // The piano's music and grab-area components must be gone and its audio silenced; passing
        // true also searches inactive children.
        Assert.Empty(prefab.GetComponentsInChildren<MusicalValuableLogic>(true));
        Assert.Empty(prefab.GetComponentsInChildren<PhysGrabObjectGrabArea>(true));
        Assert.All(prefab.GetComponentsInChildren<AudioSource>(true), a => Assert.False(a.enabled));
        var solid = prefab.GetComponentsInChildren<Collider>(true).Where(c => !c.isTrigger).ToArray();
        // Exactly six non-trigger colliders remain, each a tagged BoxCollider on layer 16 with the
        // named physics material.
        Assert.Equal(6, solid.Length);
        Assert.All(solid, c => Assert.True(c is BoxCollider && c.CompareTag("Phys Grab Object") && c.gameObject.layer == 16
                                           && c.sharedMaterial.name == "Phys Grab Object"));
        var valuable = prefab.GetComponent<ValuableObject>();
        Assert.Equal((40000f, 60000f), (valuable.valuePreset.valueMin, valuable.valuePreset.valueMax));
        Assert.Equal(8f * 1.3f, valuable.physAttributePreset.mass, 3);
        Assert.Equal((100f, 60f), (valuable.durabilityPreset.durability, valuable.durabilityPreset.fragility));
        Assert.Equal(0.75f, valuable.audioPresetPitch);
        Assert.NotNull(prefab.GetComponent<Nuke>().modelRoot);
    }

    [Fact]
    public void ALevelThatRollsTheBombGetsItInTheFirstWideVolumeOutsideTheBudget()
    {
        // A chance of 1 makes the level's roll always place the bomb, so Single finds exactly one
        // Nuke.
        Game.Level(nukeChance: 1f);
        var director = ValuableDirector.instance;
        var bomb = Game.All<Nuke>().Single();
        var firstWide = Game.All<ValuableVolume>().First(v => v.VolumeType == ValuableVolume.Type.Wide);
        Assert.Equal(firstWide.transform.position, bomb.transform.position);
        var others = Game.All<ValuableObject>().Where(v => v.GetComponent<Nuke>() == null).ToArray();
        // The bomb stays out of the count: with, say, levelAmount 20 and 15 other valuables,
        // totalMaxAmount must be 5.
        Assert.Equal(director.levelAmount - others.Length, director.totalMaxAmount);
        // Only the other valuables' dollars, scaled by 0.001, make up totalCurrentValue, so the
        // bomb's 40000 or more adds nothing.
        Assert.Equal(others.Sum(v => v.dollarValueCurrent) * 0.001f, director.totalCurrentValue, 2);
        Assert.True(bomb.GetComponent<ValuableObject>().dollarValueCurrent >= 40000f);
    }

    [Fact]
    public void WhenTheDirectorDrawsTheBombItselfAnotherWideValuableOrNothingGoesThere()
    {
        Game.Level(nukeChance: 0f);
        var director = ValuableDirector.instance;
        var wide = Game.All<ValuableVolume>().First(v => v.VolumeType == ValuableVolume.Type.Wide);
        // Drawing the bomb prefab directly must yield some other wide valuable, not the bomb
        // itself.
        var instead = director.SpawnValuable(NukeBuilder.Registered, wide);
        Assert.Null(instead.GetComponent<Nuke>());
        Assert.Equal(ValuableVolume.Type.Wide, instead.volumeType);

        var pool = director.wideValuables.ToList();
        // With only bomb entries left in the wide pool there is nothing to substitute, so this
        // draw must return null; finally restores the pool for later tests.
        director.wideValuables.RemoveAll(p => !NukeBuilder.Is(p));
        try { Assert.Null(director.SpawnValuable(NukeBuilder.Registered, wide)); }
        finally { director.wideValuables.Clear(); director.wideValuables.AddRange(pool); }
    }

    [Fact]
    public void HeavyHitsArmTheBombOnTheHostAlone()
    {
        Game.Level();
        // Counted hits here are spaced 0.4 s and 0.6 s apart, while a hit 0.2 s after a counted
        // one is taken as the same landing.
        Settings.NukeHitsToArm.Value = 3;
        var bomb = Bomb(new Vector3(10f, 0f, 0f));
        var detector = bomb.GetComponent<PhysGrabObjectImpactDetector>();
        detector.ImpactHeavy(1000f, Vector3.zero);                   // while it settles after spawning
        Game.Play(4.1f);
        detector.ImpactHeavy(100f, Vector3.zero);                    // under HeavyHitForce
        detector.ImpactHeavy(200f, Vector3.zero);                    // 1
        Game.Play(0.2f);
        detector.ImpactHeavy(200f, Vector3.zero);                    // the same landing
        Game.Play(0.4f);
        detector.ImpactHeavy(200f, Vector3.zero);                    // 2
        Assert.False(Armed(bomb));
        Game.Play(0.6f);
        detector.ImpactHeavy(200f, Vector3.zero);                    // 3: armed
        Assert.True(Armed(bomb));
        var alarm = bomb.GetComponentsInChildren<AudioSource>().Single(a => a.isPlaying);
        // The alarm is the only clip playing, and its length matches the fuse: 2 s, from the
        // config that Game writes.
        Assert.Equal(Settings.NukeFuseSeconds.Value, alarm.clip.length, 2);

        var other = Bomb(new Vector3(30f, 0f, 0f));
        var client = Bomb(new Vector3(40f, 0f, 0f));
        Game.Play(4.1f);
        // Faking a Photon room gives the bombs their networked behaviour; finally clears it so
        // later tests run offline again.
        PhotonNetwork.InRoom = true;
        try
        {
            PhotonNetwork.IsMasterClient = true;                     // the host, arming every client by RPC
            // One hit at the instant-arm force arms this bomb at once, despite the three-hit
            // setting.
            other.GetComponent<PhysGrabObjectImpactDetector>().ImpactHeavy(Settings.NukeInstantArmForce.Value, Vector3.zero);
            PhotonNetwork.IsMasterClient = false;                    // a client counts nothing
            client.GetComponent<PhysGrabObjectImpactDetector>().ImpactHeavy(1000f, Vector3.zero);
        }
        finally { PhotonNetwork.InRoom = false; }
        Assert.True(Armed(other));
        Assert.False(Armed(client));
    }

    [Fact]
    public void AHitThatBreaksAnOrdinaryValuableLeavesTheBombWhole()
    {
        Game.Level(nukeChance: 1f);
        var bomb = Game.All<Nuke>().Single().GetComponent<ValuableObject>();
        var ordinary = Game.All<ValuableObject>().First(v => v != bomb);
        float bombValue = bomb.dollarValueCurrent, ordinaryValue = ordinary.dollarValueCurrent;
        // The same 400 force hit that lowers an ordinary valuable's value must leave the bomb's
        // dollar value exactly as it was.
        bomb.GetComponent<PhysGrabObjectImpactDetector>().ImpactHeavy(400f, Vector3.zero);
        ordinary.GetComponent<PhysGrabObjectImpactDetector>().ImpactHeavy(400f, Vector3.zero);
        Assert.Equal(bombValue, bomb.dollarValueCurrent);
        Assert.True(ordinary.dollarValueCurrent < ordinaryValue);
    }
}
