/*
 * Plays the A-Bomb's explosion: fireballs through one lazily made ParticleScriptExplosion that
 * borrows the explosive grenade's preset, the explosion sound, a point light that FadeLight dims
 * and removes, and a screen overlay from NukeFlash. NukeBlast works out how many rooms lie between
 * the blast and the main camera. Set against the kill and flash room settings, that count picks
 * the flash kind. A failure in the fireballs or the flash is logged as a warning and does not stop
 * the rest.
 */
using HarmonyLib;
using UnityEngine;

namespace GalsaTia;

/// <summary>
/// The explosion: fireballs through ParticleScriptExplosion with the explosive
/// grenade's preset, a fading light, and the screen flash.
/// </summary>
internal static class NukeFx
{
    /// <summary>
    /// Cached for the session, on a holder kept across scene loads.
    /// </summary>
    private static ParticleScriptExplosion effects;

    /// <summary>
    /// Without the grenade, the component is still created and cached with no preset. Later calls
    /// then return it without retrying, and Explode skips the fireballs.
    /// </summary>
    private static ParticleScriptExplosion Effects()
    {
        if (effects != null)
        {
            return effects;
        }
        var holder = new GameObject("GalsaTia.Explosions");
        Object.DontDestroyOnLoad(holder);
        holder.hideFlags = HideFlags.HideAndDontSave;
        var grenade = Resources.Load<GameObject>("Items/Item Grenade Explosive");
        var template = grenade != null ? grenade.GetComponentInChildren<ParticleScriptExplosion>(true) : null;
        effects = holder.AddComponent<ParticleScriptExplosion>();
        if (template != null)
        {
            effects.explosionPreset = template.explosionPreset;
        }
        else
        {
            Plugin.Log.LogWarning("A-Bomb: explosive grenade not found; the explosion will have no fireball.");
        }
        return effects;
    }

    /// <summary>
    /// Null when no preset could be borrowed.
    /// </summary>
    internal static Sound SoundTemplate() => Effects().explosionPreset != null ? Effects().explosionPreset.explosionSoundBig : null;

    private static Texture2D softDot;

