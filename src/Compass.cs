/*
 * Builds the two compass valuables by cloning the first small vanilla valuable that loads. Build
 * strips the clone's own behaviours and visuals, attaches the compass meshes and colliders, sets
 * its value, sound, weight and toughness, and adds a Compass component wired to the new needle
 * pivot and emblem holder. The built prefabs sit under one hidden, inactive holder that survives
 * scene loads. On each spawned copy, Compass.Start replaces the built-in emblem with a spawned
 * copy when one can be made. Compass.Update looks for the nearest qualifying target every quarter
 * second, springs a direction toward it or toward a random wander, adds a closeness-scaled
 * sideways shake and turns the needle pivot to match.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace GalsaTia;

internal static class CompassBuilder
{
    /// <summary>
    /// Labels used only as log prefixes; the prefab names passed alongside them are separate
    /// strings.
    /// </summary>
    internal const string EnemyName = "Enemy Compass";
    internal const string ExtractionName = "Extraction Compass";

    // Small vanilla valuables to build the compass from (the first one found is used):
    private static readonly string[] BasePaths =
    {
        "Valuables/02 Small/Valuable Desert Gold Bar",
        "Valuables/02 Small/Valuable Arctic Hdd",
        "Valuables/02 Small/Valuable Arctic Calculator",
        "Valuables/02 Small/Valuable Manor Globe",
    };

    // The manor pocket watch's sound and weight.
    private const string WatchPath = "Valuables/01 Tiny/Valuable Manor Pocket Watch";

    // The power crystal's toughness: its durability preset and fragility multipliers.
    private const string CrystalPath = "Valuables/03 Medium/Valuable Wizard Power Crystal";

    /// <summary>
    /// Width and depth of the frame collider box before CompassScale is applied.
    /// </summary>
    private const float FrameWidth = 0.083f;
    /// <summary>
    /// Unscaled frame height. EmblemHeight scales from it, and it also sets the frame collider's
    /// height and the model centre's height.
    /// </summary>
    internal const float FrameHeight = 0.09f;
    /// <summary>
    /// Dividing EmblemHeight by this gives the built-in emblem's scale factor: a ratio setting of
    /// 0.5 gives EmblemHeight 0.045 and a scale of 1.5.
    /// </summary>
    private const float BuiltInEmblemHeight = 0.03f; // the built-in stand-in's height (kept for its scale)
    /// <summary>
    /// Compass.HideBuiltInEmblem finds the built-in emblem by this exact child name, so the two
    /// must stay equal.
    /// </summary>
    internal const string BuiltInEmblemName = "Emblem (built in)";

    // Scaled emblem height = the compass height × the "emblem vs compass" ratio (live, for tuning).
    internal static float EmblemHeight => FrameHeight * Settings.CompassEmblemVsCompass.Value;

    /// <summary>
    /// Shared parent for both built prefabs, created once and reused. Because it is inactive, the
    /// clones' components don't start running while they sit here as templates.
    /// </summary>
    private static GameObject holder;

    /// <summary>
    /// Both builders read the value range from settings when they are called, and either may return
    /// null when Build fails.
    /// </summary>
    internal static GameObject BuildEnemy() => Build(EnemyName, "Valuable Minelio Enemy Compass",
        Compass.Kind.Enemy, Settings.EnemyCompassValueMin.Value, Settings.EnemyCompassValueMax.Value);

    internal static GameObject BuildExtraction() => Build(ExtractionName, "Valuable Minelio Extraction Compass",
        Compass.Kind.Extraction, Settings.ExtractionCompassValueMin.Value, Settings.ExtractionCompassValueMax.Value);

    // The needle pivots about the dome's centre.
    internal static readonly Vector3 SphereCentre = new(0f, 0.046f, 0f);
    /// <summary>
    /// Unscaled offsets inside the visuals transform, so CompassScale reaches them through that
    /// transform's scale.
    /// </summary>
    internal static readonly Vector3 Top = new(0f, FrameHeight, 0f); // where the emblem sits

    /// <summary>
    /// Returns the finished prefab, or null when no base valuable loads or the frame or needle mesh
    /// is missing. The steps run in this order because the donor's mesh bounds must be read before
    /// new meshes are attached.
    /// </summary>
    private static GameObject Build(string label, string prefabName, Compass.Kind kind, int valueMin, int valueMax)
    {
        GameObject baseVariant = null;
        string basePath = null;
        // Tries BasePaths in order and keeps the first prefab that loads and has a ValuableObject.
        // baseVariant is reset on each miss, so a prefab without one is never used.
        foreach (string candidate in BasePaths)
        {
            baseVariant = Resources.Load<GameObject>(candidate);
            if (baseVariant != null && baseVariant.GetComponent<ValuableObject>() != null) { basePath = candidate; break; }
            baseVariant = null;
        }
        if (baseVariant == null)
        {
            Plugin.Log.LogError($"{label}: no small vanilla valuable found to build it from.");
            return null;
        }

        // The frame and needle meshes are required; the glass and emblem are optional.
        MeshLibrary.Model frame = MeshLibrary.Get("compass.mesh", "Compass_Frame");
        MeshLibrary.Model glass = MeshLibrary.Get("compass.mesh", "Compass_Glass");
        MeshLibrary.Model needleModel = MeshLibrary.Get("compass.mesh", "Compass_Needle");
        MeshLibrary.Model emblemModel = MeshLibrary.Get("compass.mesh",
            kind == Compass.Kind.Enemy ? "Compass_EmblemEnemy" : "Compass_EmblemExtraction");
        // Only the frame and needle are required: a missing glass is simply not attached, and a
        // missing emblem leaves the holder empty. This check runs before any object is created, so
        // a failed build leaves nothing behind.
        if (frame == null || needleModel == null) return null;

        if (holder == null)
        {
            holder = new GameObject("GalsaTia.CompassHolder");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            holder.hideFlags = HideFlags.HideAndDontSave;
        }

        // Cloning under the inactive holder keeps the copy inactive too.
        GameObject root = Object.Instantiate(baseVariant, holder.transform);
        root.name = prefabName;
        Transform rt = root.transform;

        // Measured on the donor's meshes alone, before the compass parts exist. The visuals are
        // centred on this box horizontally and rest on its bottom.
        Bounds original = NukeBuilder.LocalMeshBounds(rt);
        string donor = "'" + basePath + "'";
        NukeBuilder.LogComponents(root, label, donor);

        // 1. Strip the copied valuable's own behaviours and traps (keep its discover and map components).
        foreach (MonoBehaviour c in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // ValuableObject is always kept, because the value, sound and toughness below are
            // written onto it.
            if (c == null || c is ValuableObject) continue;
            string type = c.GetType().Name;
            // Types whose names start with ValuableDiscover are kept, as are MapValuable and
            // NotValuableObject, which would otherwise match the "Valuable" rule. Any other type
            // whose name contains "Valuable" is removed, along with traps and musical logic.
            bool keep = type.StartsWith("ValuableDiscover") || type == "MapValuable" || type == "NotValuableObject";
            if (c is Trap || (type.Contains("Valuable") && !keep) || c is MusicalValuableLogic)
            {
                Plugin.Log.LogInfo($"{label}: removed {type}.");
                // The component array was captured before this loop, so destroying entries inside
                // it doesn't disturb the iteration.
                Object.DestroyImmediate(c);
            }
        }
        foreach (ParticleSystem p in root.GetComponentsInChildren<ParticleSystem>(true)) p.gameObject.SetActive(false);
        foreach (Light l in root.GetComponentsInChildren<Light>(true)) l.enabled = false;
        foreach (AudioSource a in root.GetComponentsInChildren<AudioSource>(true)) a.enabled = false;

        Material material = null;
        // Takes the first MeshRenderer's shared material for the new meshes and hides every donor
        // renderer. If no renderer has a material, this stays null and the log reports none.
        foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
        {
            if (material == null && r is MeshRenderer && r.sharedMaterial != null) material = r.sharedMaterial;
            r.enabled = false;
        }

        // 2. The new meshes, centred in the original footprint and resting on its bottom:
        float s = Settings.CompassScale.Value;
        // CompassScale sits on this transform, so the frame, glass, pivot and emblem all scale
        // together.
        Transform visuals = new GameObject("Compass Model").transform;
        visuals.SetParent(rt, false);
        // Each new part copies the root's layer so it renders and collides like the donor did.
        visuals.gameObject.layer = root.layer;
        visuals.localPosition = new Vector3(original.center.x, original.min.y, original.center.z);
        visuals.localScale = Vector3.one * s;

        MeshLibrary.Attach(frame, visuals, "Compass Frame", material).layer = root.layer;
        if (glass != null) MeshLibrary.Attach(glass, visuals, "Compass Glass", material).layer = root.layer;

        // The needle, pivoting about the dome's centre.
        Transform pivot = new GameObject("Needle Pivot").transform;
        pivot.SetParent(visuals, false);
        // The needle mesh is attached under this pivot, so Compass.Update swings it about
        // SphereCentre by rotating the pivot.
        pivot.localPosition = SphereCentre;
        pivot.gameObject.layer = root.layer;
        MeshLibrary.Attach(needleModel, pivot, "Needle", material).layer = root.layer;

        // A small red light at the needle's tip.
        GameObject tip = new GameObject("Needle Tip Glow");
        tip.transform.SetParent(pivot, false);
        // The glow sits on the pivot's local −Z. Update aims that side at the target through
        // LookRotation(-visual), so the glow marks the leading tip.
        tip.transform.localPosition = new Vector3(0f, 0f, -0.024f);
        tip.layer = root.layer;
        Light tipLight = tip.AddComponent<Light>();
        tipLight.type = LightType.Point;
        tipLight.color = new Color(1f, 0.08f, 0.05f);
        // A light's range isn't scaled by its transform, so CompassScale is multiplied in here by
        // hand.
        tipLight.range = 0.05f * s;
        tipLight.intensity = 1.5f;
        tipLight.shadows = LightShadows.None;

        // The emblem holder (the runtime copy is spawned in Compass.Start):
        Transform emblem = new GameObject("Emblem").transform;
        emblem.SetParent(visuals, false);
        emblem.localPosition = Top;
        emblem.gameObject.layer = root.layer;
        // When the emblem mesh is missing the holder stays empty, and Compass.Start may still
        // spawn a copy into it.
        if (emblemModel != null)
        {
            GameObject fallback = MeshLibrary.Attach(emblemModel, emblem, BuiltInEmblemName, material);
            fallback.layer = root.layer;
            // The built-in emblem's own size (live-tunable):
            fallback.transform.localScale = Vector3.one * (EmblemHeight / BuiltInEmblemHeight);
        }

        // 3. Colliders: a box around the frame and one around the emblem.
        Vector3 modelBase = visuals.localPosition;
        // Both boxes are given in root-local space, so they are multiplied by s explicitly. The
        // frame box is centred 0.045 × s up from the base; the emblem box is centred half an
        // emblem above Top and is 0.6 of its height wide. With scale 1 and ratio 0.5, the emblem
        // box is 0.027 × 0.045 × 0.027, centred 0.1125 above the base.
        NukeBuilder.ReplaceColliders(rt, new (Vector3, Quaternion, Vector3)[]
        {
            (modelBase + new Vector3(0f, 0.045f, 0f) * s, Quaternion.identity, new Vector3(FrameWidth, FrameHeight, FrameWidth) * s),
            (modelBase + (Top + Vector3.up * EmblemHeight / 2f) * s, Quaternion.identity, new Vector3(EmblemHeight * 0.6f, EmblemHeight, EmblemHeight * 0.6f) * s),
        }, label, donor);

        // 4. The valuable: its volume type and its own value preset.
        ValuableObject valuable = root.GetComponent<ValuableObject>();
        valuable.volumeType = ValuableVolume.Type.Medium;
        Value preset = ScriptableObject.CreateInstance<Value>();
        preset.name = prefabName + " Value";
        // Min and Max keep the range valid if the settings are entered backwards: 5000 and 3000
        // become 3000–5000.
        preset.valueMin = Mathf.Min(valueMin, valueMax);
        preset.valueMax = Mathf.Max(valueMin, valueMax);
        valuable.valuePreset = preset;

        GameObject watchPrefab = Resources.Load<GameObject>(WatchPath);
        ValuableObject donorValuable = watchPrefab != null ? watchPrefab.GetComponent<ValuableObject>() : null;
        if (donorValuable != null)
        {
            // The pitch is copied only together with the audio preset, never on its own.
            if (donorValuable.audioPreset != null)
            {
                valuable.audioPreset = donorValuable.audioPreset;
                valuable.audioPresetPitch = donorValuable.audioPresetPitch;
            }
            if (donorValuable.physAttributePreset != null)
            {
                // A new PhysAttribute is created rather than editing the watch's shared asset, so
                // the pocket watch itself is unchanged. The compass gets six times the watch's
                // mass.
                PhysAttribute weight = ScriptableObject.CreateInstance<PhysAttribute>();
                weight.name = prefabName + " Weight";
                weight.mass = donorValuable.physAttributePreset.mass * 6f;
                valuable.physAttributePreset = weight;
            }
        }
        else Plugin.Log.LogWarning($"{label}: the pocket watch wasn't found; it keeps {donor}'s sound and weight.");

        // Toughness: take the power crystal's durability preset and fragility multipliers.
        PhysGrabObjectImpactDetector impact = root.GetComponentInChildren<PhysGrabObjectImpactDetector>(true);
        GameObject crystalPrefab = Resources.Load<GameObject>(CrystalPath);
        ValuableObject crystal = crystalPrefab != null ? crystalPrefab.GetComponent<ValuableObject>() : null;
        PhysGrabObjectImpactDetector crystalImpact = crystalPrefab != null ? crystalPrefab.GetComponentInChildren<PhysGrabObjectImpactDetector>(true) : null;
        // The crystal's durability preset is assigned by reference and only read here.
        if (crystal != null && crystal.durabilityPreset != null)
            valuable.durabilityPreset = crystal.durabilityPreset;
        else
            Plugin.Log.LogWarning($"{label}: the power crystal wasn't found; it keeps {donor}'s toughness.");
        // destroyDisable and slidingDisable are set false whenever a detector exists, even if the
        // crystal's multipliers weren't found.
        if (impact != null)
        {
            if (crystalImpact != null)
            {
                impact.fragilityMultiplier = crystalImpact.fragilityMultiplier;
                impact.impactFragilityMultiplier = crystalImpact.impactFragilityMultiplier;
            }
            impact.destroyDisable = false;
            impact.slidingDisable = false;
        }
        // A value of −1 in this log marks a missing preset or a missing detector.
        Plugin.Log.LogInfo($"{label}: toughness from the power crystal: fragility {(valuable.durabilityPreset != null ? valuable.durabilityPreset.fragility : -1):0.#}, " +
            $"durability {(valuable.durabilityPreset != null ? valuable.durabilityPreset.durability : -1):0.#}, multipliers " +
            $"{(impact != null ? impact.fragilityMultiplier : -1):0.##} / {(impact != null ? impact.impactFragilityMultiplier : -1):0.##}.");

        // Particle colours for its bursts:
        Gradient burst = new Gradient();
        // The particle colours run from a gold tone to near-white and stay fully opaque
        // throughout.
        burst.SetKeys(new[] { new GradientColorKey(new Color(0.85f, 0.65f, 0.3f), 0f),
                              new GradientColorKey(new Color(0.95f, 0.92f, 0.85f), 1f) },
                      new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        valuable.particleColors = burst;

        // These public fields are serialized, so every spawned copy receives the same needle,
        // emblem and kind.
        Compass brain = root.AddComponent<Compass>();
        brain.kind = kind;
        brain.needle = pivot;
        brain.emblem = emblem;
        // Centre of the full model height. At scale 1 with ratio 0.5, this is (0.09 + 0.045) / 2 =
        // 0.0675 above the base.
        brain.modelCentre = visuals.localPosition + Vector3.up * (FrameHeight + EmblemHeight) * 0.5f * s;

        // The height is reported in centimetres: 13.5 cm at scale 1 with ratio 0.5.
        Plugin.Log.LogInfo($"{label}: built from {donor}, {(FrameHeight + EmblemHeight) * s * 100f:0} cm tall, " +
            $"volume {valuable.volumeType}, ${preset.valueMin:0}–{preset.valueMax:0}, " +
            $"material '{(material != null ? material.name : "none")}'.");
        return root;
    }
}

/// <summary>
/// Needs needle and emblem set as CompassBuilder.Build sets them. Start picks a random initial
/// direction and the emblem, and Update drives the needle every frame.
/// </summary>
public class Compass : MonoBehaviour
{
    public enum Kind { Enemy, Extraction }

    public Kind kind;
    public Transform needle; // the pivot that points to targets
    public Transform emblem; // the emblem holder; its copy is spawned at runtime
    public Vector3 modelCentre;

    private const float SearchInterval = 0.25f; // how often to look for the nearest target
    private const float Stiffness = 45f;        // needle spring stiffness
    /// <summary>
    /// With Stiffness 45, the damping ratio is 6 / (2√45) ≈ 0.45, so the needle overshoots a little
    /// and then settles.
    /// </summary>
    private const float Damping = 6f;

    /// <summary>
    /// pointing is the needle's smoothed unit direction in world space, and velocity is its rate of
    /// change per second.
    /// </summary>
    private Vector3 pointing;
    private Vector3 velocity;
    private Vector3 wanderTarget;
    /// <summary>
    /// Both hold Time.time deadlines. They start at zero, so the first Update searches at once.
    /// </summary>
    private float nextSearch, nextWander;
    /// <summary>
    /// Phase into the Perlin noise; it advances faster as the target gets closer.
    /// </summary>
    private float shakeTime;
    private bool hasTarget;
    private Vector3 target;
    private bool emblemDone;

    /// <summary>
    /// Non-public game fields read by reflection. A lookup that finds nothing is null, and the
    /// search then skips that check instead of failing.
    /// </summary>
    private static readonly FieldInfo SpawnedField = AccessTools.Field(typeof(EnemyParent), "Spawned");
    private static readonly FieldInfo ParentEnemyField = AccessTools.Field(typeof(EnemyParent), "Enemy");
    private static readonly FieldInfo HealthField = AccessTools.Field(typeof(Enemy), "Health");
    private static readonly FieldInfo DeadField = AccessTools.Field(typeof(EnemyHealth), "dead");
    private static readonly FieldInfo StateField = AccessTools.Field(typeof(ExtractionPoint), "currentState");
    internal static readonly FieldInfo ShopField = AccessTools.Field(typeof(ExtractionPoint), "isShop");

    private void Start()
    {
        // A random starting direction makes each compass begin its wander differently.
        pointing = Random.onUnitSphere;
        wanderTarget = pointing;
        // The emblem copy: the little Robe for enemies, the extraction screen for extraction.
        if (emblem != null && !emblemDone)
        {
            emblemDone = true;
            if (kind == Kind.Enemy)
            {
                try
                {
                    // When Spawn returns null or throws, the built-in emblem stays visible; a
                    // throw is also logged.
                    GameObject robe = RobeMini.Spawn(emblem, CompassBuilder.EmblemHeight, Settings.CompassRobeYaw.Value);
                    if (robe != null)
                        HideBuiltInEmblem(); // the built-in emblem stays only if the copy can't be made
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogWarning($"Enemy Compass: the little Robe failed: {e}");
                }
            }
            else
            {
                try
                {
                    if (ExtractionMini.Spawn(emblem, CompassBuilder.EmblemHeight) != null) HideBuiltInEmblem();
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogWarning($"Extraction Compass: copying the extraction screen failed: {e}");
                }
            }
        }
    }

    private void HideBuiltInEmblem()
    {
        Transform fallback = emblem != null ? emblem.Find(CompassBuilder.BuiltInEmblemName) : null;
        if (fallback != null) fallback.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Without a needle pivot every later step would fail, so the update stops here.
        if (needle == null) return;

        // Find the nearest target now and then (also catches a target that died):
        if (Time.time >= nextSearch)
        {
            // Between searches the cached target position is reused. A moving enemy is therefore
            // tracked in quarter-second steps, and a dead one is dropped within a quarter second.
            nextSearch = Time.time + SearchInterval;
            hasTarget = kind == Kind.Enemy
                ? NearestEnemy(needle.position, out target)
                : NearestExtraction(needle.position, out target);
        }

        // The direction it "wants" to point: to the nearest target, or a random wander.
        Vector3 toTarget = hasTarget ? target - needle.position : Vector3.zero;
        Vector3 desired;
        // A target at the needle's own position (squared distance at most 1e-6) has no usable
        // direction, so the needle falls through to wandering.
        if (hasTarget && toTarget.sqrMagnitude > 0.000001f) desired = toTarget.normalized;
        else
        {
            if (Time.time >= nextWander)
            {
                // A new random heading every 0.35–1.4 s makes the idle needle wander between
                // directions.
                nextWander = Time.time + Random.Range(0.35f, 1.4f);
                wanderTarget = Random.onUnitSphere;
            }
            desired = wanderTarget;
        }
        desired.Normalize();

        // Spring towards that direction (the time step is capped so it stays stable):
        float dt = Mathf.Min(Time.deltaTime, 0.05f);
        // A damped spring on the direction vector: acceleration is 45 × (desired − pointing) − 6 ×
        // velocity, integrated with dt capped at 0.05 s. The cap keeps a long frame, such as 0.2
        // s, from throwing the spring into a runaway.
        velocity += ((desired - pointing) * Stiffness - velocity * Damping) * dt;
        pointing += velocity * dt;
        // If a step lands near zero, normalizing would not give a usable direction, so pointing
        // snaps to desired.
        if (pointing.sqrMagnitude < 1e-6f) pointing = desired;
        pointing.Normalize();

        // Add a shake (more as it gets close to the target). It's sideways-only and small,
        // so the long axis stays mostly lined up with the target:
        Vector3 visual = pointing;
        if (hasTarget)
        {
            // far is forced to be at least 0.1 above the near setting, so the divisor below stays
            // positive.
            float far = Mathf.Max(Settings.CompassShakeFar.Value, Settings.CompassShakeNear.Value + 0.1f);
            float distance = toTarget.magnitude;
            float nearCut = Settings.CompassShakeNear.Value;
            // closeness is 0 at or beyond far and 1 at or inside nearCut. For example, far 10,
            // near 2 and distance 6 give (10 − 6) / 8 = 0.5.
            float closeness = Mathf.Clamp01((far - distance) / (far - nearCut));
            if (closeness > 0f)
            {
                // The noise speed rises from 4 to 22 per second with closeness. It uses the raw
                // deltaTime, not the capped dt.
                shakeTime += Time.deltaTime * Mathf.Lerp(4f, 22f, closeness);
                // Tan turns the angle setting into a sideways offset for a unit vector. Squaring
                // closeness eases the shake in, so closeness 0.5 gives a quarter of the full
                // amount.
                float maxAngle = Mathf.Tan(Settings.CompassShakeMax.Value * Mathf.Deg2Rad) * closeness * closeness; // ease
                Vector3 noise = new Vector3(
                    Mathf.PerlinNoise(shakeTime, 0.1f),
                    Mathf.PerlinNoise(shakeTime, 3.7f),
                    Mathf.PerlinNoise(shakeTime, 7.3f)) * 2f - Vector3.one;
                // Removing the noise component along pointing leaves only sideways deviation, so
                // the shake bends the needle without tilting it toward or away from the target.
                Vector3 sideways = Vector3.ProjectOnPlane(noise, pointing);
                visual = (pointing + sideways * maxAngle).normalized;
            }
        }

        // The needle looks opposite the travel direction; "up" falls back to the parent's forward near the poles:
        Vector3 up = Mathf.Abs(Vector3.Dot(visual, Vector3.up)) > 0.98f ? needle.parent.forward : Vector3.up;
        // The direction is negated because the needle's tip lies on its local −Z, where the tip
        // glow sits.
        needle.rotation = Quaternion.LookRotation(-visual, up);
    }

    /// <summary>
    /// Returns true with the centre of the closest qualifying enemy. Returns false when the
    /// director or its list is missing, or when no enemy qualifies.
    /// </summary>
    private static bool NearestEnemy(Vector3 from, out Vector3 best)
    {
        best = default;
        EnemyDirector director = EnemyDirector.instance;
        if (director == null || director.enemiesSpawned == null) return false;

        float bestSqr = float.MaxValue;
        foreach (EnemyParent holder in director.enemiesSpawned)
        {
            if (holder == null) continue;
            // Skips holders whose Spawned flag is false; if that field wasn't found, the check is
            // skipped.
            if (SpawnedField != null && !(bool)SpawnedField.GetValue(holder)) continue;
            // Uses the parent's Enemy field when it yields one, and otherwise the first Enemy
            // among its children.
            Enemy enemy = (ParentEnemyField != null ? ParentEnemyField.GetValue(holder) as Enemy : null)
                ?? holder.GetComponentInChildren<Enemy>();
            if (enemy == null) continue;
            // Skip inactive enemies.
            if (!enemy.gameObject.activeInHierarchy) continue;
            EnemyHealth health = HealthField != null ? HealthField.GetValue(enemy) as EnemyHealth : null;
            // An enemy whose health component can't be read is treated as alive.
            if (health != null && DeadField != null && (bool)DeadField.GetValue(health)) continue;

            // CenterTransform, when it is set, gives the body's centre rather than the root
            // position.
            Vector3 position = enemy.CenterTransform != null ? enemy.CenterTransform.position : enemy.transform.position;
            float sqr = (position - from).sqrMagnitude;
            if (sqr < bestSqr) { bestSqr = sqr; best = position; }
        }
        // bestSqr stays at MaxValue only when nothing qualified.
        return bestSqr < float.MaxValue;
    }

    /// <summary>
    /// A static cache shared by every extraction compass. pointsAt starts at −10, so the first call
    /// always rescans.
    /// </summary>
    private static ExtractionPoint[] points = new ExtractionPoint[0];
    private static float pointsAt = -10f;

    private static bool NearestExtraction(Vector3 from, out Vector3 best)
    {
        best = default;
        // Rescans the scene at most every 3 s. Points destroyed since the last scan show up as
        // null and are skipped, and new points appear within 3 s.
        if (Time.time - pointsAt > 3f)
        {
            pointsAt = Time.time;
            points = Object.FindObjectsByType<ExtractionPoint>(FindObjectsSortMode.None);
        }

        float bestSqr = float.MaxValue;
        foreach (ExtractionPoint point in points)
        {
            if (point == null || !point.gameObject.activeInHierarchy) continue;
            if (ShopField != null && (bool)ShopField.GetValue(point)) continue; // the shop isn't an extraction to find
            // Ignore completed ones
            if (StateField != null && StateField.GetValue(point)?.ToString() == "Complete") continue;

            Vector3 position = point.transform.position;
            float sqr = (position - from).sqrMagnitude;
            if (sqr < bestSqr) { bestSqr = sqr; best = position; }
        }
        return bestSqr < float.MaxValue;
    }
}
