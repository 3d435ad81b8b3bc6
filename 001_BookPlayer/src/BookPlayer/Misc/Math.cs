using System;
using System.Linq;
using UnityEngine;

namespace BookPlayer.Misc {
	public class Math : MonoBehaviour {
		/// <summary>
		/// Closest point on the segment start..end. Example: start (0,0,0), end (10,0,0), point
		/// (15,3,0) gives (10,0,0).
		/// </summary>
		public static Vector3 FindClosestPointToLine(Vector3 start, Vector3 end, Vector3 point){
			//Get heading
			Vector3 heading = (end - start);
			float magnitudeMax = heading.magnitude;
			heading.Normalize();
			
			//Do projection from the point but clamp it
			float lengthAlong = Vector3.Dot(point - start, heading);
			// Clamping keeps the result between the end points. If start equals end, the zero
			// heading yields start.
			lengthAlong = Mathf.Clamp(lengthAlong, 0f, magnitudeMax);
			
			return start + heading * lengthAlong;
		}
	}
}
