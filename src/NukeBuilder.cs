/*
 * Builds the A-Bomb prefab by cloning the game's Manor Piano under a hidden, inactive holder that
 * survives scene loads, then stripping the piano's music, grab areas, sound and visuals. The
 * piano's measured mesh bounds set the model's scale, and decide whether it gets a quarter turn to
 * lie along the piano's longer side. Collider boxes authored in Blender model space go through the
 * same position, rotation and scale, then replace the piano's solid colliders. New value, weight
 * and durability presets are seeded from settings and the piano's own presets, and a Nuke
 * component is added last with the model transform.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace GalsaTia;

/// <summary>
/// The A-Bomb valuable, built on the game's Manor Piano prefab: the piano's
/// renderers, music and grab areas are turned off or removed, and the bomb's
/// own model and box colliders take their place.
/// </summary>
internal static class NukeBuilder
{
    internal const string DisplayName = "A-Bomb";
    internal const string PrefabName = "Valuable Minelio A-Bomb";
    /// <summary>
    /// Resources path of the donor prefab that Build clones.
    /// </summary>
    private const string PianoPath = "Valuables/05 Wide/Valuable Manor Piano";

    /// <summary>The model's length in metres, along its long axis.</summary>
    internal const float ModelLength = 2.25f;

    /// <summary>The registered prefab, once registered.</summary>
    internal static PrefabRef Registered;

    /// <summary>
    /// Matches by reference or by an equal ResourcePath, so a different PrefabRef instance for the
    /// same registered path still counts. It is always false while nothing is registered.
    /// </summary>
    internal static bool Is(PrefabRef p) =>
        p != null && Registered != null &&
        (p == Registered || p.ResourcePath == Registered.ResourcePath);

    /// <summary>
    /// Blender model space → prefab-root space: root = (−X, Z, −Y).
    /// </summary>
    private static Vector3 U(float bx, float by, float bz) => new(-bx, bz, -by);

    /// <summary>Full size of a box, Blender (x,y,z) → prefab-root (x,z,y).</summary>
    private static Vector3 S(float sx, float sy, float sz) => new(sx, sz, sy);

    internal static GameObject Build()
    {
        var piano = Resources.Load<GameObject>(PianoPath);
        if (piano == null)
        {
            Plugin.Log.LogError($"'{PianoPath}' not found; the A-Bomb can't be built.");
            return null;
        }
        // Build gives up with null when no mesh comes back, so no prefab is made without its
        // model.
        var mesh = MeshLibrary.Get("nuke.mesh", "Nuke");
        if (mesh == null)
        {
            return null;
        }
        // Created once and reused by later builds. Being inactive, the holder keeps the clone's
        // scripts from waking while it serves as a template. DontDestroyOnLoad and HideAndDontSave
        // keep it across scene loads and out of the hierarchy.
        if (holder == null)
        {
            holder = new GameObject("GalsaTia.PrefabHolder");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            holder.hideFlags = HideFlags.HideAndDontSave;
        }

        // Cloned under the holder, so the copy is changed and the loaded piano asset is left as it
        // was.
        var go = Object.Instantiate(piano, holder.transform);
        go.name = PrefabName;
        var root = go.transform;
        // Measured before step 2 disables the renderers. LocalMeshBounds skips disabled renderers,
        // so measuring later would give empty bounds.
        var measured = LocalMeshBounds(root);
        Plugin.Log.LogInfo($"{DisplayName}: the piano measures {measured.size.x:0.00} x {measured.size.y:0.00} x {measured.size.z:0.00} m (centre {measured.center}).");
        LogComponents(go, DisplayName, "the piano");

        // 1. The piano's music and grab areas go; its audio sources are silenced.
        foreach (var m in go.GetComponentsInChildren<MusicalValuableLogic>(true))
        {
            Object.DestroyImmediate(m);
        }
        foreach (var area in go.GetComponentsInChildren<PhysGrabObjectGrabArea>(true))
        {
            Object.DestroyImmediate(area);
        }
        foreach (var a in go.GetComponentsInChildren<AudioSource>(true))
        {
            a.enabled = false;
        }

        // 2. Every renderer off; the first mesh renderer's material is kept
        //    for the model.
        Material pianoMat = null;
        // The true argument includes inactive children, so hidden parts of the piano are switched
        // off too.
        foreach (var r in go.GetComponentsInChildren<Renderer>(true))
        {
            // Only the first MeshRenderer that has a material is kept; later ones are just
            // disabled.
            if (pianoMat == null && r is MeshRenderer && r.sharedMaterial != null)
            {
                pianoMat = r.sharedMaterial;
            }
            r.enabled = false;
        }

        // 3. Size and orientation, from the measured piano.
        bool lengthwaysAlongZ = measured.size.z > measured.size.x;
        // Only the horizontal sides count; the piano's height plays no part in the bomb's length.
        float world = Mathf.Max(measured.size.x, measured.size.z);
        // Empty bounds come back as zero size when no enabled mesh was found, so anything under
        // 0.3 m falls back to 1.6 m.
        if (world < 0.3f)
        {
            world = 1.6f;
            Plugin.Log.LogWarning("A-Bomb: couldn't measure the piano; assuming 1.6 m.");
        }
        // Example: with the setting at 1.0 and a 1.6 m piano, scale = 1.6 / 2.25 ≈ 0.711, so the
        // 2.25 m model ends up 1.6 m long.
        float scale = Settings.NukeSizeVsPiano.Value * world / ModelLength;

        // 4. The model, centred on the piano and standing on its lowest point,
        //    turned to lie along the piano's longer side.
        var model = new GameObject("A-Bomb Model").transform;
        model.SetParent(root, false);
        model.gameObject.layer = go.layer;
        // Horizontally centred on the piano's bounds, with the base at their lowest point, so the
        // bomb rests where the piano stood.
        model.localPosition = new Vector3(measured.center.x, measured.min.y, measured.center.z);
        // The model's length lies along the root's X axis; a 90° yaw moves it onto Z when the
        // piano is deeper than it is wide.
        model.localRotation = lengthwaysAlongZ ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.identity;
        model.localScale = Vector3.one * scale;

        var render = MeshLibrary.Attach(mesh, model, "A-Bomb Mesh", pianoMat);
        render.layer = go.layer;
        Plugin.Log.LogInfo($"{DisplayName}: {ModelLength * scale:0.00} m long (scale {scale:0.000}), {(lengthwaysAlongZ ? "along Z" : "along X")}; material from '{(pianoMat != null ? pianoMat.name + " (" + pianoMat.shader.name + ")" : "none")}'.");

        // Model-space collider boxes in prefab-root space, through the same scale.
        var boxes = new (Vector3 c, Quaternion r, Vector3 s)[ModelBoxes.Length];
        // Each box centre is scaled, turned and offset exactly as the model is, so the boxes line
        // up with the mesh. The size is only scaled, because the box's own rotation carries the
        // turn. Example: box 1's centre U(0.42, 0, 0.68) = (−0.42, 0.68, 0); at scale 0.711 with
        // no turn, that becomes (−0.299, 0.484, 0) plus the model's position.
        for (int i = 0; i < ModelBoxes.Length; i++)
        {
            boxes[i] = (model.localPosition + model.localRotation * (ModelBoxes[i].c * scale), model.localRotation, ModelBoxes[i].s * scale);
        }
        ReplaceColliders(root, boxes, DisplayName, "the piano");

        // 5. The valuable.
        var vo = go.GetComponent<ValuableObject>();
        // Returns null here, after the colliders have already been replaced on the clone.
        if (vo == null)
        {
            Plugin.Log.LogError("A-Bomb: the piano has no ValuableObject.");
            return null;
        }
        vo.volumeType = ValuableVolume.Type.Wide;

        var value = ScriptableObject.CreateInstance<Value>();
        value.name = "Valuable Minelio A-Bomb Value";
        // Min and max are taken from both settings, so a reversed pair such as 50000/20000 still
        // gives a 20000–50000 range.
        value.valueMin = Mathf.Min(Settings.NukeValueMin.Value, Settings.NukeValueMax.Value);
        value.valueMax = Mathf.Max(Settings.NukeValueMin.Value, Settings.NukeValueMax.Value);
        vo.valuePreset = value;

        var phys = ScriptableObject.CreateInstance<PhysAttribute>();
        phys.name = "Valuable Minelio A-Bomb Weight";
        float pianoMass = vo.physAttributePreset != null ? vo.physAttributePreset.mass : 0f;
        // The piano's mass, or 10 when it has no preset or a zero mass, multiplied by the weight
        // setting.
        phys.mass = (pianoMass > 0f ? pianoMass : 10f) * Settings.NukeWeightVsPiano.Value;
        vo.physAttributePreset = phys;

        var dur = ScriptableObject.CreateInstance<Durability>();
        dur.name = "Valuable Minelio A-Bomb Durability";
        dur.durability = 100f;
        // Durability is fixed at 100. Fragility is inherited from the piano, or 50 when it has no
        // preset.
        dur.fragility = vo.durabilityPreset != null ? vo.durabilityPreset.fragility : 50f;
        vo.durabilityPreset = dur;

        // The impact sound is borrowed from the first metal valuable found,
        // pitched down; failing that, the piano's stays.
        PhysAudio borrowed = null;
        string borrowedFrom = null;
        // Paths are tried in order, and the first one that loads with an audio preset wins.
        foreach (var path in MetalSoundFrom)
        {
            var src = Resources.Load<GameObject>(path)?.GetComponent<ValuableObject>();
            if (src != null && src.audioPreset != null)
            {
                borrowed = src.audioPreset;
                borrowedFrom = path;
                break;
            }
        }
        if (borrowed != null)
        {
            vo.audioPreset = borrowed;
            // The lower pitch applies only to a borrowed sound; the piano's own sound keeps its
            // pitch.
            vo.audioPresetPitch = 0.75f;
        }
        else
        {
            Plugin.Log.LogWarning("A-Bomb: no metal impact sound found; it keeps the piano's.");
        }

        // Particle colours run from a dark olive grey to a mid grey, both fully opaque.
        var gradient = new Gradient();
        gradient.SetKeys(
            new[] { new GradientColorKey(new Color(0.20f, 0.21f, 0.18f), 0f), new GradientColorKey(new Color(0.45f, 0.45f, 0.43f), 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        vo.particleColors = gradient;

        // The Nuke component gets the model transform, where the model-space points below apply.
        var nuke = go.AddComponent<Nuke>();
        nuke.modelRoot = model;
        Plugin.Log.LogInfo($"{DisplayName}: ${value.valueMin:0}–{value.valueMax:0}, {phys.mass:0.0} kg (piano {pianoMass:0.0}), impact sound from '{borrowedFrom ?? "the piano"}'.");
        return go;
    }

    /// <summary>
    /// The bounds of the enabled meshes under the root, in the root's local space.
    /// </summary>
    internal static Bounds LocalMeshBounds(Transform root)
    {
        // The first corner seeds the bounds. Encapsulating into the default Bounds would wrongly
        // pull the root's origin into the result.
        bool any = false;
        var b = new Bounds();
        var toRoot = root.worldToLocalMatrix;
        foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
        {
            if (mf.sharedMesh == null)
            {
                continue;
            }
            var mr = mf.GetComponent<MeshRenderer>();
            if (mr == null || !mr.enabled)
            {
                continue;
            }
            // Maps mesh-local points to world space and then into the root's local space.
            var m = toRoot * mf.transform.localToWorldMatrix;
            var c = mf.sharedMesh.bounds;
            for (int i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i pick the sign on x, y and z, walking all 8 corners. For
                // example, i = 5 (binary 101) gives (+x, −y, +z).
                var p = c.center + Vector3.Scale(c.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                var q = m.MultiplyPoint3x4(p);
                if (!any) { b = new Bounds(q, Vector3.zero); any = true; } else { b.Encapsulate(q); }
            }
        }
        // With no enabled mesh, the result is a zero-size Bounds at the origin, which Build's 0.3
        // m check catches.
        return b;
    }

    /// <summary>
    /// Logs every transform under the object, inactive ones included, with its component type
    /// names.
    /// </summary>
    internal static void LogComponents(GameObject go, string label, string donor)
    {
        var sb = new System.Text.StringBuilder($"{label}: {donor}'s parts:");
        foreach (var t in go.GetComponentsInChildren<Transform>(true))
        {
            var names = new List<string>();
            foreach (var c in t.GetComponents<Component>())
            {
                // The null check skips components whose script can't be loaded.
                if (c != null && c is not Transform)
                {
                    names.Add(c.GetType().Name);
                }
            }
            sb.Append($"\n  {t.name}: {string.Join(", ", names)}");
        }
        Plugin.Log.LogInfo(sb.ToString());
    }

    /// <summary>
    /// The solid colliders go, and the bomb's boxes take their place, with the
    /// tag, layer and physics material of the original grab collider.
    /// </summary>
    internal static void ReplaceColliders(Transform root, (Vector3 c, Quaternion r, Vector3 s)[] boxes, string label, string donor)
    {
        // Trigger colliders are left untouched; only solid ones are replaced.
        var colliders = new List<Collider>();
        Collider grabCollider = null;
        foreach (var c in root.GetComponentsInChildren<Collider>(true))
        {
            if (!c.isTrigger)
            {
                colliders.Add(c);
            }
        }
        foreach (var c in colliders)
        {
            // The preferred source is a collider that has a PhysGrabObjectCollider and is tagged
            // "Phys Grab Object". Failing that, the first solid collider is used.
            if (c.GetComponent<PhysGrabObjectCollider>() != null && c.CompareTag("Phys Grab Object"))
            {
                grabCollider = c;
                break;
            }
        }
        if (grabCollider == null && colliders.Count > 0)
        {
            grabCollider = colliders[0];
        }
        // With no solid collider at all, the tag falls back to "Phys Grab Object", the layer to
        // the root's, and no physics material is set.
        string tag = grabCollider != null ? grabCollider.tag : "Phys Grab Object";
        int layer = grabCollider != null ? grabCollider.gameObject.layer : root.gameObject.layer;
        var physMat = grabCollider != null ? grabCollider.sharedMaterial : null;
        var sb = new System.Text.StringBuilder($"{label}: {donor}'s colliders (removed):");
        foreach (var c in colliders)
        {
            sb.Append($"\n  '{c.name}' {c.GetType().Name}, tag {c.tag}, layer {LayerMask.LayerToName(c.gameObject.layer)}");
        }
        Plugin.Log.LogInfo(sb.ToString());
        // The game's collider helpers first, then the colliders themselves.
        foreach (var c in colliders)
        {
            var go = c.gameObject;
            // Only components are destroyed; the game objects that held them stay in the
            // hierarchy.
            foreach (var comp in go.GetComponents<PhysGrabObjectBoxCollider>()) Object.DestroyImmediate(comp);
            foreach (var comp in go.GetComponents<PhysGrabObjectCapsuleCollider>()) Object.DestroyImmediate(comp);
            foreach (var comp in go.GetComponents<PhysGrabObjectSphereCollider>()) Object.DestroyImmediate(comp);
            foreach (var comp in go.GetComponents<PhysGrabObjectMeshCollider>()) Object.DestroyImmediate(comp);
        }
        foreach (var c in colliders)
        {
            Object.DestroyImmediate(c);
        }

        for (int i = 0; i < boxes.Length; i++)
        {
            // Each box gets its own child object, numbered from 1, carrying the chosen tag and
            // layer.
            var go = new GameObject($"{label} Collider {i + 1}") { tag = tag, layer = layer };
            var t = go.transform;
            t.SetParent(root, false);
            // The box's centre and rotation go on the child transform, so the BoxCollider itself
            // only needs a size.
            t.localPosition = boxes[i].c;
            t.localRotation = boxes[i].r;
            var col = go.AddComponent<BoxCollider>();
            col.size = boxes[i].s;
            col.sharedMaterial = physMat;
            // Each new box also carries a PhysGrabObjectCollider.
            go.AddComponent<PhysGrabObjectCollider>();
        }
        Plugin.Log.LogInfo($"{label}: {boxes.Length} colliders, tag {tag}, layer {LayerMask.LayerToName(layer)}.");
    }

    /// <summary>
    /// Valuables whose impact sound the bomb borrows, tried in order; if none
    /// is found, the piano's sound stays.
    /// </summary>
    private static readonly string[] MetalSoundFrom =
    {
        "Valuables/03 Medium/Valuable Arctic Propane Tank",
        "Valuables/04 Big/Valuable Arctic Barrel",
        "Valuables/03 Medium/Valuable Arctic Fire Extinguisher",
    };

    /// <summary>
    /// The collider boxes, in model space: centre and size.
    /// </summary>
    private static readonly (Vector3 c, Vector3 s)[] ModelBoxes =
    {
        (U(0.420f, 0.000f, 0.680f), S(1.250f, 0.980f, 0.980f)),
        (U(1.000f, 0.000f, 0.680f), S(0.250f, 0.620f, 0.620f)),
        (U(-0.330f, 0.000f, 0.680f), S(0.200f, 0.620f, 0.620f)),
        (U(-0.550f, 0.000f, 0.680f), S(0.260f, 0.360f, 0.360f)),
        (U(-0.900f, 0.000f, 0.680f), S(0.450f, 1.030f, 1.030f)),
        (U(0.380f, 0.000f, 0.120f), S(1.000f, 0.640f, 0.240f)),
    };

    /// <summary>
    /// Smoke points in model space, converted to root axes by U but not scaled or moved. Code that
    /// uses them has to apply the model transform itself.
    /// </summary>
    internal static readonly Vector3[] SmokePoints =
    {
        U(0.910f, 0.000f, 1.080f),
        U(0.910f, 0.380f, 0.850f),
        U(0.910f, -0.380f, 0.850f),
        U(-0.550f, 0.000f, 0.860f),
        U(0.230f, 0.000f, 1.200f),
    };

    /// <summary>The blast's centre, in model space.</summary>
    internal static readonly Vector3 BlastCentre = U(0.35f, 0.000f, 0.680f);

    /// <summary>
    /// Shared by every Build call and created lazily inside Build.
    /// </summary>
    private static GameObject holder;
}
