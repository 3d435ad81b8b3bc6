/*
 * Turns touch input, or the left mouse button acting as finger 1, into per-finger events on GKBase
 * components found by raycasting from the attached camera. Update feeds each touch into
 * ProcessTouch. ProcessTouch keeps per-finger state in touches: gkbases holds what was hit at
 * Began, and gkbasesOver holds what lies under the finger now. Each call raycasts, walks the hits
 * nearest first and stops at the first opaque non-ghost GKBase, sending down, tap, drag-over and
 * out events along the way.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class GKTouchManager : MonoBehaviour
{
	public LayerMask layerMask;
	/// <summary>
	/// Indexed directly by finger id; the mouse path always uses slot 1.
	/// </summary>
	public TouchInfo[] touches = new TouchInfo[10];
	
	private Camera rayCamera;
	private Vector2 mousePrevPosition;
	private float mouseTapTime;
	private int mouseTapCount = 1;
	private float tapDistance;

	public struct TouchInfo
	{
		public ArrayList gkbases;
		public ArrayList gkbasesOver;
		public float downTime;
		/// <summary>
		/// World point recorded at Began; it is the origin for drag deltas and the tap-distance
		/// check, and is not updated while moving.
		/// </summary>
		public Vector2 position;
		public bool isOver;
	}

	public static void DisableAllTouches()
	{
		foreach (GKTouchManager tm in FindObjectsOfType(typeof(GKTouchManager)))
		{
			tm.enabled = false;
		}
	}

	public static void EnableAllTouches()
	{
		foreach (GKTouchManager tm in FindObjectsOfType(typeof(GKTouchManager)))
		{
			tm.enabled = true;
		}
	}

	private void Awake()
	{
		rayCamera = camera;
		// Squared tap radius compared against squared world-point movement; with dpi 0 and width
		// 775, 775/7.75 = 100, times 0.006 = 0.6, squared 0.36.
		tapDistance = 0.006f * (Screen.dpi == 0 ? Screen.width / 7.75f : Screen.dpi);
		tapDistance = Mathf.Pow(tapDistance, 2.0f);
	}
	
	private void Update()
	{
		if (Input.multiTouchEnabled && !Application.isEditor)
		{
			foreach (var touch in Input.touches)
			{
				ProcessTouch(touch.fingerId, touch.position, touch.tapCount, touch.phase);
			}
		}
		else
		{
			Vector2 mousePosition = Input.mousePosition;
			if (Input.GetMouseButtonDown(0))
			{
				// A press within 0.3 s of the last one counts as a repeat tap if the squared pixel
				// distance is below Screen.width/16, for example 80 at width 1280.
				if (Time.realtimeSinceStartup - mouseTapTime < 0.3f && (Vector2.SqrMagnitude(mousePosition - mousePrevPosition) < (Screen.width / 16)))
				{
					mouseTapCount++;
				}
				else
				{
					mouseTapCount = 1;
				}

				mouseTapTime = Time.realtimeSinceStartup;
				ProcessTouch(1, mousePosition, mouseTapCount, TouchPhase.Began);
			}
			else if (Input.GetMouseButtonUp(0))
			{
				ProcessTouch(1, mousePosition, mouseTapCount, TouchPhase.Ended);
			}
			else if (Input.GetMouseButton(0))
			{
				ProcessTouch(1, mousePosition, mouseTapCount, mousePosition == mousePrevPosition ? TouchPhase.Stationary : TouchPhase.Moved);
			}
			// Stored every frame so the Stationary/Moved choice and the repeat-tap check compare
			// against the previous frame.
			mousePrevPosition = mousePosition;
		}
	}
	
	/// <summary>
	/// Sorts hits by ascending distance so the nearest collider is handled first.
	/// </summary>
	private static int CompareHits(RaycastHit l, RaycastHit r)
	{
		return l.distance.CompareTo(r.distance);
	}

	private void ProcessTouch(int fingerId, Vector2 position, int tapCount, TouchPhase phase)
	{
		Vector2 worldPoint = rayCamera.ScreenToWorldPoint(position);

		// Began resets both lists. Every other phase is ignored until a Began has created gkbases
		// for this finger.
		if (phase != TouchPhase.Began && touches[fingerId].gkbases == null)
		{
			return;
		}

		if (phase == TouchPhase.Began)
		{
			if (touches[fingerId].gkbases == null)
			{
				touches[fingerId].gkbases = new ArrayList();
			}
			else
			{   
				touches[fingerId].gkbases.Clear();
			}

			if (touches[fingerId].gkbasesOver == null)
			{
				touches[fingerId].gkbasesOver = new ArrayList();
			}
			else
			{
				touches[fingerId].gkbasesOver.Clear();
			}
		}
		else if (touches[fingerId].gkbases.Count > 0)
		{
			if (phase == TouchPhase.Canceled)
			{
				// Canceled returns early, so no raycast runs and no OnFingerOut is sent.
				foreach (GKBase gkb in touches[fingerId].gkbases)
				{
					gkb.OnFingerUp();
				}
				return;
			}
			else if (phase == TouchPhase.Moved)
			{
				// The delta is measured from the Began position, so it is the total drag since the
				// press.
				for (int i = touches[fingerId].gkbases.Count - 1; i >= 0; i--)
				{
					((GKBase)touches[fingerId].gkbases[i]).OnDrag(fingerId, worldPoint - touches[fingerId].position);
				}
			}
			else if (phase == TouchPhase.Ended)
			{
				// Finger-up on Ended goes to objects under the finger now, not those grabbed at
				// Began.
				foreach (GKBase gkb in touches[fingerId].gkbasesOver)
				{
					gkb.OnFingerUp();
				}
			}
			else if (phase == TouchPhase.Stationary)
			{
				foreach (GKBase gkb in touches[fingerId].gkbases)
				{
					gkb.OnFingerStationary();
				}
			}
		}

		Ray ray = rayCamera.ScreenPointToRay(position);
		RaycastHit[] hits = Physics.RaycastAll(ray, 2000, layerMask);
		Array.Sort(hits, CompareHits);
		ArrayList gkbases = new ArrayList();
		
		foreach (RaycastHit hit in hits)
		{
			GKBase gkbase = hit.collider.GetComponent<GKBase>();
			if (gkbase != null)
			{
				BoxCollider box = hit.collider as BoxCollider;
				Vector3 localpos = hit.collider.transform.InverseTransformPoint(hit.point);
				// Maps the hit onto the box face as 0..1, x from left and y from top; a hit at the
				// box centre gives (0.5, 0.5).
				float x = 0.5f + (-box.center.x + localpos.x) / box.size.x;
				float y = 0.5f + (box.center.y - localpos.y) / box.size.y;

				if(gkbase.PointOpaque(x, y))
				{
					switch (phase)
					{
						case TouchPhase.Began:
							touches[fingerId].gkbases.Add(gkbase);
							touches[fingerId].downTime = Time.realtimeSinceStartup;
							touches[fingerId].position = worldPoint;
							break;
						case TouchPhase.Ended:
							// A tap needs the object grabbed at Began and movement within
							// tapDistance.
							if (touches[fingerId].gkbases.Contains(gkbase))
							{
								Vector2 diff = worldPoint - touches[fingerId].position;
								if (diff.sqrMagnitude <= tapDistance)
								{
									gkbase.OnTap(tapCount);
								}
							}
							break;
						case TouchPhase.Moved:
							if (!touches[fingerId].gkbases.Contains(gkbase) && !touches[fingerId].gkbasesOver.Contains(gkbase))
							{
								foreach (GKBase gk in touches[fingerId].gkbases)
								{
									gk.OnDragOver(gkbase);
								}
							}
							break;
					}

					if (!touches[fingerId].gkbasesOver.Contains(gkbase) && phase == TouchPhase.Began)
					{
						gkbase.OnFingerDown();
					}
					gkbases.Add(gkbase);

					// An opaque non-ghost object ends the walk, so objects behind it get nothing;
					// ghosts let the touch pass through.
					if (gkbase.ghost == false)
					{
						break;
					}
				}
			}
		}
		
		// Objects under the finger last call but not now get OnFingerOut before the list is
		// replaced.
		foreach(GKBase gkb in touches[fingerId].gkbasesOver)
		{
			if (!gkbases.Contains(gkb))
			{
				gkb.OnFingerOut();
			}
		}
		touches[fingerId].gkbasesOver = gkbases;
	}
}
