using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace GalsaTia;

// Every 3D model in the pack is stored as a .mesh file in Assets/ and
// embedded as a resource, so the whole pack remains a single .dll.
//
// File 'HWM1', model-count, then for each model:
//   name-string, part-count, and for each part (one colour group):
//   material-name-string, r,g,b,a, smoothness, metallic, vertex-count,
//   position-xyz and normal-xyz per vertex, triangle-count, indices...
//
// Several colours live in one mesh (one sub-mesh each, sharing one set of vertices), so a
// bomb is a single object that can be coloured like the game's bomb instead of being
// welded together from separate little parts.
internal static class MeshLibrary
{
	internal class Part
	{
		public string MaterialName;
		public Color Color;
		public float Smoothness;
		public float Metallic;
	}

	internal class Model
	{
		public string Name;
		public Mesh Mesh;
		public List<Part> Parts = new List<Part>();
	}

	private static readonly Dictionary<string, Dictionary<string, Model>> cache = new Dictionary<string, Dictionary<string, Model>>();

	internal static Model Get(string file, string objectName)
	{
		// A file that failed to load is cached as null too, so it is not read again and every
		// lookup in it returns null.
		if (!cache.TryGetValue(file, out var models))
			cache[file] = models = Load(file);
		return models != null && models.TryGetValue(objectName, out var model) ? model : null;
	}

	private static Dictionary<string, Model> Load(string file)
	{
		string resource = "GalsaTia.Assets." + file;
		using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
		if (stream == null)
		{
			Plugin.Log.LogError("Embedded model '" + resource + "' is missing.");
			return null;
		}

		using var r = new BinaryReader(stream);
		if (System.Text.Encoding.ASCII.GetString(r.ReadBytes(4)) != "HWM1")
		{
			Plugin.Log.LogError("'" + file + "' is not a HWM1 model.");
			return null;
		}

		var models = new Dictionary<string, Model>();
		int modelCount = r.ReadInt32();
		for (int i = 0; i < modelCount; i++)
		{
			var model = new Model { Name = ReadString(r) };
			List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
			List<int[]> subMeshes = new List<int[]>();
			int partCount = r.ReadInt32();
			for (int p = 0; p < partCount; p++)
			{
				var part = new Part
				{
					MaterialName = ReadString(r),
					Color = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()),
					Smoothness = r.ReadSingle(),
					Metallic = r.ReadSingle(),
				};
				model.Parts.Add(part);
				// Each part's indices are local to its own vertices; adding the count of vertices
				// read so far points them into the shared vertex list.
				int offset = vertices.Count;
				int vertexCount = r.ReadInt32();
				for (int v = 0; v < vertexCount; v++)
				{
					vertices.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
					normals.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
				}
				int triangleCount = r.ReadInt32();
				var triangles = new int[triangleCount];
				for (int t = 0; t < triangleCount; t++)
					triangles[t] = r.ReadInt32() + offset;
				subMeshes.Add(triangles);
			}

			var mesh = new Mesh { name = model.Name };
			// 16-bit indices reach only 65535 vertices; above this a mesh needs 32-bit indices.
			if (vertices.Count > 65000)
				mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			mesh.SetVertices(vertices);
			mesh.SetNormals(normals);
			mesh.subMeshCount = subMeshes.Count;
			for (int s = 0; s < subMeshes.Count; s++)
				mesh.SetTriangles(subMeshes[s], s, false);
			mesh.RecalculateBounds();
			// False keeps the mesh readable on the CPU after upload.
			mesh.UploadMeshData(false);
			model.Mesh = mesh;
			models[model.Name] = model;
		}
		return models;
	}

	private static string ReadString(BinaryReader r)
	{
		// A length-prefixed UTF-8 string: an Int32 byte count, then the bytes.
		return System.Text.Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
	}

	// Attaches a model object with one material per sub-mesh.
	internal static GameObject Attach(Model model, Transform parent, string name, Material template, Vector3 localPosition = default)
	{
		var holder = new GameObject(name);
		holder.transform.SetParent(parent, false);
		holder.transform.localPosition = localPosition;
		holder.layer = parent.gameObject.layer;
		holder.AddComponent<MeshFilter>().sharedMesh = model.Mesh;
		var renderer = holder.AddComponent<MeshRenderer>();
		var materials = new Material[model.Parts.Count];
		for (int i = 0; i < materials.Length; i++)
			materials[i] = MakeMaterial(template, model.Parts[i]);
		renderer.sharedMaterials = materials;
		return holder;
	}

	internal static Material MaterialFor(Material template, string name, Color color, float smoothness, float metallic)
	{
		return MakeMaterial(template, new Part { MaterialName = name, Color = color, Smoothness = smoothness, Metallic = metallic });
	}

	private static readonly Dictionary<string, float> SelfLit = new Dictionary<string, float>();

	private static readonly Dictionary<string, Material> materialCache = new Dictionary<string, Material>();

	private static Material MakeMaterial(Material template, Part part)
	{
		// Materials are cached by name alone, so two parts sharing a name get the first one's
		// colour and settings, whatever template is passed later.
		if (materialCache.TryGetValue(part.MaterialName, out var existing))
			return existing;
		// A material that glows is an unlit patch of colour: 'Standard' would light the far
		// side from the far side and paint the glow in shadow.
		if (part.MaterialName.StartsWith("Glow"))
		{
			var unlit = Shader.Find("Sprites/Default");
			if (unlit != null)
			{
				// Sprites/Default ignores the colour's alpha, so the patch itself stays opaque
				// and glows a touch under tone-mapping. It stops there: that is what keeps it
				// from ever washing out to WHITE, which is what happened in-game.
				var glow = new Material(unlit) { name = part.MaterialName };
				var glowColor = part.Color;
				glowColor.a = 1f;
				glow.color = Color.Lerp(glowColor, Color.white, 0.15f);
				materialCache[part.MaterialName] = glow;
				return glow;
			}
		}

		// Without a template a plain Standard material is used.
		var material = template != null ? new Material(template) : new Material(Shader.Find("Standard"));
		material.name = part.MaterialName;
		// Texture slots of the template are cleared so only the part's flat colour shows.
		foreach (var texture in new[] { "_MainTex", "_BaseMap", "_BumpMap", "_MetallicGlossMap", "_EmissionMap", "_OcclusionMap" })
			if (material.HasProperty(texture))
				material.SetTexture(texture, null);
		foreach (var color in new[] { "_Color", "_BaseColor" })
			if (material.HasProperty(color))
				material.SetColor(color, part.Color);

		// A Glow part that reaches here found no unlit shader and falls back to a strong emissive
		// lit material; other names glow only if listed in SelfLit.
		float emission = part.MaterialName.StartsWith("Glow") ? 2.5f :
			SelfLit.TryGetValue(part.MaterialName, out float lit) ? lit : 0f;
		if (material.HasProperty("_EmissionColor"))
			material.SetColor("_EmissionColor", part.Color * emission);
		if (emission > 0f)
		{
			material.EnableKeyword("_EMISSION");
			// Enabling the keyword is what makes the emission colour show; setting the colour
			// alone does not.
			material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
		}

		if (material.HasProperty("_Metallic"))
			material.SetFloat("_Metallic", part.Metallic);
		foreach (var smoothness in new[] { "_Smoothness", "_Glossiness" })
			if (material.HasProperty(smoothness))
				material.SetFloat(smoothness, part.Smoothness);
		materialCache[part.MaterialName] = material;
		return material;
	}
}
