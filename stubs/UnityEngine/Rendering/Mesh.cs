// Engine stand-in: Mesh (vertex data with submeshes and bounds), MeshFilter and the renderers, which keep their materials and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		internal List<int[]> submeshes = new List<int[]> { new int[0] };
		/// <summary>
		/// These arrays are handed out as stored, so changing an element changes the mesh; Unity's
		/// getters each return a copy.
		/// </summary>
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Vector2[] uv3 { get; set; } = new Vector2[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get { return colors.Select(c => (Color32)c).ToArray(); } set { colors = value.Select(c => (Color)c).ToArray(); } }
		public Bounds bounds { get; set; }

		public Mesh() { name = ""; }

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public int vertexCount { get { return verts.Length; } }
		public int subMeshCount
		{
			get { return submeshes.Count; }
			set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (value < submeshes.Count) submeshes.RemoveRange(value, submeshes.Count - value); }
		}
		// Setting triangles recalculates the bounds, as the engine does.
		public int[] triangles { get { return submeshes.SelectMany(s => s).ToArray(); } set { submeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); } }
		public int[] GetTriangles(int submesh) { return (int[])submeshes[submesh].Clone(); }
		public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
		/// <summary>
		/// No index is checked against vertexCount here, nor in the triangles setter; Unity refuses
		/// triangles that refer to vertices out of range and logs an error.
		/// </summary>
		public void SetTriangles(int[] tris, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); submeshes[submesh] = (int[])tris.Clone(); RecalculateBounds(); }
		public void SetTriangles(List<int> tris, int submesh) { SetTriangles(tris.ToArray(), submesh); }
		public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
		public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); else if (channel == 1) uv2 = v.ToArray(); else uv3 = v.ToArray(); }
		public void SetColors(List<Color32> c) { colors32 = c.ToArray(); }
		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0]; uv = uv2 = uv3 = new Vector2[0]; normals = new Vector3[0]; colors = new Color[0]; tangents = new Vector4[0];
			submeshes = new List<int[]> { new int[0] };
			bounds = new Bounds();
		}
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Every normal is set to Vector3.back here, whatever the triangles, whereas Unity computes
		/// each from the faces that share the vertex.
		/// </summary>
		public void RecalculateNormals() { normals = verts.Select(_ => Vector3.back).ToArray(); }
		public void MarkDynamic() { }
	}

	public sealed class MeshFilter : Component
	{
		Mesh meshValue;
		public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; } }
		// The first read makes the filter's own copy (or a new mesh if it has none), as the engine does.
		public Mesh mesh
		{
			get { if (meshValue == null) { meshValue = new Mesh(); ownsMesh = true; } if (!ownsMesh) { meshValue = (Mesh)Instantiate(meshValue); meshValue.name = meshValue.name.Replace("(Clone)", " Instance"); ownsMesh = true; } return meshValue; }
			set { meshValue = value; ownsMesh = true; }
		}
		[NonSerialized] bool ownsMesh;
	}

	public class Renderer : Component
	{
		bool on = true;
		Material[] shared = new Material[0];
		[NonSerialized] bool ownsMaterials;
		public bool enabled { get { return on; } set { on = value; } }
		public int sortingOrder { get; set; }
		public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; ownsMaterials = false; } }
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value == null ? new Material[0] : (Material[])value.Clone(); ownsMaterials = false; } }
		// The first read gives the renderer its own copies, as the engine does.
		public Material material { get { OwnMaterials(); return shared.Length > 0 ? shared[0] : null; } }
		public Material[] materials { get { OwnMaterials(); return (Material[])shared.Clone(); } }
		void OwnMaterials()
		{
			if (ownsMaterials) return;
			shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
			ownsMaterials = true;
		}
	}

	public class MeshRenderer : Renderer { }
}
