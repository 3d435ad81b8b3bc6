// Engine stand-in: shaders by name and materials keeping the values the scripts set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		// Every name is found: the stand-in has no shader files, only their names.
		public static Shader Find(string name)
		{
			// Unity returns null for a shader name it cannot find.
			if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		internal Dictionary<string, object> values = new Dictionary<string, object>();
		internal HashSet<string> keywords = new HashSet<string>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; renderQueue = source.renderQueue; name = source.name;
			values = new Dictionary<string, object>(source.values);
			keywords = new HashSet<string>(source.keywords);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		T Get<T>(string n, T def) { return values.TryGetValue(n, out var v) && v is T t ? t : def; }
		/// <summary>
		/// Only properties already set count here, whereas Unity answers from the shader's property
		/// list, so a declared property is found there before any value is set.
		/// </summary>
		public bool HasProperty(string n) { return values.ContainsKey(n); }
		public void SetFloat(string n, float v) { values[n] = v; }
		public float GetFloat(string n) { return Get(n, 0f); }
		public void SetColor(string n, Color v) { values[n] = v; }
		public Color GetColor(string n) { return Get(n, Color.white); }
		public void SetVector(string n, Vector4 v) { values[n] = v; }
		public Vector4 GetVector(string n) { return values.TryGetValue(n, out var v) ? (v is Color c ? (Vector4)c : v is Vector4 v4 ? v4 : Vector4.zero) : Vector4.zero; }
		public void SetTexture(string n, Texture t) { values[n] = t; }
		public Texture GetTexture(string n) { return Get<Texture>(n, null); }
		public void SetTextureOffset(string n, Vector2 v) { values[n + "_ST_offset"] = v; }
		public void SetTextureScale(string n, Vector2 v) { values[n + "_ST_scale"] = v; }
		public Vector2 GetTextureScale(string n) { return Get(n + "_ST_scale", Vector2.one); }
		public void EnableKeyword(string k) { keywords.Add(k); }
		public void DisableKeyword(string k) { keywords.Remove(k); }
		public bool IsKeywordEnabled(string k) { return keywords.Contains(k); }
		public void CopyPropertiesFromMaterial(Material m) { values = new Dictionary<string, object>(m.values); }
	}
}
