// Engine stand-in: shaders by name and materials keeping the values the scripts set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public int maximumLOD { get; set; }
		public bool isSupported { get { return true; } }
		// Every name is found: the stand-in has no shader files, only their names.
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
			return id;
		}
		internal static string NameOf(int id) { foreach (var p in ids) if (p.Value == id) return p.Key; return "#" + id; }
		public static void EnableKeyword(string keyword) { }
		public static void DisableKeyword(string keyword) { }
		public static void SetGlobalFloat(string name, float value) { }
		public static void SetGlobalColor(string name, Color value) { }
	}

	public class Material : Object
	{
		internal Dictionary<string, object> values = new Dictionary<string, object>();
		internal HashSet<string> keywords = new HashSet<string>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public string[] shaderKeywords { get { return new List<string>(keywords).ToArray(); } set { keywords = new HashSet<string>(value); } }

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; renderQueue = source.renderQueue; name = source.name;
			values = new Dictionary<string, object>(source.values);
			keywords = new HashSet<string>(source.keywords);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		T Get<T>(string n, T def) { return values.TryGetValue(n, out var v) && v is T t ? t : def; }
		public bool HasProperty(string n) { return values.ContainsKey(n); }
		public bool HasProperty(int id) { return HasProperty(Shader.NameOf(id)); }
		public void SetFloat(string n, float v) { values[n] = v; }
		public void SetFloat(int id, float v) { SetFloat(Shader.NameOf(id), v); }
		public float GetFloat(string n) { return Get(n, 0f); }
		public float GetFloat(int id) { return GetFloat(Shader.NameOf(id)); }
		public void SetInt(string n, int v) { values[n] = (float)v; }
		public int GetInt(string n) { return (int)GetFloat(n); }
		public void SetColor(string n, Color v) { values[n] = v; }
		public void SetColor(int id, Color v) { SetColor(Shader.NameOf(id), v); }
		public Color GetColor(string n) { return Get(n, Color.white); }
		public Color GetColor(int id) { return GetColor(Shader.NameOf(id)); }
		public void SetVector(string n, Vector4 v) { values[n] = v; }
		public void SetVector(int id, Vector4 v) { SetVector(Shader.NameOf(id), v); }
		public Vector4 GetVector(string n) { return values.TryGetValue(n, out var v) ? (v is Color c ? (Vector4)c : v is Vector4 v4 ? v4 : Vector4.zero) : Vector4.zero; }
		public Vector4 GetVector(int id) { return GetVector(Shader.NameOf(id)); }
		public void SetTexture(string n, Texture t) { values[n] = t; }
		public void SetTexture(int id, Texture t) { SetTexture(Shader.NameOf(id), t); }
		public Texture GetTexture(string n) { return Get<Texture>(n, null); }
		public Texture GetTexture(int id) { return GetTexture(Shader.NameOf(id)); }
		public void SetTextureOffset(string n, Vector2 v) { values[n + "_ST_offset"] = v; }
		public Vector2 GetTextureOffset(string n) { return Get(n + "_ST_offset", Vector2.zero); }
		public void SetTextureScale(string n, Vector2 v) { values[n + "_ST_scale"] = v; }
		public Vector2 GetTextureScale(string n) { return Get(n + "_ST_scale", Vector2.one); }
		public void SetMatrix(string n, Matrix4x4 m) { values[n] = m; }
		public void SetFloatArray(string n, float[] v) { values[n] = v; }
		public void SetVectorArray(string n, Vector4[] v) { values[n] = v; }
		public void EnableKeyword(string k) { keywords.Add(k); }
		public void DisableKeyword(string k) { keywords.Remove(k); }
		public bool IsKeywordEnabled(string k) { return keywords.Contains(k); }
		public void CopyPropertiesFromMaterial(Material m) { values = new Dictionary<string, object>(m.values); }
		public void SetPass(int pass) { }
	}
}
