// Stand-in for the game's content and level generation: the prefabs the plugin loads from
// Resources (the piano, a metal valuable, the small base valuable, the pocket watch, the power
// crystal, the explosive grenade, the Robe enemy and a few ordinary valuables), made in code, and
// a plain level of box rooms in a row, the truck's first. Not the game's content.
using Photon.Pun;
using UnityEngine;

public static class GameContent
{
    public const float RoomSize = 10f;
    private static GameObject assets;

    // The game's start: its content and directors, before the loader runs plugins.
    public static void Load()
    {
        assets = new GameObject("Game Assets");
        assets.SetActive(false);
        Object.DontDestroyOnLoad(assets);
        var directors = new GameObject("Directors");
        Object.DontDestroyOnLoad(directors);
        directors.AddComponent<ValuableDirector>();
        directors.AddComponent<EnemyDirector>();

        var clip = AudioClip.Create("Blank", 4410, 1, 44100, false);

        var piano = Valuable("Valuables/05 Wide/Valuable Manor Piano", ValuableVolume.Type.Wide, 5000, 8000, new Vector3(0.7f, 1.2f, 1.8f), 8f, 60f);
        piano.AddComponent<MusicalValuableLogic>();
        piano.AddComponent<AudioSource>().clip = clip;
        var area = Part(piano, "Grab Area", Vector3.up * 0.6f, null);
        area.AddComponent<BoxCollider>().isTrigger = true;
        area.AddComponent<PhysGrabObjectGrabArea>();

        Valuable("Valuables/05 Wide/Valuable Manor Sofa", ValuableVolume.Type.Wide, 2000, 3000, new Vector3(2f, 0.8f, 0.9f), 6f, 40f);
        Valuable("Valuables/03 Medium/Valuable Arctic Propane Tank", ValuableVolume.Type.Medium, 1000, 1500, new Vector3(0.4f, 0.8f, 0.4f), 3f, 30f)
            .GetComponent<ValuableObject>().audioPreset = Preset<PhysAudio>("Phys Audio Metal", p => { });
        var gold = Valuable("Valuables/02 Small/Valuable Desert Gold Bar", ValuableVolume.Type.Small, 800, 1200, new Vector3(0.2f, 0.08f, 0.1f), 1f, 50f);
        Part(gold, "Shine", Vector3.zero, null).AddComponent<ParticleSystem>();
        var watch = Valuable("Valuables/01 Tiny/Valuable Manor Pocket Watch", ValuableVolume.Type.Tiny, 300, 500, new Vector3(0.06f, 0.02f, 0.06f), 0.5f, 80f).GetComponent<ValuableObject>();
        watch.audioPreset = Preset<PhysAudio>("Phys Audio Tiny", p => { });
        watch.audioPresetPitch = 1.2f;
        var crystal = Valuable("Valuables/03 Medium/Valuable Wizard Power Crystal", ValuableVolume.Type.Medium, 2000, 4000, new Vector3(0.3f, 0.5f, 0.3f), 2f, 10f);
        crystal.GetComponent<ValuableObject>().durabilityPreset.durability = 200f;
        var detector = crystal.GetComponent<PhysGrabObjectImpactDetector>();
        detector.fragilityMultiplier = detector.impactFragilityMultiplier = 0.5f;

        var grenade = Asset("Items/Item Grenade Explosive");
        Part(grenade, "Explosion", Vector3.zero, null).AddComponent<ParticleScriptExplosion>().explosionPreset =
            Preset<ExplosionPreset>("Explosion Preset", p => p.explosionSoundBig = new Sound { Sounds = new[] { clip } });

        var robe = Asset("Enemies/Enemy - Robe");
        robe.AddComponent<EnemyHealth>();
        var body = Part(robe, "Robe Body", new Vector3(0f, 1f, 0f), Box(new Vector3(0.8f, 2f, 0.6f)));
        Part(body, "Robe Head", new Vector3(0f, 1.2f, 0f), Box(new Vector3(0.4f, 0.4f, 0.4f)));
        Part(body, "Robe Tendril", new Vector3(0f, -1.1f, 0.2f), Box(new Vector3(0.2f, 0.4f, 0.1f)));
        body.AddComponent<BoxCollider>();
    }

