// Stand-in for Unity's meshes, renderers, materials, textures, lights, cameras, colliders, audio,
// UI images, gradients and curves (UnityEngine, UnityEngine.UI, UnityEngine.Rendering). Nothing
// is drawn or heard: each type holds what is set on it and does the plain maths its callers read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1 }

    public class Mesh : Object
    {
        private readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void RecalculateBounds()
        {
            var b = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Empty in this stub; Unity's UploadMeshData sends the mesh to the GPU and, with
        /// markNoLongerReadable true, frees the CPU copy, after which vertices can't be read, while
        /// here they stay readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class MeshFilter : Component
    {
        private Mesh mesh;
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component
    {
        private bool on = true;
        private Material[] materials = new Material[0];
        public bool enabled { get => on; set => on = value; }
        public Material sharedMaterial { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }

        // World box of the mesh beside it.
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : Physics.WorldBox(transform, mesh.bounds.center, mesh.bounds.size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        private static readonly string[] Lit = { "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_EmissionMap", "_OcclusionMap", "_EmissionColor", "_Metallic", "_Glossiness" };
        internal string[] properties;
        /// <summary>
        /// Always gives a new shader here, listing the Sprites/ or the Lit properties by prefix;
        /// Unity's Shader.Find returns null for a name it does not know.
        /// </summary>
        public static Shader Find(string name) =>
            new Shader { name = name, properties = name.StartsWith("Sprites/") ? new[] { "_Color", "_MainTex" } : Lit };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader.name; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }
        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string n) => shader.properties.Contains(n);
        public void SetColor(string n, Color c) => values[n] = c;
        public Color GetColor(string n) => values.TryGetValue(n, out var v) ? (Color)v : Color.white;
        public void SetFloat(string n, float f) => values[n] = f;
        public void SetTexture(string n, Texture t) => values[n] = t;
        public Texture GetTexture(string n) => values.TryGetValue(n, out var v) ? v as Texture : null;
        public void EnableKeyword(string k) => keywords.Add(k);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;
        /// <summary>
        /// format and mipChain are ignored here: pixels are always kept as Color32, with no mip
        /// levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub; Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.CompareTag("MainCamera"));

        // A plain perspective projection: pixels from the bottom left, z = depth in metres.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            float focal = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float depth = Mathf.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            return new Vector3(Screen.width * 0.5f + local.x / depth * focal, Screen.height * 0.5f + local.y / depth * focal, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class RectTransform : Component
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        private bool on = true;
        public bool enabled { get => on; set => on = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>
        /// Neither this nor BoxCollider.bounds looks at enabled, unlike Unity, which gives an empty
        /// box for a disabled collider or an inactive object.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Physics.WorldBox(transform, center, size);
    }

    internal static class Physics
    {
        // The world-axis box round a local box (its eight corners through the transform).
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + Corner(i, size * 0.5f)));
            return b;
        }

        // Corner i (0 to 7) of a box of these half-sizes round the origin.
        internal static Vector3 Corner(int i, Vector3 extents) => Vector3.Scale(extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
    }

    public static class LayerMask
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string> { [0] = "Default", [16] = "PhysGrabObject" };
        /// <summary>
        /// Only layers 0 and 16 are named here; Unity also names its other built-in layers, such as
        /// UI, and those set in the project.
        /// </summary>
        public static string LayerToName(int layer) => names.TryGetValue(layer, out var n) ? n : "";
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] d, int offsetSamples)
        {
            System.Array.Copy(d, 0, data, offsetSamples * channels, System.Math.Min(d.Length, data.Length - offsetSamples * channels));
            return true;
        }
        public bool GetData(float[] d, int offsetSamples)
        {
            System.Array.Copy(data, offsetSamples * channels, d, 0, System.Math.Min(d.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private float startedAt = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        /// <summary>
        /// Estimated from the time since Play against clip length over pitch (a 2 s clip at pitch 2
        /// counts as ended after 1 s), unlike Unity, which reports the real playback state.
        /// </summary>
        public bool isPlaying => startedAt >= 0f && clip != null && Time.time - startedAt < clip.length / Mathf.Max(0.01f, pitch);
        public void Play() => startedAt = Time.time;
        public void Stop() => startedAt = -1f;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public class AnimationCurve
    {
        /// <summary>
        /// Keeps only the two end points, with no keys or Evaluate; Unity's EaseInOut builds a
        /// readable two-key curve with flat tangents.
        /// </summary>
        private float t0, v0, t1, v1;
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RawImage : Behaviour
    {
        public Texture texture { get; set; }
        public bool raycastTarget { get; set; } = true;
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }
}
