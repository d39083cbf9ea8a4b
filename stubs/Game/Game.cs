// Stand-in for the game's own types that the plugin names (valuables and their director, the
// impact detector, sounds, explosions, players, rooms, enemies, extraction points, the level
// generator). Not the game: each holds what the plugin reads, writes, calls or patches, doing the
// plain work behind it. Methods that the plugin patches are kept out of inlining.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class PrefabRef
{
    public string PrefabName;
    public string ResourcePath;
    public GameObject Prefab => Resources.Load<GameObject>(ResourcePath);
}

public class Value : ScriptableObject { public float valueMin, valueMax; }
public class PhysAttribute : ScriptableObject { public float mass; }
public class Durability : ScriptableObject { public float fragility, durability; }
public class PhysAudio : ScriptableObject { }
public class ExplosionPreset : ScriptableObject { public Sound explosionSoundBig; }

public class ValuableObject : MonoBehaviour
{
    public ValuableVolume.Type volumeType;
    public Value valuePreset;
    public PhysAttribute physAttributePreset;
    public Durability durabilityPreset;
    public PhysAudio audioPreset;
    public float audioPresetPitch = 1f;
    public Gradient particleColors;
    public float dollarValueOriginal, dollarValueCurrent;
}

public class ValuableVolume : MonoBehaviour
{
    public enum Type { Tiny, Small, Medium, Big, Wide, Tall, VeryTall }
    public Type VolumeType;
    public Module Module;
}

public class Module : MonoBehaviour { }
public class LevelPoint : MonoBehaviour { }
public class PhysGrabObject : MonoBehaviour { }
public class PhysGrabObjectCollider : MonoBehaviour { }
public class PhysGrabObjectBoxCollider : MonoBehaviour { }
public class PhysGrabObjectCapsuleCollider : MonoBehaviour { }
public class PhysGrabObjectSphereCollider : MonoBehaviour { }
public class PhysGrabObjectMeshCollider : MonoBehaviour { }
public class PhysGrabObjectGrabArea : MonoBehaviour { }
public class MusicalValuableLogic : MonoBehaviour { }
public class Trap : MonoBehaviour { }

public class ValuableDirector : MonoBehaviour
{
    public static ValuableDirector instance;
    public List<PrefabRef> tinyValuables = new List<PrefabRef>(), smallValuables = new List<PrefabRef>(),
        mediumValuables = new List<PrefabRef>(), bigValuables = new List<PrefabRef>(), wideValuables = new List<PrefabRef>(),
        tallValuables = new List<PrefabRef>(), veryTallValuables = new List<PrefabRef>();
    public int levelAmount = 20;
    public int totalMaxAmount;
    public float totalCurrentValue;

    private void Awake() => instance = this;

    public List<PrefabRef> Pool(ValuableVolume.Type type) => type switch
    {
        ValuableVolume.Type.Tiny => tinyValuables,
        ValuableVolume.Type.Small => smallValuables,
        ValuableVolume.Type.Medium => mediumValuables,
        ValuableVolume.Type.Big => bigValuables,
        ValuableVolume.Type.Wide => wideValuables,
        ValuableVolume.Type.Tall => tallValuables,
        _ => veryTallValuables,
    };

