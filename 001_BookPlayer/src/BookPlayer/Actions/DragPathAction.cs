/*
 * DragAction variant that gives the target node's SplineComponent to each DragAndDrop and reads
 * extra path settings. DragComplete is overridden to do nothing, so a drop neither snaps, aborts
 * nor completes the action. If the node has no spline, the drag runs without one.
 */
using System.Collections;
using BookPlayer.Components;

namespace BookPlayer.Actions
{
	public class DragPathAction : DragAction
	{
		public BookPlayer.Components.SplineComponent spline;
		public bool local;
		public bool pingpong;
		public bool offset;
		public float speed;
		public float elastic;
		/// <summary>
		/// Separate from the base class's private field; both read min_distance, and
		/// IsValidDropPosition uses the base copy.
		/// </summary>
		public float minDistance;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			local = data.Get<bool>("local", false);
			elastic = data.GetFloat("elastic", 0f);
			pingpong = data.Get<bool>("pingpong", false);
			speed = data.GetFloat("speed", 1f);
			minDistance = data.GetFloat("min_distance", 1f);
			offset = data.Get<bool>("offset", false);
		}
		
		public override void Start()
		{
			base.Start();

			// The spline comes only from targetNode, even when there are several targets.
			spline = targetNode.GetComponent<BookPlayer.Components.SplineComponent>();

			if(spline == null) return;

			for(int i = 0; i < dragAndDrops.Length; i++)
			{
				if(dragAndDrops[i] != null) dragAndDrops[i].spline = spline;
			}
		}

		public override void DragComplete(DragAndDrop dragAndDrop, Node node, UnityEngine.Vector3 startPosition, UnityEngine.Vector3 currentPosition)
		{
			//Do nothing
		}
	}
}