    /// <summary>
    /// A white disc that fades to nothing at its edge, built rather than
    /// loaded, so the pack needs no art asset.
    /// </summary>
    internal static Texture2D SoftDot()
    {
        if (softDot != null)
        {
            return softDot;
        }
        // No mipmaps, and clamped so the disc's transparent border doesn't wrap.
        var t = new Texture2D(128, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "HVP Soft Dot" };
        softDot = t;
        var px = new Color32[128 * 128];
        for (int y = 0; y < 128; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                // Each pixel centre is mapped to −1..1 and alpha falls with the square of (1 − r).
                // A centre pixel (r ≈ 0.011) gets alpha 249, r = 0.5 gets 63, and from r = 1
                // outward, corners included, alpha is 0.
                float dx = (x + 0.5f) / 128f * 2f - 1f, dy = (y + 0.5f) / 128f * 2f - 1f;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                float a = Mathf.Clamp01(1f - r);
                px[y * 128 + x] = new Color32(255, 255, 255, (byte)(a * a * 255));
            }
        }
        softDot.SetPixels32(px);
        // Uploads the pixels without updating mipmaps and drops the CPU-side copy, so the texture
        // can't be read or edited afterwards.
        softDot.Apply(false, true);
        return softDot;
    }

    internal static void Explode(Vector3 centre)
    {
        try
        {
            var fx = Effects();
            if (fx.explosionPreset != null)
            {
                // Centre fireball and a ring of six smaller ones around it.
                fx.Spawn(centre, 3f, 0, 0, 0f, true, true, 6f, 60f);
                for (int i = 0; i < 6; i++)
                {
                    // Six fireballs 60° apart on a 1.6 m ring. Odd ones sit higher: 0.7 × 1.6 =
                    // 1.12 m up instead of 0.3 × 1.6 = 0.48 m.
                    float a = i * Mathf.PI / 3f;
                    var offset = new Vector3(Mathf.Cos(a), 0.3f + 0.4f * (i % 2), Mathf.Sin(a)) * 1.6f;
                    fx.Spawn(centre + offset, 1.6f, 0, 0, 0f, true, true, 0f, 0f);
                }
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"A-Bomb: explosion effect failed: {ex}");
        }
        // Sound and light follow even when the fireballs failed.
        NukeSounds.PlayExplosion(centre);
        var lightGo = new GameObject("A-Bomb Light") { transform = { position = centre + Vector3.up * 0.5f } };
        var light = lightGo.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = new Color(1f, 0.97f, 0.9f);
        light.range = 60f;
        light.intensity = 40f;
        // The light lasts 1.8 s before FadeLight destroys it.
        lightGo.AddComponent<FadeLight>().seconds = 1.8f;

        // The flash: how many rooms lie between the blast and this player's
        // camera decides whether it blinds, shows a glare, or nothing.
        try
        {
            var cam = Camera.main;
            if (cam == null)
            {
                // With no main camera there is no flash; sound and light have already been made.
                return;
            }
            int kill = Settings.NukeKillRooms.Value;
            // The flash radius is raised to at least the kill radius. For example, kill 3 and
            // flash 2 give flash 3, so any room close enough to blind is also searched.
            int flash = Mathf.Max(kill, Settings.NukeFlashRooms.Value);
            var map = NukeBlast.BuildMap();
            var dist = NukeBlast.Distances(map, NukeBlast.BlastRooms(centre), flash);
            var rooms = NukeBlast.RoomsAt(cam.transform.position, NukeBlast.Margin);
            // When the camera is in no room, the local player's own room check is used instead.
            if (rooms.Count == 0 && PlayerAvatar.instance != null)
            {
                rooms = NukeBlast.RoomsOf(PlayerAvatar.instance.RoomVolumeCheck, PlayerAvatar.instance.transform.position);
            }
            // int.MaxValue stands for a camera out of reach, as the log line below shows.
            int steps = NukeBlast.StepsTo(dist, rooms);
            // A camera within the minimum kill radius is blinded whatever the rooms say.
            float minKill = Settings.NukeMinKillRadius.Value;
            bool nearBlast = minKill > 0f && (cam.transform.position - centre).sqrMagnitude <= minKill * minKill;
            // Example with kill 1 and flash 3: 0–1 rooms away is Blinding, 2–3 is Directional, and
            // anything further is None.
            var kind = steps <= kill || nearBlast ? NukeFlash.Kind.Blinding : steps <= flash ? NukeFlash.Kind.Directional : NukeFlash.Kind.None;
            if (Settings.NukeDebugLog.Value)
            {
                Plugin.Log.LogInfo($"A-Bomb: this player's camera is {(steps == int.MaxValue ? "out of reach" : steps + " room(s) away")}: {kind} flash.");
            }
            if (kind != NukeFlash.Kind.None)
            {
                NukeFlash.Show(kind, centre);
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"A-Bomb: flash failed: {ex}");
        }
    }
}

internal class FadeLight : MonoBehaviour
{
    /// <summary>
    /// Set right after AddComponent, before Start runs.
    /// </summary>
    public float seconds = 1f;
    private Light l;
    private float start, t0;

    private void Start()
    {
        l = GetComponent<Light>();
        // Start captures the intensity as it is when the light first updates, so fading starts
        // from the value set in Explode.
        start = l.intensity;
        t0 = Time.time;
    }

    private void Update()
    {
        float t = (Time.time - t0) / seconds;
        if (t >= 1f)
        {
            Object.Destroy(gameObject);
            return;
        }
        // Quadratic falloff: halfway through, intensity is a quarter, so 40 becomes 10.
        l.intensity = start * (1f - t) * (1f - t);
    }
}

/// <summary>
/// The white flash, drawn over the screen. Blinding: a full white wash that
/// holds, then fades. Directional: a faint wash and a glare disc placed at the
/// blast's point on screen, or at the screen edge towards it.
/// </summary>
internal class NukeFlash : MonoBehaviour
{
    internal enum Kind { None, Directional, Blinding }

    /// <summary>
    /// Durations in seconds.
    /// </summary>
    private const float BlindHold = 1.2f, BlindFade = 3.5f;
    private const float GlareRise = 0.08f, GlareFade = 2.6f;

    private Kind kind;
    private Vector3 centre;
    private float t0;
    private UnityEngine.UI.RawImage wash, glare;
    private RectTransform glareRect;

