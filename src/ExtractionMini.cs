using System.Linq;
using UnityEngine;

namespace GalsaTia;

// The Extraction Compass's emblem: a little static copy of the level's extraction screen,
// made the same way as the little Robe (RobeMini.Copy).
internal static class ExtractionMini
{
    internal static GameObject Spawn(Transform parent, float height)
    {
        var point = Object.FindObjectsByType<ExtractionPoint>(FindObjectsSortMode.None).FirstOrDefault(p => Compass.ShopField == null || !(bool)Compass.ShopField.GetValue(p));
        if (point == null)
        {
            Plugin.Log.LogWarning("Extraction Compass: no extraction point found; the built-in emblem stays.");
            return null;
        }
        var pieces = RobeMini.Pieces(point.transform);
        // Players find the names for ExtractionScreenParts here.
        Plugin.Log.LogInfo("Extraction Compass: the extraction point's pieces: " + string.Join(", ", pieces.Select(p => p.name)) + ".");

        // Named pieces when the setting lists some; otherwise the screen and the pieces round it.
        var named = RobeMini.Fragments(Settings.CompassExtractionParts.Value);
        var screen = pieces.FirstOrDefault(p => p.name.IndexOf("screen", System.StringComparison.OrdinalIgnoreCase) >= 0);
        var round = screen != null ? screen.GetComponent<MeshRenderer>().bounds : new Bounds();
        round.Expand(round.size.magnitude * 0.25f);
        var picked = named.Length > 0
            ? pieces.Where(p => RobeMini.Matches(p.name, named)).ToList()
            : pieces.Where(p => screen != null && round.Intersects(p.GetComponent<MeshRenderer>().bounds)).ToList();
        return RobeMini.Copy("Little Extraction Screen", point.transform, picked, parent, height, 0f);
    }
}
