using UnityEngine;

namespace GalsaTia;

// Smoke that leaks out of the bomb until it blows. Instead of one particle system, it puts
// small emitters on the model's smoke points. They're children of the model, so the smoke
// stays on the bomb even when it rolls; once the bomb has blown up, Detach sets the
// still-living puffs free in the air and lets them finish on their own.
internal class NukeSmoke : MonoBehaviour
{
    private ParticleSystem[] systems;
    private float t0, fuse;
    private static Material material;

    internal static NukeSmoke Attach(Transform modelRoot, float fuseSeconds)
    {
        var go = new GameObject("A-Bomb Smoke");
        go.transform.SetParent(modelRoot, false);
        var smoke = go.AddComponent<NukeSmoke>();
        // Keeps the divisor in Update above zero; a zero or negative fuse would otherwise give an
        // infinite or negative ramp factor.
        smoke.fuse = Mathf.Max(0.1f, fuseSeconds);
        smoke.t0 = Time.time;

        // The material is static and shared by every bomb's emitters, so it is built only once per
        // session.
        if (material == null)
        {
            material = new Material(Shader.Find("Sprites/Default")) { name = "HVP Smoke" };
            material.mainTexture = NukeFx.SoftDot();
        }

        // Uses only the x scale, so a non-uniform scale on the model would size the emitter
        // spheres by x alone.
        float scale = modelRoot.lossyScale.x;
        smoke.systems = new ParticleSystem[NukeBuilder.SmokePoints.Length];
        for (int i = 0; i < smoke.systems.Length; i++)
            smoke.systems[i] = Emitter(go.transform, NukeBuilder.SmokePoints[i], scale);

        // Sets the starting rate and speed at once, so the first frame doesn't run on the particle
        // system's defaults.
        smoke.Ramp(0f);
        return smoke;
    }

    private static ParticleSystem Emitter(Transform parent, Vector3 localPoint, float scale)
    {
        var go = new GameObject("Smoke Emitter");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPoint;
        var p = go.AddComponent<ParticleSystem>();
        // Clears the particle system, so the emitters only start after the settings below have
        // been applied by the Play call at the end.
        p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = p.main;
        main.duration = 5f;
        main.loop = true;
        // World space lets puffs that have already been emitted stay behind as the bomb moves, and
        // keeps them in place after Detach.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.scalingMode = ParticleSystemScalingMode.Shape; // unscaled bomb → unscaled smoke
        main.startLifetime = new ParticleSystem.MinMaxCurve(2.2f, 3.4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.32f);
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, 2f * Mathf.PI);
        main.startColor = new ParticleSystem.MinMaxGradient(
            new Color(0.22f, 0.22f, 0.22f, 0.8f), new Color(0.4f, 0.4f, 0.38f, 0.7f));
        main.gravityModifier = -0.04f; // smoke rises on its own
        main.maxParticles = 400;

        // All from a small sphere around the smoke point.
        var shape = p.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.05f * scale;

        // Billows growing as they rise, with irregular outlines; simulated in world space
        // so the puffs stay where they were emitted while they drift off.
        var grow = p.sizeOverLifetime;
        grow.enabled = true;
        grow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 4f));

        var fade = p.colorOverLifetime;
        fade.enabled = true;
        var g = new Gradient();
        // Alpha goes from 0 to full at 10% of the lifetime, so puffs fade in instead of popping
        // out of the emitter.
        g.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.85f, 0.85f, 0.85f), 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f),
                    new GradientAlphaKey(0.5f, 0.6f), new GradientAlphaKey(0f, 1f) });
        fade.color = g;

        var noise = p.noise;
        noise.enabled = true;
        noise.strength = 0.35f;
        noise.frequency = 0.6f;

        var push = p.velocityOverLifetime;
        push.enabled = true;
        push.space = ParticleSystemSimulationSpace.World;
        push.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        push.y = new ParticleSystem.MinMaxCurve(0.15f, 0.45f); // rise
        push.z = new ParticleSystem.MinMaxCurve(0f, 0f);

        var r = go.GetComponent<ParticleSystemRenderer>();
        r.sharedMaterial = material;
        r.renderMode = ParticleSystemRenderMode.Billboard;
        r.sortingFudge = 1f;

        p.Play();
        return p;
    }

    private void Update() => Ramp((Time.time - t0) / fuse);

    private void Ramp(float k)
    {
        k = Mathf.Clamp01(k);
        // Squaring k keeps the smoke thin early and thickens it late: at half the fuse the rate is
        // 3 + 25 * 0.25, about 9.25 per second, against 28 at the end.
        float rate = Mathf.Lerp(3f, 28f, k * k);
        // Start speed grows linearly; each particle draws between 60% and 100% of it, for example
        // 0.18 to 0.3 at the start.
        float speed = Mathf.Lerp(0.3f, 1.4f, k);
        foreach (var p in systems)
        {
            // Skips emitters that have already been destroyed, such as when the model goes away
            // before the smoke does.
            if (p == null) continue;
            var emission = p.emission;
            emission.rateOverTime = rate;
            var main = p.main;
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.6f, speed);
        }
    }

    /// Called once the bomb is destroyed: the smoke keeps its place (world space) and
    /// finishes on its own; this object goes away after the longest lifetime.
    internal void Detach()
    {
        // Unity's overloaded null check: it catches a component that has already been destroyed,
        // so a late call does nothing.
        if (this == null) return;
        // Keeping world position means the smoke stays where the bomb blew instead of jumping to
        // the scene origin.
        transform.SetParent(null, true);
        foreach (var p in systems)
            if (p != null) p.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        enabled = false; // stop ramping
        Destroy(gameObject, 4f); // longest smoke lifetime is 3.4 s
    }
}