    // Fills the level's valuable volumes, in order, from the pools while the budget lasts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupHost()
    {
        totalMaxAmount = levelAmount;
        totalCurrentValue = 0f;
        foreach (var volume in FindObjectsByType<ValuableVolume>(FindObjectsSortMode.None))
        {
            if (totalMaxAmount <= 0) break;
            var pool = Pool(volume.VolumeType);
            if (pool.Count > 0) SpawnValuable(pool[Random.Range(0, pool.Count)], volume);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ValuableObject SpawnValuable(PrefabRef _valuable, ValuableVolume _volume)
    {
        var go = Instantiate(_valuable.Prefab, _volume.transform.position, _volume.transform.rotation);
        var valuable = go.GetComponent<ValuableObject>();
        var preset = valuable.valuePreset;
        valuable.dollarValueOriginal = valuable.dollarValueCurrent = Mathf.Round(Random.Range(preset.valueMin, preset.valueMax) / 100f) * 100f;
        totalCurrentValue += valuable.dollarValueCurrent * 0.001f;
        totalMaxAmount--;
        return valuable;
    }
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public float fragilityMultiplier = 1f, impactFragilityMultiplier = 1f;
    public bool destroyDisable, slidingDisable;

    // The physics reports a hard hit here; it breaks off part of the value.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ImpactHeavy(float force, Vector3 contactPoint) => Break(force, contactPoint);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Break(float force, Vector3 contactPoint)
    {
        var valuable = GetComponent<ValuableObject>();
        if (valuable == null) return;
        float fragility = valuable.durabilityPreset != null ? valuable.durabilityPreset.fragility : 50f;
        float share = Mathf.Clamp01(force / 1000f * fragility / 100f * fragilityMultiplier * impactFragilityMultiplier);
        valuable.dollarValueCurrent = Mathf.Max(0f, valuable.dollarValueCurrent - valuable.dollarValueOriginal * share);
        if (valuable.dollarValueCurrent < 1f && !destroyDisable) DestroyObject(true, true);
    }

    public void DestroyObject(bool effects = true, bool network = true)
    {
        if (network && SemiFunc.IsMultiplayer()) PhotonNetwork.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

public static class SemiFunc
{
    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
    public static bool RunIsLevel() => LevelGenerator.Instance != null;
}

[System.Serializable]
public class Sound
{
    public AudioClip[] Sounds = new AudioClip[0];
    public float Volume = 0.5f, VolumeRandom, Pitch = 1f, PitchRandom;

    public static void CopySound(Sound from, Sound to)
    {
        to.Sounds = from.Sounds;
        to.Volume = from.Volume;
        to.VolumeRandom = from.VolumeRandom;
        to.Pitch = from.Pitch;
        to.PitchRandom = from.PitchRandom;
    }

    // A source that follows the transform, or one left at the point; it goes when the clip ends.
    public AudioSource Play(Transform follow, float volumeMultiplier = 1f, float falloffMultiplier = 1f, float offscreenVolumeMultiplier = 1f, float offscreenFalloffMultiplier = 1f) =>
        Start(follow, follow.position, volumeMultiplier);

    public AudioSource Play(Vector3 position, float volumeMultiplier = 1f, float falloffMultiplier = 1f, float offscreenVolumeMultiplier = 1f, float offscreenFalloffMultiplier = 1f) =>
        Start(null, position, volumeMultiplier);

    private AudioSource Start(Transform follow, Vector3 position, float volumeMultiplier)
    {
        if (Sounds.Length == 0) return null;
        var go = new GameObject("AudioSource");
        go.transform.position = position;
        if (follow != null) go.transform.SetParent(follow, true);
        var source = go.AddComponent<AudioSource>();
        source.clip = Sounds[Random.Range(0, Sounds.Length)];
        source.volume = (Volume + Random.Range(-VolumeRandom, VolumeRandom)) * volumeMultiplier;
        source.pitch = Pitch + Random.Range(-PitchRandom, PitchRandom);
        source.Play();
        Object.Destroy(go, source.clip.length / Mathf.Max(0.01f, source.pitch));
        return source;
    }
}

public class ParticleScriptExplosion : MonoBehaviour
{
    public ExplosionPreset explosionPreset;

    // Each fireball leaves a short-lived "Explosion" object at its place and size.
    public void Spawn(Vector3 position, float size, int damage, int enemyDamage, float forceMultiplier = 1f, bool onlyParticleEffect = false, bool disableSound = false, float cameraShakeMultiplier = 1f, float cameraShakeDistance = 1f)
    {
        // The damage, enemy damage, force and camera-shake arguments go unused here, so nothing is
        // hurt or pushed; the game's explosion hurts what it reaches.
        var go = new GameObject("Explosion");
        go.transform.position = position;
        go.transform.localScale = Vector3.one * size;
        if (!disableSound) explosionPreset?.explosionSoundBig?.Play(position);
        Destroy(go, 3f);
    }
}

public class RoomVolume : MonoBehaviour
{
    public bool Truck;
}

// The room volumes round it, checked every frame.
public class RoomVolumeCheck : MonoBehaviour
{
    public List<RoomVolume> CurrentRooms = new List<RoomVolume>();

    private void Update() => CurrentRooms = FindObjectsByType<RoomVolume>(FindObjectsSortMode.None)
        .Where(r => r.GetComponentsInChildren<BoxCollider>().Any(c => c.bounds.Contains(transform.position))).ToList();
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public RoomVolumeCheck RoomVolumeCheck;
    public bool deadSet;

    private void Awake() => RoomVolumeCheck = GetComponent<RoomVolumeCheck>();
    /// <summary>
    /// Only sets deadSet here; in the game this kills the player.
    /// </summary>
    public void PlayerDeath(int enemyIndex) => deadSet = true;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    private void Awake() => instance = this;
}

public class EnemyParent : MonoBehaviour
{
    internal bool Spawned = true;
    internal Enemy Enemy;
}

public class Enemy : MonoBehaviour
{
    public Transform CenterTransform;
    internal EnemyHealth Health;
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    private bool dead;

    public void Hurt(int _damage, Vector3 _hurtDirection)
    {
        // Only lowers health and sets the private flag here; the enemy is not killed off or
        // removed, as it is in the game.
        health -= _damage;
        if (health <= 0) dead = true;
    }
}

public class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Complete }
    internal State currentState;
    internal bool isShop;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public LevelPoint LevelPathTruck;
    private void Awake() => Instance = this;
}

public class ValuableDiscoverGraphic : MonoBehaviour
{
    public PhysGrabObject target;

    // The highlight's box on screen (pixels), from the world box it is given.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Bounds RendererBoundsInScreenSpace(Bounds bigBounds)
    {
        var cam = Camera.main;
        var box = new Bounds(cam.WorldToScreenPoint(bigBounds.center), Vector3.zero);
        for (int i = 0; i < 8; i++)
            box.Encapsulate(cam.WorldToScreenPoint(bigBounds.center + Physics.Corner(i, bigBounds.extents)));
        return box;
    }
}
