using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaTia;

// The Enemy Compass's emblem: a little static copy of the game's Robe enemy. Only its visible
// mesh pieces are copied, each keeping its pose and materials, with no collider or behaviour.
// ExtractionMini copies the extraction screen through Copy too.
internal static class RobeMini
{
    private const string RobePath = "Enemies/Enemy - Robe";

    internal static GameObject Spawn(Transform parent, float height, float yaw)
    {
        var robe = Resources.Load<GameObject>(RobePath);
        if (robe == null)
        {
            Plugin.Log.LogWarning($"Enemy Compass: '{RobePath}' not found; the built-in emblem stays.");
            return null;
        }
        var pieces = Pieces(robe.transform);
        // Players find the names for HideRobeParts here.
        Plugin.Log.LogInfo("Enemy Compass: the Robe's pieces: " + string.Join(", ", pieces.Select(p => p.name)) + ".");
        var hide = Fragments(Settings.CompassHideRobeParts.Value);
        return Copy("Little Robe", robe.transform, pieces.Where(p => !Matches(p.name, hide)).ToList(), parent, height, yaw);
    }

    // The visible mesh pieces under the root.
    internal static List<MeshFilter> Pieces(Transform root) =>
        root.GetComponentsInChildren<MeshFilter>(true)
            .Where(f => f.sharedMesh != null && f.GetComponent<MeshRenderer>() != null && f.GetComponent<MeshRenderer>().enabled)
            .ToList();

    // The comma-separated name fragments of a setting.
    internal static string[] Fragments(string setting) =>
        (setting ?? "").Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToArray();

    internal static bool Matches(string name, string[] fragments) =>
        fragments.Any(f => name.IndexOf(f, System.StringComparison.OrdinalIgnoreCase) >= 0);

    // Copies the pieces, posed as they are relative to the source, under parent: height tall in
    // the parent's units, standing centred on its origin and turned yaw degrees about the
    // vertical. Null when there is no piece.
    internal static GameObject Copy(string name, Transform source, List<MeshFilter> pieces, Transform parent, float height, float yaw)
    {
        if (pieces.Count == 0)
            return null;
        var copy = new GameObject(name);
        copy.layer = parent.gameObject.layer;
        copy.transform.SetParent(parent, false);
        copy.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        var fit = new GameObject(name + " Pieces").transform;
        fit.gameObject.layer = copy.layer;
        fit.SetParent(copy.transform, false);

        var inverse = Quaternion.Inverse(source.rotation);
        var sourceScale = source.lossyScale;
        foreach (var piece in pieces)
        {
            var t = new GameObject(piece.name).transform;
            t.gameObject.layer = copy.layer;
            t.SetParent(fit, false);
            t.localPosition = source.InverseTransformPoint(piece.transform.position);
            t.localRotation = inverse * piece.transform.rotation;
            var s = piece.transform.lossyScale;
            t.localScale = new Vector3(s.x / sourceScale.x, s.y / sourceScale.y, s.z / sourceScale.z);
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = piece.sharedMesh;
            t.gameObject.AddComponent<MeshRenderer>().sharedMaterials = piece.GetComponent<MeshRenderer>().sharedMaterials;
        }

        // Measured unscaled in the copy's own space, then scaled to the height and moved so the
        // bottom's middle sits on the origin.
        var b = NukeBuilder.LocalMeshBounds(copy.transform);
        float scale = b.size.y > 0f ? height / b.size.y : 1f;
        fit.localScale = Vector3.one * scale;
        fit.localPosition = -new Vector3(b.center.x, b.min.y, b.center.z) * scale;
        return copy;
    }
}
