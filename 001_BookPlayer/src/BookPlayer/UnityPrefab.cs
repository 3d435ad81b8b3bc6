/*
 * Base component whose render-order hook does nothing unless it is overridden.
 */
using UnityEngine;

namespace BookPlayer {
	public class UnityPrefab : MonoBehaviour {
		public virtual void SetRenderOrder(ref int renderOrder) {
		}
	}
}
