/*
 * A Harmony prefix on the discover graphic's bounds calculation. For items carrying a Compass, it
 * replaces bigBounds with the union of their enabled, non-trigger colliders; all other items keep
 * the renderer-based box.
 */
using HarmonyLib;
using UnityEngine;

namespace GalsaTia;

// The compass's discover highlight box is sized from its solid colliders instead of its renderers.
[HarmonyPatch(typeof(ValuableDiscoverGraphic), "RendererBoundsInScreenSpace")]
internal static class DiscoverBoundsPatch
{
    /// <summary>
    /// Makes the size comparison log only once.
    /// </summary>
    private static bool logged;

    private static void Prefix(ValuableDiscoverGraphic __instance, ref Bounds bigBounds)
    {
        PhysGrabObject item = __instance != null ? __instance.target : null;
        if (item == null || item.GetComponent<Compass>() == null) return;

        bool any = false;
        Bounds b = new Bounds();
        foreach (Collider col in item.GetComponentsInChildren<Collider>())
        {
            if (col == null || col.isTrigger || !col.enabled) continue;
            // The first collider seeds the box, so the default Bounds at the origin is never
            // merged in.
            if (!any) { b = col.bounds; any = true; }
            else b.Encapsulate(col.bounds);
        }
        if (!any) return; // no colliders: keep the renderer-based box

        if (!logged)
        {
            logged = true;
            Plugin.Log.LogInfo($"Compass highlight: sized from the colliders ({b.size.x:0.00} x {b.size.y:0.00} x {b.size.z:0.00} m) " +
                $"instead of the renderers ({bigBounds.size.x:0.00} x {bigBounds.size.y:0.00} x {bigBounds.size.z:0.00} m).");
        }
        bigBounds = b;
    }
}
