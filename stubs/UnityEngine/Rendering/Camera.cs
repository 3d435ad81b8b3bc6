// Engine stand-in: Camera, with the projection math for screen, viewport and world points and rays; after LateUpdate each camera sends OnPreRender/OnPostRender.
using System;
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Rect rect = new Rect(0, 0, 1, 1);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public TransparencySortMode transparencySortMode;
		public DepthTextureMode depthTextureMode;

		public bool isOrthoGraphic { get { return orthographic; } }
		public float aspect { get { return pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; } }
		public Rect pixelRect
		{
			get
			{
				float sw = targetTexture != null ? targetTexture.width : Screen.width, sh = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * sw, rect.y * sh, rect.width * sw, rect.height * sh);
			}
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray(); } }

		// View space here is the camera's own: x right, y up, z forward, in world units.
		Vector3 ViewToWorld(Vector3 v) { return transform.position + transform.rotation * v; }
		Vector3 WorldToView(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
		float HalfHeightAt(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float hh = HalfHeightAt(v.z);
			return ViewToWorld(new Vector3((v.x * 2 - 1) * hh * aspect, (v.y * 2 - 1) * hh, v.z));
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var v = WorldToView(p);
			float hh = HalfHeightAt(v.z);
			if (hh == 0) hh = 1e-6f;
			return new Vector3((v.x / (hh * aspect) + 1) * 0.5f, (v.y / hh + 1) * 0.5f, v.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			var dir = orthographic ? transform.forward : (near - transform.position).normalized;
			return new Ray(near, dir);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }

		// Nothing is drawn: each camera that renders to the screen only sends its scripts OnPreRender and OnPostRender.
		internal static void RenderAll()
		{
			// A camera with a targetTexture gets neither message here, whereas Unity sends both to
			// every camera it renders, whatever its target.
			foreach (var cam in allCameras)
				if (cam.targetTexture == null)
				{
					foreach (var mb in cam.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Messages.Invoke(mb, "OnPreRender", null, false);
					foreach (var mb in cam.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Messages.Invoke(mb, "OnPostRender", null, false);
				}
		}
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
}
