// Engine stand-in: colliders and ray casts against them (boxes, spheres and triangle meshes, in their transforms), and trigger enter/exit by bounds overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal bool Live { get { return on && gameObject.activeInHierarchy && !destroyed; } }

		// Ray in the collider's local space; returns the local hit distance parameter and normal.
		internal virtual bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal, out Vector2 uv, out int triangle) { t = 0; normal = Vector3.zero; uv = Vector2.zero; triangle = -1; return false; }
		internal virtual Bounds LocalBounds { get { return new Bounds(); } }

		public Bounds bounds
		{
			get
			{
				var local = LocalBounds; var e = local.extents;
				var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			var toLocal = transform.worldToLocalMatrix;
			var o = toLocal.MultiplyPoint3x4(ray.origin);
			var d = toLocal.MultiplyVector(ray.direction);
			if (!LocalRaycast(o, d, out float t, out Vector3 n, out Vector2 uv, out int tri) || t < 0) return false;
			var point = transform.TransformPoint(o + d * t);
			float distance = Vector3.Distance(ray.origin, point);
			if (distance > maxDistance) return false;
			hitInfo = new RaycastHit { point = point, distance = distance, normal = transform.TransformDirection(n).normalized, collider = this, textureCoord = uv, triangleIndex = tri };
			return true;
		}
		public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal, out Vector2 uv, out int triangle)
		{
			uv = Vector2.zero; triangle = -1; normal = Vector3.zero; t = 0;
			Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				var n = Vector3.zero; n[i] = -Mathf.Sign(d[i]);
				if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; normal = n; }
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmax < 0) return false;
			t = tmin >= 0 ? tmin : 0;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2); } }
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal, out Vector2 uv, out int triangle)
		{
			uv = Vector2.zero; triangle = -1; normal = Vector3.zero; t = 0;
			var m = o - center; float a = Vector3.Dot(d, d), b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
			float disc = b * b - a * c;
			if (disc < 0 || a == 0) return false;
			t = (-b - Mathf.Sqrt(disc)) / a;
			if (t < 0) t = (-b + Mathf.Sqrt(disc)) / a;
			if (t < 0) return false;
			normal = (o + d * t - center).normalized;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal, out Vector2 uv, out int triangle)
		{
			t = float.MaxValue; normal = Vector3.zero; uv = Vector2.zero; triangle = -1;
			if (sharedMesh == null) return false;
			var v = sharedMesh.vertices; var uvs = sharedMesh.uv; var tris = sharedMesh.triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
				Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-12f) continue;
				float inv = 1 / det; var s = o - a;
				float u = Vector3.Dot(s, p) * inv; if (u < 0 || u > 1) continue;
				var q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) * inv; if (w < 0 || u + w > 1) continue;
				float hit = Vector3.Dot(e2, q) * inv;
				if (hit < 0 || hit >= t) continue;
				t = hit; triangle = i / 3; normal = Vector3.Cross(e1, e2).normalized;
				if (uvs.Length == v.Length) uv = uvs[tris[i]] * (1 - u - w) + uvs[tris[i + 1]] * u + uvs[tris[i + 2]] * w;
			}
			return triangle >= 0;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center; public float radius = 0.5f, height = 2; public int direction = 1;
		internal override Bounds LocalBounds { get { var s = Vector3.one * radius * 2; s[direction] = height; return new Bounds(center, s); } }
	}

	public sealed class PhysicMaterial : Object { }

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public bool detectCollisions { get; set; } = true;
		public void AddForce(Vector3 f) { velocity += f / mass * Time.fixedDeltaTime; }
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void MoveRotation(Quaternion r) { transform.rotation = r; }
		public void Sleep() { }
		public void WakeUp() { }
	}
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Vector2 textureCoord { get; set; }
		public Vector2 textureCoord2 { get { return textureCoord; } }
		public int triangleIndex { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public struct LayerMask
	{
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
		public static int GetMask(params string[] names) { int m = 0; foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
		public static int NameToLayer(string name) { return name == "Default" ? 0 : name == "UI" ? 5 : name == "Ignore Raycast" ? 2 : -1; }
		public static string LayerToName(int layer) { return layer == 0 ? "Default" : layer == 5 ? "UI" : layer == 2 ? "Ignore Raycast" : ""; }
	}

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;
		public static bool queriesHitTriggers { get; set; } = true;
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
				if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
			}
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask); }
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = RaycastAll(ray, maxDistance, layerMask, q);
			int n = Math.Min(hits.Length, results.Length);
			Array.Copy(hits, results, n);
			return n;
		}
		public static bool Raycast(Ray ray) { return Raycast(ray, out _, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float maxDistance) { return Raycast(ray, out _, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = RaycastAll(ray, maxDistance, layerMask, q);
			hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
			return hits.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(new Ray(origin, direction), out _, maxDistance, layerMask); }

		// Triggers: a pair touching that did not touch last frame gets OnTriggerEnter, a pair that came apart gets OnTriggerExit.
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static Physics() { EngineLoop.OnReset += touching.Clear; }
		internal static void SimulateTriggers()
		{
			var now = new HashSet<(Collider, Collider)>();
			var all = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
			if (all.Any(c => c.isTrigger))
			{
				var bounds = all.ToDictionary(c => c, c => c.bounds);
				var bodies = all.ToDictionary(c => c, c => c.attachedRigidbody != null);
				foreach (var a in all.Where(c => c.isTrigger))
					foreach (var b in all)
					{
						if (a == b || (!bodies[a] && !bodies[b])) continue;
						if (bounds[a].Intersects(bounds[b])) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
					}
			}
			foreach (var p in now) if (!touching.Contains(p)) Send(p, "OnTriggerEnter");
			foreach (var p in touching) if (!now.Contains(p) && p.Item1 && p.Item2) Send(p, "OnTriggerExit");
			touching.Clear();
			touching.UnionWith(now);
		}
		static void Send((Collider a, Collider b) p, string message)
		{
			foreach (var mb in p.a.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Messages.Invoke(mb, message, p.b, false);
			foreach (var mb in p.b.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Messages.Invoke(mb, message, p.a, false);
		}
	}
}
