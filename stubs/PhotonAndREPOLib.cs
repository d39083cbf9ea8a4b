// Stand-ins for Photon PUN (Photon.Pun: RPCs reach this client; a settable room state) and for
// REPOLib (REPOLib.Modules.Valuables: registering and spawning a modded valuable). Not those
// libraries: plain working replacements for one client.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class PunRPC : System.Attribute { }

    public static class PhotonNetwork
    {
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }
        public static void Destroy(GameObject targetGo) => Object.Destroy(targetGo);
    }

    public class PhotonView : MonoBehaviour
    {
        // Calls the [PunRPC] method of that name on this object's components (this client).
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var c in GetComponents<MonoBehaviour>())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC), true));
                m?.Invoke(c, parameters);
            }
        }
    }
}

namespace REPOLib.Modules
{
    public static class Valuables
    {
        // Makes the prefab loadable by its ResourcePath and adds it to the director's pool for its
        // volume type; null when it isn't a valuable or its name is taken.
        public static PrefabRef RegisterValuable(GameObject prefab)
        {
            var valuable = prefab != null ? prefab.GetComponent<ValuableObject>() : null;
            if (valuable == null) return null;
            var reference = new PrefabRef { PrefabName = prefab.name, ResourcePath = "Valuables/" + prefab.name };
            if (Resources.Load<GameObject>(reference.ResourcePath) != null) return null;
            Resources.Add(reference.ResourcePath, prefab);
            ValuableDirector.instance.Pool(valuable.volumeType).Add(reference);
            return reference;
        }

        public static GameObject SpawnValuable(PrefabRef prefabRef, Vector3 position, Quaternion rotation) =>
            Object.Instantiate(prefabRef.Prefab, position, rotation);
    }
}