    internal static void Show(Kind kind, Vector3 centre)
    {
        var canvasGo = new GameObject("A-Bomb Flash");
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order puts this overlay above overlay canvases with a lower order.
        canvas.sortingOrder = 32000;
        var flash = canvasGo.AddComponent<NukeFlash>();
        flash.kind = kind;
        flash.centre = centre;
        // Unscaled time, so a paused or slowed time scale doesn't freeze the flash.
        flash.t0 = Time.unscaledTime;
        flash.wash = MakeImage(canvasGo.transform, "Wash", null);
        var rt = flash.wash.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // Anchors and zero offsets stretch the wash over the whole screen.
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        if (kind == Kind.Directional)
        {
            flash.glare = MakeImage(canvasGo.transform, "Glare", NukeFx.SoftDot());
            flash.glareRect = flash.glare.rectTransform;
            // Anchored at the bottom-left corner, so anchoredPosition is in screen pixels,
            // matching what ScreenPoint returns.
            flash.glareRect.anchorMin = flash.glareRect.anchorMax = Vector2.zero;
        }
        // Applied at once, so the first frame already has the right alpha instead of the
        // transparent start from MakeImage.
        flash.Apply();
    }

    private static UnityEngine.UI.RawImage MakeImage(Transform parent, string name, Texture tex)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var img = go.AddComponent<UnityEngine.UI.RawImage>();
        img.texture = tex;
        img.raycastTarget = false;
        // Starts fully transparent; Apply sets the real alpha.
        img.color = new Color(1f, 1f, 1f, 0f);
        return img;
    }

    private void Update() => Apply();

    private void Apply()
    {
        float age = Time.unscaledTime - t0;
        if (kind == Kind.Blinding)
        {
            // Full white for 1.2 s, then a smoothstep fade over 3.5 s, after which the object is
            // destroyed. At age 2.95 s, (2.95 − 1.2) / 3.5 = 0.5, which gives alpha 0.5.
            float a = age < BlindHold ? 1f : 1f - Mathf.SmoothStep(0f, 1f, (age - BlindHold) / BlindFade);
            wash.color = new Color(1f, 1f, 0.97f, a);
            if (age > BlindHold + BlindFade)
            {
                Object.Destroy(gameObject);
            }
            return;
        }
        // A linear rise over 0.08 s, then a 2.6 s smoothstep fade. The wash stays at 35% of the
        // glare's strength.
        float g = age < GlareRise ? age / GlareRise : 1f - Mathf.SmoothStep(0f, 1f, (age - GlareRise) / GlareFade);
        wash.color = new Color(1f, 1f, 0.95f, 0.35f * g);
        glare.color = new Color(1f, 0.98f, 0.92f, g);
        // Recomputed every frame from the screen height, so the disc, 1.6 times the screen height
        // across, follows resolution changes.
        float size = Screen.height * 1.6f;
        glareRect.sizeDelta = new Vector2(size, size);
        // Moved every frame, so the glare tracks the camera as it turns.
        glareRect.anchoredPosition = ScreenPoint();
        if (age > GlareRise + GlareFade)
        {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// The blast's point on screen when it is in front of the camera and on
    /// screen; otherwise the point on the screen edge in its direction.
    /// </summary>
    private Vector2 ScreenPoint()
    {
        var mid = new Vector2(Screen.width, Screen.height) * 0.5f;
        var cam = Camera.main;
        if (cam == null)
        {
            return mid;
        }
        var local = cam.transform.InverseTransformPoint(centre);
        var sp = cam.WorldToScreenPoint(centre);
        // The z test keeps points behind the camera out, since WorldToScreenPoint also returns an
        // x,y for them.
        if (local.z > 0.1f && sp.x >= 0f && sp.x <= Screen.width && sp.y >= 0f && sp.y <= Screen.height)
        {
            return sp;
        }
        // Off screen, the camera-space x,y give the direction to the blast. A point straight ahead
        // or behind has no direction, so the glare goes to the bottom edge.
        var dir = new Vector2(local.x, local.y);
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = Vector2.down;
        }
        dir.Normalize();
        // Distance from the centre to the nearest screen edge along the direction.
        float t = Mathf.Min(
            Mathf.Abs(mid.x / (Mathf.Abs(dir.x) > 1e-4f ? dir.x : 1e-4f)),
            Mathf.Abs(mid.y / (Mathf.Abs(dir.y) > 1e-4f ? dir.y : 1e-4f)));
        // Example: a 1920×1080 screen with dir (0.6, 0.8) gives 960/0.6 = 1600 and 540/0.8 = 675,
        // so t = 675 and the point is (1365, 1080), on the top edge.
        return mid + dir * t;
    }
}