    // A new level (what was not kept across loads goes): rooms in a row along X, the truck's
    // first; each room has a valuable volume (wide in rooms 1 and 3), the last an extraction point
    // and an enemy. The local player with the main camera stands in the truck.
    public static LevelGenerator GenerateLevel(int rooms = 5)
    {
        foreach (var go in Engine.objects.ToArray())
            if (!go.destroyed && go.transform.parent == null && !go.persistent) Object.DestroyImmediate(go);

        EnemyDirector.instance.enemiesSpawned.Clear();
        var level = new GameObject("Level");
        var generator = level.AddComponent<LevelGenerator>();
        for (int i = 0; i < rooms; i++)
        {
            var room = Part(level, i == 0 ? "Truck" : "Room " + i, new Vector3(i * RoomSize, 0f, 0f), null);
            room.AddComponent<Module>();
            room.AddComponent<RoomVolume>().Truck = i == 0;
            var box = room.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = Vector3.up * 2f;
            box.size = new Vector3(RoomSize, 4f, RoomSize);
            var volume = Part(room, "Valuable Volume", new Vector3(2f, 0f, 2f), null).AddComponent<ValuableVolume>();
            volume.VolumeType = i == 0 ? ValuableVolume.Type.Small : i % 2 == 1 ? ValuableVolume.Type.Wide : ValuableVolume.Type.Medium;
            volume.Module = room.GetComponent<Module>();
        }
        generator.LevelPathTruck = Part(level, "Level Path Truck", Vector3.zero, null).AddComponent<LevelPoint>();

        var last = (rooms - 1) * RoomSize;
        var point = Part(level, "Extraction Point", new Vector3(last, 0f, -3f), null).AddComponent<ExtractionPoint>();
        var screen = Part(point.gameObject, "Extraction Screen", new Vector3(0f, 1.5f, 0f), Box(new Vector3(0.8f, 0.5f, 0.05f)));
        Part(screen, "Screen Frame", new Vector3(0f, 0f, 0.03f), Box(new Vector3(0.9f, 0.6f, 0.03f)));
        Part(point.gameObject, "Extraction Button", new Vector3(0.55f, 1.4f, 0f), Box(new Vector3(0.15f, 0.15f, 0.1f)));
        Part(point.gameObject, "Floor Plate", Vector3.zero, Box(new Vector3(3f, 0.05f, 3f)));
        SpawnEnemy(new Vector3(last, 0f, 3f));

        var player = Part(null, "Player", new Vector3(0f, 1f, 0f), null);
        player.AddComponent<RoomVolumeCheck>();
        PlayerAvatar.instance = player.AddComponent<PlayerAvatar>();
        var camera = Part(player, "Main Camera", new Vector3(0f, 0.6f, 0f), null);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        generator.Generated = true;
        ValuableDirector.instance.SetupHost();
        return generator;
    }

    // A spawned enemy of the director's at the position.
    public static EnemyParent SpawnEnemy(Vector3 position)
    {
        var parent = Part(null, "Enemy Parent", position, null).AddComponent<EnemyParent>();
        var enemy = Part(parent.gameObject, "Enemy", Vector3.zero, null);
        parent.Enemy = enemy.AddComponent<Enemy>();
        parent.Enemy.Health = enemy.AddComponent<EnemyHealth>();
        parent.Enemy.CenterTransform = Part(enemy, "Center", Vector3.up, null).transform;
        EnemyDirector.instance.enemiesSpawned.Add(parent);
        return parent;
    }

    private static GameObject Asset(string path)
    {
        var go = Part(assets, path.Substring(path.LastIndexOf('/') + 1), Vector3.zero, null);
        Resources.Add(path, go);
        return go;
    }

    // A grabbable valuable: a mesh, a solid collider tagged for grabbing with its helpers, presets.
    private static GameObject Valuable(string path, ValuableVolume.Type type, float min, float max, Vector3 size, float mass, float fragility)
    {
        var go = Asset(path);
        ValuableDirector.instance.Pool(type).Add(new PrefabRef { PrefabName = go.name, ResourcePath = path });
        go.layer = 16;
        go.AddComponent<PhotonView>();
        go.AddComponent<PhysGrabObject>();
        go.AddComponent<PhysGrabObjectImpactDetector>();
        var valuable = go.AddComponent<ValuableObject>();
        valuable.volumeType = type;
        valuable.valuePreset = Preset<Value>(go.name + " Value", v => { v.valueMin = min; v.valueMax = max; });
        valuable.physAttributePreset = Preset<PhysAttribute>(go.name + " Mass", p => p.mass = mass);
        valuable.durabilityPreset = Preset<Durability>(go.name + " Durability", d => { d.fragility = fragility; d.durability = 100f; });
        Part(go, "Mesh", Vector3.up * (size.y / 2f), Box(size));
        var solid = Part(go, "Collider", Vector3.up * (size.y / 2f), null);
        solid.tag = "Phys Grab Object";
        solid.layer = 16;
        var box = solid.AddComponent<BoxCollider>();
        box.size = size;
        box.sharedMaterial = new PhysicMaterial { name = "Phys Grab Object" };
        solid.AddComponent<PhysGrabObjectCollider>();
        solid.AddComponent<PhysGrabObjectBoxCollider>();
        return go;
    }

    private static T Preset<T>(string name, System.Action<T> set) where T : ScriptableObject, new()
    {
        var preset = ScriptableObject.CreateInstance<T>();
        preset.name = name;
        set(preset);
        return preset;
    }

    private static GameObject Part(GameObject parent, string name, Vector3 localPosition, Mesh mesh)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        if (mesh != null)
        {
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
        }
        return go;
    }

    private static Mesh Box(Vector3 size)
    {
        var mesh = new Mesh { name = "Box" };
        var corners = new System.Collections.Generic.List<Vector3>();
        for (int i = 0; i < 8; i++)
            corners.Add(Physics.Corner(i, size * 0.5f));
        // Only the eight corner vertices are set, with no triangles, so these meshes give bounds
        // but draw no faces, unlike the game's modelled ones.
        mesh.SetVertices(corners);
        mesh.RecalculateBounds();
        return mesh;
    }
}
