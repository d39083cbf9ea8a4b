/*
 * Sets up the plugin when it loads: stores the logger, binds the config, applies every Harmony
 * patch in this assembly, then builds and registers each item switched on in the config through
 * REPOLib before creating TestSpawner. Log and Settings are set first because the code after them
 * depends on both.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using REPOLib.Modules;

namespace GalsaTia;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "GalsaTia";
    public const string Name = "GalsaTia";
    public const string Version = "1.0.0";

    internal static ManualLogSource Log { get; private set; }

    private void Awake()
    {
        Log = Logger;

        Settings.Bind(Config);

        // Patching comes before registration, so the A-Bomb prefixes may run while
        // NukeBuilder.Registered is still null; they check for that and then change nothing.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

        if (Settings.NukeEnabled.Value)
            Register("A-Bomb", NukeBuilder.Build, p => NukeBuilder.Registered = p);
        else
            Log.LogInfo("A-Bomb is switched off in the config.");
        if (Settings.EnemyCompassEnabled.Value)
            Register(CompassBuilder.EnemyName, CompassBuilder.BuildEnemy, p => TestSpawner.EnemyCompass = p);
        else
            Log.LogInfo($"{CompassBuilder.EnemyName} is switched off in the config.");
        if (Settings.ExtractionCompassEnabled.Value)
            Register(CompassBuilder.ExtractionName, CompassBuilder.BuildExtraction, p => TestSpawner.ExtractionCompass = p);
        else
            Log.LogInfo($"{CompassBuilder.ExtractionName} is switched off in the config.");
        TestSpawner.Create();

        Log.LogInfo($"{Name} {Version} loaded.");
    }

    /// <summary>
    /// A build that throws or returns null, or a null from RegisterValuable, is logged and skipped,
    /// so onRegistered only receives a non-null PrefabRef and a failed item never stops the others.
    /// </summary>
    private static void Register(string displayName, Func<GameObject> build,
                                 Action<PrefabRef> onRegistered)
    {
        GameObject prefab = null;
        try { prefab = build(); }
        catch (Exception e) { Log.LogError($"Building the {displayName} failed: {e}"); }
        if (prefab == null) { Log.LogError($"{displayName} could not be built; it will not spawn."); return; }

        var pref = Valuables.RegisterValuable(prefab);
        if (pref == null) { Log.LogError($"REPOLib refused to register the {displayName}."); return; }
        onRegistered(pref);
        Log.LogInfo($"{displayName} registered ('{pref.ResourcePath}').");
    }
}
