using System;
using System.IO;
using System.Linq;
using GalsaTia;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaTia.Tests;

// The game and the loader, once per test run (Harmony's patches are process-wide): the same steps
// as the example, in a folder of the run's own, with a config file written beforehand.
internal static class Game
{
    internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "galsatia-tests-" + Guid.NewGuid().ToString("N"));
    private static bool loaded;

    internal static void Load()
    {
        if (loaded)
            return;
        loaded = true;
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", "GalsaTia.cfg"), "[A-Bomb]\nFuseSeconds = 2\n");
        Directory.SetCurrentDirectory(Folder);
        GameContent.Load();
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
    }

    // A fresh level with the given A-Bomb chance and test spawn.
    internal static LevelGenerator Level(float nukeChance = 0f, bool testSpawn = false)
    {
        Load();
        Settings.NukeChancePerLevel.Value = nukeChance;
        Settings.CompassTestSpawn.Value = testSpawn;
        return GameContent.GenerateLevel();
    }

    internal static void Play(float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f / 60f)
            Time.Step(1f / 60f);
    }

    internal static string Log => File.ReadAllText(Path.Combine(Folder, "BepInEx", "LogOutput.log"));

    internal static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    internal static GameObject Spawn(PrefabRef prefab, Vector3 at) => REPOLib.Modules.Valuables.SpawnValuable(prefab, at, Quaternion.identity);

    internal static PlayerAvatar Player(Vector3 at)
    {
        var go = new GameObject("Player 2");
        go.transform.position = at;
        go.AddComponent<RoomVolumeCheck>();
        return go.AddComponent<PlayerAvatar>();
    }
}
