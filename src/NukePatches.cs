using System.Reflection;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using REPOLib.Modules;

namespace GalsaTia;

// The spawn mechanics: whether this level has an A-Bomb at all, where it goes, and —
// crucially — that it never counts towards the level's valuable budget. Right after the
// bomb spawns, the director's totalMaxAmount is restored and the value it added is taken
// back out, so whatever else the director places afterwards spawns exactly as if the
// bomb weren't there.
[HarmonyPatch]
internal static class NukePatches
{
    private struct SpawnState
    {
        public bool isNuke;
        public int totalMaxAmount;
    }

    private static bool wantNuke;
    private static bool nukePlaced;

    [HarmonyPatch(typeof(ValuableDirector), "SetupHost")]
    [HarmonyPrefix]
    private static void SetupHostPrefix()
    {
        // Reset for each level, so at most one bomb spawns per SetupHost run.
        nukePlaced = false;
        wantNuke = NukeBuilder.Registered != null
                   && Random.value < Settings.NukeChancePerLevel.Value;
        if (Settings.NukeDebugLog.Value)
            Plugin.Log.LogInfo($"A-Bomb: this level {(wantNuke ? "gets" : "doesn't get")} an A-Bomb (chance {Settings.NukeChancePerLevel.Value:P0}).");
    }

    [HarmonyPatch(typeof(ValuableDirector), "SpawnValuable")]
    [HarmonyPrefix]
    private static bool SpawnValuablePrefix(ValuableDirector __instance, ref PrefabRef _valuable,
                                            ValuableVolume _volume, ref ValuableObject __result,
                                            out SpawnState __state)
    {
        // Snapshot taken before the spawn so that the postfix can restore the budget counter
        // afterwards.
        __state = new SpawnState
        {
            totalMaxAmount = Traverse.Create(__instance).Field<int>("totalMaxAmount").Value
        };
        if (NukeBuilder.Registered == null) return true;

        // Only the first wide volume after the roll gets the bomb; that call's own pick is swapped
        // for the bomb.
        if (_volume != null && _volume.VolumeType == ValuableVolume.Type.Wide && wantNuke && !nukePlaced)
        {
            nukePlaced = true;
            _valuable = NukeBuilder.Registered;
            __state.isNuke = true;
            Plugin.Log.LogInfo($"A-Bomb: placed in {(_volume.Module ? _volume.Module.name : "?")}.");
            return true;
        }
        // The bomb is registered as an ordinary valuable, so the director can draw it itself; that
        // draw is intercepted below.
        if (!NukeBuilder.Is(_valuable)) return true;

        // If the director picks the bomb on its own, another wide valuable goes out
        // instead; if there is none, nothing is spawned at all.
        var wide = Traverse.Create(__instance).Field<List<PrefabRef>>("wideValuables").Value;
        var others = wide?.FindAll(p => p != null && !NukeBuilder.Is(p));
        if (others == null || others.Count == 0)
        {
            // Returning false skips the original method, so a null result means nothing is spawned
            // for this slot.
            __result = null;
            return false;
        }
        _valuable = others[Random.Range(0, others.Count)];
        return true;
    }

    [HarmonyPatch(typeof(ValuableDirector), "SpawnValuable")]
    [HarmonyPostfix]
    private static void SpawnValuablePostfix(ValuableDirector __instance, ValuableObject __result, SpawnState __state)
    {
        // Acts only on the spawn that the prefix turned into the bomb, and only if it actually
        // spawned.
        if (!__state.isNuke || __result == null) return;
        var director = Traverse.Create(__instance);
        float value = Traverse.Create(__result).Field<float>("dollarValueCurrent").Value;
        // The value is scaled by 0.001 because it must match the units the director adds to
        // totalCurrentValue; a different scale would leave part of the bomb counted or take off
        // too much.
        director.Field<float>("totalCurrentValue").Value -= value * 0.001f; // it never added to the level's total
        director.Field<int>("totalMaxAmount").Value = __state.totalMaxAmount;
        Plugin.Log.LogInfo($"A-Bomb: worth ${value:0}, kept out of the level's budget.");
    }

    // Heavy enough hits are reported to the Nuke component.
    [HarmonyPatch(typeof(PhysGrabObjectImpactDetector), "ImpactHeavy")]
    [HarmonyPostfix]
    private static void ImpactHeavyPostfix(PhysGrabObjectImpactDetector __instance, float force)
    {
        var nuke = __instance.GetComponentInParent<Nuke>();
        // Any heavy impact on a child of the bomb is reported; thresholds and counting are applied
        // by the component itself.
        if (nuke != null) nuke.HostHeavyImpact(force);
    }

    // The bomb can't be smashed.
    [HarmonyPatch(typeof(PhysGrabObjectImpactDetector), "Break")]
    [HarmonyPrefix]
    private static bool BreakPrefix(PhysGrabObjectImpactDetector __instance)
    {
        // Returning false skips the game's Break entirely for anything under a Nuke.
        return __instance.GetComponentInParent<Nuke>() == null;
    }
}
