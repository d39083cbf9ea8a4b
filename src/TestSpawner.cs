/*
 * A hidden persistent object that, when the test-spawn setting is on and this client is host or
 * single player, waits three seconds after each level finishes generating and then places one of
 * each compass beside the truck. The static prefab references must be assigned beforehand, and a
 * null one is skipped. doneFor remembers the level already served, so each LevelGenerator gets one
 * spawn.
 */
using REPOLib.Modules;
using UnityEngine;

namespace GalsaTia
{
    internal class TestSpawner : MonoBehaviour
    {
        internal static PrefabRef EnemyCompass;
        internal static PrefabRef ExtractionCompass;

        private float generatedAt = -1f;
        private LevelGenerator doneFor;

        internal static void Create()
        {
            var go = new GameObject("GalsaTia.TestSpawner");
            Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<TestSpawner>();
        }

        private void Update()
        {
            if (!Settings.CompassTestSpawn.Value) return;
            LevelGenerator level = LevelGenerator.Instance;
            if (level == null || !level.Generated || !SemiFunc.RunIsLevel() || !SemiFunc.IsMasterClientOrSingleplayer())
            { generatedAt = -1f; return; }
            if (level == doneFor) return;
            if (generatedAt < 0) generatedAt = Time.time;
            if (Time.time - generatedAt < 3f) return;

            // Marked done before the truck check, so a missing truck is warned about once per
            // level instead of every frame.
            doneFor = level;
            if (level.LevelPathTruck == null)
            { Plugin.Log.LogWarning("Compass test spawn: the truck wasn't found."); return; }

            Vector3 at = level.LevelPathTruck.transform.position + Vector3.up * 0.6f;
            Vector3 side = level.LevelPathTruck.transform.right * 0.35f;
            Spawn(EnemyCompass, at - side, "Enemy Compass");
            Spawn(ExtractionCompass, at + side, "Extraction Compass");
        }

        private static void Spawn(PrefabRef prefab, Vector3 at, string label)
        {
            if (prefab == null) return;
            try
            {
                Valuables.SpawnValuable(prefab, at, Quaternion.identity);
                Plugin.Log.LogInfo("Compass test spawn: " + label + " put in the truck.");
            }
            catch (System.Exception e)
            { Plugin.Log.LogWarning(string.Format("Compass test spawn: {0} failed: {1}", label, e)); }
        }
    }
}
