/*
 * Runs the compass in a simulated level under xunit: each test calls Game.Level, sets Settings
 * values, spawns compasses from test prefabs and advances time with Game.Play. The checks read the
 * needle's aim through Off, the copied emblem pieces through Pieces, the log, the test spawn
 * beside the truck and the discovery highlight's size. SpawnWith keeps a parts setting only across
 * one spawn and its first tenth of a second.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace GalsaTia.Tests;

public class CompassTests
{
    private static Compass Spawn(PrefabRef prefab, Vector3 at) => Game.Spawn(prefab, at).GetComponent<Compass>();

    // A compass spawned and started while a parts setting holds the value.
    private static Compass SpawnWith(BepInEx.Configuration.ConfigEntry<string> parts, string value, PrefabRef prefab, Vector3 at)
    {
        parts.Value = value;
        // The 0.1 s of play lets the compass start while the value is set; finally restores the
        // empty string even if spawning throws.
        try { var compass = Spawn(prefab, at); Game.Play(0.1f); return compass; }
        finally { parts.Value = ""; }
    }

    // How far (degrees) the needle's tip is off the direction to the point.
    private static float Off(Compass compass, Vector3 point) =>
        System.MathF.Acos(Mathf.Clamp(Vector3.Dot(-compass.needle.forward, (point - compass.needle.position).normalized), -1f, 1f)) / Mathf.Deg2Rad;

    /// <summary>
    /// Mesh names under the emblem's direct child called copy, in GetComponentsInChildren order,
    /// which the ordered asserts compare; with no such child Find returns null.
    /// </summary>
    private static string[] Pieces(Compass compass, string copy) =>
        compass.emblem.Find(copy).GetComponentsInChildren<MeshFilter>().Select(f => f.name).ToArray();

    [Fact]
    public void TheEnemyCompassPointsAtTheNearestLivingEnemyUnderALittleRobe()
    {
        Game.Level();
        // Zero shake here, unlike the 25 of the shake test, so the 3° checks measure aim alone.
        Settings.CompassShakeMax.Value = 0f;
        var compass = Spawn(TestSpawner.EnemyCompass, new Vector3(12f, 0f, 0f));
        var far = EnemyDirector.instance.enemiesSpawned[0].GetComponentInChildren<Enemy>();
        // near is spawned 8 m from the compass at x = 12; far is the enemy the level already
        // holds.
        var near = GameContent.SpawnEnemy(new Vector3(20f, 0f, 0f)).GetComponentInChildren<Enemy>();
        void Kill(Enemy enemy) => enemy.GetComponent<EnemyHealth>().Hurt(1000, Vector3.zero);
        Game.Play(2f);
        Assert.True(Off(compass, near.CenterTransform.position) < 3f);
        Kill(near);
        Game.Play(2f);
        Assert.True(Off(compass, far.CenterTransform.position) < 3f);
        Kill(far);
        // With both dead, the needle is sampled every 0.75 s for 3 s, keeping the smallest dot
        // with its starting direction; below 0.99 means it swung more than about 8.1° (acos 0.99).
        Game.Play(0.5f);
        var before = compass.needle.forward;
        float least = 1f;
        for (int i = 0; i < 4; i++)
        {
            Game.Play(0.75f);
            least = Mathf.Min(least, Vector3.Dot(before, compass.needle.forward));
        }
        Assert.True(least < 0.99f);                                  // wandering

        var robe = compass.emblem.Find("Little Robe");
        Assert.False(compass.emblem.Find(CompassBuilder.BuiltInEmblemName).gameObject.activeSelf);
        var bounds = NukeBuilder.LocalMeshBounds(robe);
        Assert.Equal(CompassBuilder.EmblemHeight, bounds.size.y, 4);
        Assert.Equal(0f, bounds.min.y, 4);
        Assert.Contains("Robe Tendril", Pieces(compass, "Little Robe"));
        Assert.Contains("Enemy Compass: the Robe's pieces: Robe Body, Robe Head, Robe Tendril.", Game.Log);

        // Each extra compass stands 2 m further along z; hiding tendril leaves the body and head.
        compass = SpawnWith(Settings.CompassHideRobeParts, "tendril", TestSpawner.EnemyCompass, new Vector3(12f, 0f, 2f));
        Assert.Equal(new[] { "Robe Body", "Robe Head" }, Pieces(compass, "Little Robe"));

        // No piece left: the built-in emblem stays.
        compass = SpawnWith(Settings.CompassHideRobeParts, "robe", TestSpawner.EnemyCompass, new Vector3(12f, 0f, 4f));
        Assert.Null(compass.emblem.Find("Little Robe"));
        Assert.True(compass.emblem.Find(CompassBuilder.BuiltInEmblemName).gameObject.activeSelf);
    }

    [Fact]
    public void TheNeedleShakesMoreTheCloserTheTarget()
    {
        Game.Level();
        Settings.CompassShakeMax.Value = 25f;
        var enemy = EnemyDirector.instance.enemiesSpawned[0].GetComponentInChildren<Enemy>();
        // This compass is about 1.8 m from the enemy centre (√(1.5² + 1²)), the next about 30 m.
        var close = Spawn(TestSpawner.EnemyCompass, enemy.CenterTransform.position + new Vector3(-1.5f, -1f, 0f));
        var distant = Spawn(TestSpawner.EnemyCompass, enemy.CenterTransform.position + new Vector3(-30f, -1f, 0f));
        Game.Play(2f);
        float closeOff = 0f, distantOff = 0f;
        // After 2 s to settle, 60 steps of 1/60 s span one second, keeping each needle's largest
        // miss.
        for (int i = 0; i < 60; i++)
        {
            Game.Play(1f / 60f);
            closeOff = Mathf.Max(closeOff, Off(close, enemy.CenterTransform.position));
            distantOff = Mathf.Max(distantOff, Off(distant, enemy.CenterTransform.position));
        }
        Assert.True(closeOff > 5f && closeOff < 30f, $"close: {closeOff}");
        Assert.True(distantOff < 2f, $"distant: {distantOff}");
    }

    [Fact]
    public void TheExtractionCompassSkipsTheShopAndCompletedPointsUnderACopiedScreen()
    {
        Game.Level();
        Settings.CompassShakeMax.Value = 0f;
        var target = Game.All<ExtractionPoint>().Single();
        var shop = new GameObject("Shop").AddComponent<ExtractionPoint>();
        // Harmony's Traverse sets the private fields by reflection; done also stands 2 m from the
        // compass at x = 12.
        Traverse.Create(shop).Field("isShop").SetValue(true);
        var done = new GameObject("Done").AddComponent<ExtractionPoint>();
        Traverse.Create(done).Field("currentState").SetValue(ExtractionPoint.State.Complete);
        done.transform.position = new Vector3(14f, 0f, 0f);
        var compass = Spawn(TestSpawner.ExtractionCompass, new Vector3(12f, 0f, 0f));
        Game.Play(4f);
        Assert.True(Off(compass, target.transform.position) < 3f);
        Assert.False(compass.emblem.Find(CompassBuilder.BuiltInEmblemName).gameObject.activeSelf);
        Assert.Equal(new[] { "Extraction Screen", "Screen Frame", "Extraction Button" }, Pieces(compass, "Little Extraction Screen"));
        // The log names four pieces but the default copy shows three, leaving out Floor Plate;
        // with floor and button chosen below, the two come in piece order.
        Assert.Contains("the extraction point's pieces: Extraction Screen, Screen Frame, Extraction Button, Floor Plate.", Game.Log);

        compass = SpawnWith(Settings.CompassExtractionParts, "floor, button", TestSpawner.ExtractionCompass, new Vector3(12f, 0f, 2f));
        Assert.Equal(new[] { "Extraction Button", "Floor Plate" }, Pieces(compass, "Little Extraction Screen"));
    }

    [Fact]
    public void TheTestSpawnPutsOneOfEachCompassBesideTheTruckOncePerLevel()
    {
        // Compasses within 1 m of the origin.
        int BesideTheTruck() => Game.All<Compass>().Count(c => c.transform.position.sqrMagnitude < 1f);
        Game.Level(testSpawn: true);
        // None at 2.8 s, one of each by 3.2 s, still two 4 s later; OrderBy sorts by enum value so
        // spawn order does not matter.
        Game.Play(2.8f);
        Assert.Equal(0, BesideTheTruck());
        Game.Play(0.4f);
        Assert.Equal(new[] { Compass.Kind.Enemy, Compass.Kind.Extraction },
            Game.All<Compass>().Where(c => c.transform.position.sqrMagnitude < 1f).Select(c => c.kind).OrderBy(k => k));
        Game.Play(4f);
        Assert.Equal(2, BesideTheTruck());

        Game.Level(testSpawn: false);
        Game.Play(4f);
        Assert.Equal(0, BesideTheTruck());
    }

    [Fact]
    public void ACompassHighlightIsSizedFromItsCollidersAndOtherValuablesKeepTheirs()
    {
        Game.Level();
        var compass = Spawn(TestSpawner.EnemyCompass, new Vector3(1f, 0.5f, 4f));
        var colliders = compass.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).ToArray();
        Assert.All(colliders, c => Assert.StartsWith("Enemy Compass Collider", c.name));
        var solid = colliders.Select(c => c.bounds).ToArray();
        var colliderBox = solid[0];
        colliderBox.Encapsulate(solid[1]);
        var rendererBox = new Bounds(compass.transform.position, Vector3.one * 3f);

        var graphic = new GameObject("Discover").AddComponent<ValuableDiscoverGraphic>();
        // plain is the highlight of the collider box with no target; with the compass as target,
        // the 3 m renderer box must give the same rectangle.
        var plain = graphic.RendererBoundsInScreenSpace(colliderBox);
        graphic.target = compass.GetComponent<PhysGrabObject>();
        Assert.Equal(plain, graphic.RendererBoundsInScreenSpace(rendererBox));

        // Any other valuable must give the same rectangle from the renderer box as no target does.
        graphic.target = Game.All<PhysGrabObject>().First(p => p.GetComponent<Compass>() == null);
        var other = graphic.RendererBoundsInScreenSpace(rendererBox);
        graphic.target = null;
        Assert.Equal(graphic.RendererBoundsInScreenSpace(rendererBox), other);
    }
}
