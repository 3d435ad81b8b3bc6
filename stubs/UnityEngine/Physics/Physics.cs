// Engine stand-in: colliders and ray casts against them (boxes and triangle meshes, in their transforms), and trigger enter/exit by bounds overlap.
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
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal bool Live { get { return on && gameObject.activeInHierarchy && !destroyed; } }

		// Ray in the collider's local space; returns the local hit distance parameter and normal.
		internal virtual bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal) { t = 0; normal = Vector3.zero; return false; }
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
			if (!LocalRaycast(o, d, out float t, out Vector3 n) || t < 0) return false;
			var point = transform.TransformPoint(o + d * t);
			float distance = Vector3.Distance(ray.origin, point);
			if (distance > maxDistance) return false;
			hitInfo = new RaycastHit { point = point, distance = distance, normal = transform.TransformDirection(n).normalized, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			normal = Vector3.zero; t = 0;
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
			// A ray that starts inside the box hits it here at distance zero with a zero normal,
			// whereas Unity's ray casts do not report a collider the ray starts inside.
			t = tmin >= 0 ? tmin : 0;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		/// <summary>
		/// The convex flag is not read here: hits are always tested against the triangles
		/// themselves, unlike Unity, which treats a convex mesh collider as a solid hull.
		/// </summary>
		public bool convex;
		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			t = float.MaxValue; normal = Vector3.zero;
			if (sharedMesh == null) return false;
			bool hitAny = false;
			var v = sharedMesh.vertices; var tris = sharedMesh.triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
				Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				// Triangles facing either way are hit here, since only a near-zero determinant is
				// skipped; Unity's ray casts ignore the back faces of mesh colliders by default.
				if (Mathf.Abs(det) < 1e-12f) continue;
				float inv = 1 / det; var s = o - a;
				float u = Vector3.Dot(s, p) * inv; if (u < 0 || u > 1) continue;
				var q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) * inv; if (w < 0 || u + w > 1) continue;
				float hit = Vector3.Dot(e2, q) * inv;
				if (hit < 0 || hit >= t) continue;
				t = hit; hitAny = true; normal = Vector3.Cross(e1, e2).normalized;
			}
			return hitAny;
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
	}

	public struct LayerMask
	{
		int mask;
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
	}

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			bool triggers = q != QueryTriggerInteraction.Ignore;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
				if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
			}
			return hits.ToArray();
		}
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = RaycastAll(ray, maxDistance, layerMask, q);
			int n = Math.Min(hits.Length, results.Length);
			Array.Copy(hits, results, n);
			return n;
		}

		// Triggers: a pair touching that did not touch last frame gets OnTriggerEnter, a pair that came apart gets OnTriggerExit.
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static Physics() { EngineLoop.OnReset += touching.Clear; }
		/// <summary>
		/// Touching is judged here only by overlap of world-space bounding boxes, not by the
		/// colliders' true shapes as in Unity, and no OnTriggerStay is ever sent, whereas Unity
		/// sends it each physics step while a pair stays touching.
		/// </summary>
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
