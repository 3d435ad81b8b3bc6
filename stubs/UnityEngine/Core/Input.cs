// Engine stand-in: Input, fed by the host: a press, moves and a release become one touch (finger 0) and mouse button 0, frame by frame; keys last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		struct PointerFrame { public Vector2 position; public TouchPhase phase; }
		static readonly Queue<PointerFrame?> pointerScript = new Queue<PointerFrame?>();
		static readonly Queue<KeyCode> keyScript = new Queue<KeyCode>();
		static Touch[] current = new Touch[0];
		static Vector3 mouse;
		static bool buttonDown, buttonHeld, buttonUp;
		static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

		public static bool multiTouchEnabled { get; set; } = true;
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
		public static int accelerationEventCount { get { return 0; } }
		public static AccelerationEvent GetAccelerationEvent(int index) { return new AccelerationEvent(); }

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButton(int button) { return button == 0 && buttonHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && buttonDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && buttonUp; }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

		// True while the host has input waiting to be played into frames.
		public static bool HasQueuedInput { get { return pointerScript.Count > 0 || keyScript.Count > 0 || keysHeld.Count > 0; } }

		// A press of one frame at the screen pixel (origin bottom-left), released on the next.
		public static void QueueTap(float x, float y)
		{
			var p = new Vector2(x, y);
			pointerScript.Enqueue(new PointerFrame { position = p, phase = TouchPhase.Began });
			pointerScript.Enqueue(new PointerFrame { position = p, phase = TouchPhase.Ended });
			pointerScript.Enqueue(null);
		}

		// Press at the first point, move to the second over the given seconds, release there.
		public static void QueueDrag(float x1, float y1, float x2, float y2, float seconds)
		{
			int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineLoop.FrameTime));
			Vector2 a = new Vector2(x1, y1), b = new Vector2(x2, y2);
			pointerScript.Enqueue(new PointerFrame { position = a, phase = TouchPhase.Began });
			for (int i = 1; i <= steps; i++)
				pointerScript.Enqueue(new PointerFrame { position = Vector2.Lerp(a, b, (float)i / steps), phase = TouchPhase.Moved });
			pointerScript.Enqueue(new PointerFrame { position = b, phase = TouchPhase.Ended });
			pointerScript.Enqueue(null);
		}

		public static void QueueKey(KeyCode key) { keyScript.Enqueue(key); }

		internal static void Reset()
		{
			pointerScript.Clear(); keyScript.Clear(); current = new Touch[0];
			buttonDown = buttonHeld = buttonUp = false; keysHeld.Clear(); keysUp.Clear();
			multiTouchEnabled = true;
		}

		internal static void BeginFrame()
		{
			keysUp.Clear();
			foreach (var k in keysHeld) keysUp.Add(k);
			keysHeld.Clear();
			if (keyScript.Count > 0) keysHeld.Add(keyScript.Dequeue());

			buttonDown = buttonUp = false;
			var frame = pointerScript.Count > 0 ? pointerScript.Dequeue() : null;
			if (frame == null) { current = new Touch[0]; buttonHeld = false; return; }
			var f = frame.Value;
			if (f.phase == TouchPhase.Moved && f.position == (Vector2)mouse) f.phase = TouchPhase.Stationary;
			// Every queued script starts with a press of its own, so each touch is a single tap.
			current = new[] { new Touch { fingerId = 0, position = f.position, tapCount = 1, phase = f.phase } };
			mouse = f.position;
			buttonDown = f.phase == TouchPhase.Began;
			buttonUp = f.phase == TouchPhase.Ended;
			buttonHeld = f.phase != TouchPhase.Ended;
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct AccelerationEvent { public Vector3 acceleration { get; set; } }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}
}
