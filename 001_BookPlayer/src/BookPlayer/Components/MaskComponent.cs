using System.Collections;
using UnityEngine;

namespace BookPlayer.Components
{
	/// <summary>
	/// Clips the node's descendants that have clipping on to a width x height rectangle around
	/// the node (moved by pivot): the world rectangle (xMin, yMin, xMax, yMax) goes to their
	/// SetMask, again whenever the mask moves or the scene is reset.
	/// </summary>
	public class MaskComponent : BaseComponent
	{
		private Rect rect;
		private Vector4 applied;
		private bool dirty = true;

		public override void Initialize(Hashtable data)
		{
			var size = new Vector2(data.GetFloat("width", 0f), data.GetFloat("height", 0f));
			rect = new Rect(data.Get<Vector2>("pivot", Vector2.zero) - size / 2f, size);
		}

		public override void Reset()
		{
			base.Reset();
			dirty = true;
		}

		void LateUpdate()
		{
			var min = transform.TransformPoint(rect.min);
			var max = transform.TransformPoint(rect.max);
			var maskRect = new Vector4(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
			if (!dirty && maskRect == applied) return;
			dirty = false;
			applied = maskRect;
			var nodes = node.ChildrenEnumerator();
			while (nodes.MoveNext())
			{
				var child = nodes.Current as Node;
				if (child != null && child.meshComponent != null)
				{
					child.meshComponent.SetMask(maskRect);
				}
			}
		}
	}
}
