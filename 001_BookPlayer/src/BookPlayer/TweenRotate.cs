/*
 * Rotation tween that interpolates a BaseBehaviour's localRotation as an Euler vector. Init takes
 * start and end from the given transforms when they are set. It then moves one endpoint by 360
 * degrees on each axis where that makes the path shorter, unless DisableAngleFixing was read.
 * Apply writes the interpolated vector back to the node.
 */
using UnityEngine;

namespace BookPlayer {
	public class TweenRotate: Tween.TweenVector3 {
		bool disableFixing;

		public static TweenRotate Rotate(BaseBehaviour target = null, float time = 1, float delay = 0){
			// A negative time is clamped to 0, and the delay is stored as negative running time.
			return new TweenRotate(){target = target, time = Mathf.Max(time, 0), runningTime = -delay};
		}
		
		public override void Reset (){
			base.Reset();
			disableFixing = false;
		}

		/// <summary>
		/// Reading this property sets the flag and returns the tween for chaining; Reset clears it.
		/// </summary>
		public TweenRotate DisableAngleFixing {
			get {
				disableFixing = true;
				return this;
			}
		}

		BaseBehaviour node;

		protected override void Init(){
			base.Init();
			node = transform.GetComponent<BaseBehaviour>();
			base.Init(node.localRotation);

			if (startTransform != null){
				start = startTransform.GetComponent<BaseBehaviour>().localRotation;
			} 
			
			if (endTransform != null){
				end = endTransform.GetComponent<BaseBehaviour>().localRotation;
			}
			
			if (!disableFixing){
				var startEuler = start;
				var endEuler = end;
				// Example: start 350 and end 10 give 340 as is, 20 with start minus 360 and 700
				// with end minus 360, so start becomes -10 and the tween turns 20 degrees; ties
				// keep both values.
				var diffBefore = Mathf.Abs(startEuler.x - endEuler.x);
				var diffSub = Mathf.Abs(startEuler.x - 360 - endEuler.x);
				var diffAdd = Mathf.Abs(startEuler.x - (endEuler.x - 360));
				if (diffSub < diffBefore && diffSub < diffAdd) {
					startEuler.x -= 360;
				} else if  (diffAdd < diffBefore && diffAdd < diffSub) {
					endEuler.x -= 360;
				}
			
				diffBefore = Mathf.Abs(startEuler.y - endEuler.y);
				diffSub = Mathf.Abs(startEuler.y - 360 - endEuler.y);
				diffAdd = Mathf.Abs(startEuler.y - (endEuler.y - 360));
				if (diffSub < diffBefore && diffSub < diffAdd) {
					startEuler.y -= 360;
				} else if  (diffAdd < diffBefore && diffAdd < diffSub) {
					endEuler.y -= 360;
				}
			
				diffBefore = Mathf.Abs(startEuler.z - endEuler.z);
				diffSub = Mathf.Abs(startEuler.z - 360 - endEuler.z);
				diffAdd = Mathf.Abs(startEuler.z - (endEuler.z - 360));
				if (diffSub < diffBefore && diffSub < diffAdd) {
					startEuler.z -= 360;
				} else if  (diffAdd < diffBefore && diffAdd < diffSub) {
					endEuler.z -= 360;
				}

				start = startEuler;
				end = endEuler;
			}
		}
		
		protected override void Apply(){
			try {
				base.Apply(node.localRotation);
				node.localRotation = valueVector3;
			} catch {
				Debug.Log("target is null on TweenRotate");
			}
		}
	}
}
