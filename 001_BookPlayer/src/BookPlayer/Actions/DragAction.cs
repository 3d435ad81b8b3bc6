/*
 * Makes target nodes draggable by adding a DragAndDrop component to each node on Start; that
 * component calls back DragStart and DragComplete. A drop within half of min_distance of
 * target_vector tweens the node onto the target and completes the action. Otherwise Abort fires;
 * when no area is set, the node first tweens back to its starting local position. StopPlaying
 * removes the components, releases the collider references and clears the stored positions.
 */
using System;
using System.Collections;
using UnityEngine;
using BookPlayer.Components;

namespace BookPlayer.Actions
{
	public class DragAction: BaseAction
	{
		protected Vector3[] startPosition;
		protected Vector3[] startLocalPosition;

		protected DragAndDrop[] dragAndDrops;

		protected Tween.Base tween;

		/// <summary>
		/// Tap zone of the object given by area_object_id, passed to each DragAndDrop; only looked
		/// up when that id is present in the references.
		/// </summary>
		protected TapZoneComponent area;

		Vector3 targetVector;
		float minDistance;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			
			targetVector = data.Get<Vector3>("target_vector", Vector3.zero);
			minDistance = data.GetFloat("min_distance", 1f);

			int id = data.Get<int>("area_object_id", -1);

			if(id >= 0 && project.references.ContainsKey(id))
			{
				area = (project.references[id] as BaseBehaviour).tapZoneComponent;
			}
		}

		public override void Start()
		{
			// A non-null dragAndDrops means a drag is already set up, so a repeated Start does
			// nothing until StopPlaying.
			if(targetNodes != null && dragAndDrops == null)
			{
				// StopPlaying clears these, so the positions are captured again on every fresh
				// start.
				if(startPosition == null)
				{
					startPosition = new Vector3[targetNodes.Length];
					startLocalPosition = new Vector3[targetNodes.Length];

					for(int i = 0; i < targetNodes.Length; i++)
					{
						startPosition[i] = targetNodes[i].transform.position;
						startLocalPosition[i] = targetNodes[i].transform.localPosition;
					}
				}

				dragAndDrops = new DragAndDrop[targetNodes.Length];

				for(int i = 0; i < targetNodes.Length; i++)
				{
					Node targetNode = targetNodes[i];

					// Nodes without a mesh get no component and leave a null slot.
					if(targetNode.meshComponent == null) continue;

					DragAndDrop dragAndDrop = targetNode.gameObject.AddComponent<DragAndDrop>();
					
					dragAndDrop.index = i;
					dragAndDrop.area = area;
					dragAndDrop.startPosition = startPosition[i];
					dragAndDrop.endPosition = targetVector;
					dragAndDrop.node = targetNode;
					dragAndDrop.dragAction = this;
					
					dragAndDrops[i] = dragAndDrop;

					// Balanced by the decrement in StopPlaying.
					targetNode.meshComponent.ColliderReferenceCount++;
				}
			}
		}
		
		public override void StopPlaying()
		{
			if(dragAndDrops != null)
			{
				for(int i = 0; i < dragAndDrops.Length; i++)
				{
					// ReferenceEquals ignores Unity's destroyed-object check, so components
					// already destroyed after a successful drop still release their collider
					// count; only live ones are destroyed.
					if(!ReferenceEquals(dragAndDrops[i], null))
					{
						Tween.Stop(targetNodes[i], "drag-and-drop");
						
						dragAndDrops[i].node.meshComponent.ColliderReferenceCount--;
						
						if(dragAndDrops[i] != null) UnityEngine.Object.Destroy(dragAndDrops[i]);
					}
				}
				
				dragAndDrops = null;
			}

			startPosition = null;
			startLocalPosition = null;
		}

		public virtual void DragStart(DragAndDrop dragAndDrop, Node node)
		{
			Tween.Stop(node.transform);

			// Raises the node's sorting shift by 100 while it is dragged; it goes back to 0 when
			// the drag ends.
			SetShiftOrder(node, 100);

			InvokeRelations("Start");
		}

		public virtual bool IsValidDropPosition(Vector3 position)
		{
			if(scene.type != Scene.Type.Scene3D)
			{
				// Outside 3D scenes depth is ignored. Example: min_distance 1, target (2,0,0) and
				// drop (2.3,0.3,5) give a distance of about 0.42, within 0.5, so the drop is
				// valid.
				position.z = targetVector.z;
			}

			return (position - targetVector).magnitude <= minDistance / 2.0f;
		}

		public virtual void DragComplete(DragAndDrop dragAndDrop, Node node, Vector3 startPosition, Vector3 currentPosition)
		{
			if(IsValidDropPosition(currentPosition))
			{
				// Removing the component prevents dragging the node again after a successful drop.
				UnityEngine.Object.Destroy(dragAndDrop);

				Tween.Move(node.transform, time, 0f)
				.To(targetVector).Global
				.Ease(Tween.Ease.easeOutQuad)
				.Tags("drag-and-drop")
				.OnFinal(() =>
				{
					SetShiftOrder(node, 0);
				})
				.OnComplete(Complete).Start();
			}
			else
			{
				// With an area set, the node stays where it was dropped and Abort fires at once.
				if(area != null)
				{
					SetShiftOrder(node, 0);	
					
					InvokeRelations("Abort");
				}
				else
				{
					// Returns to the stored local position, whereas a success moves to
					// targetVector in world space.
					Tween.Move(node.transform, time, 0f)
					.To(startLocalPosition[dragAndDrop.index])
					.Ease(Tween.Ease.easeOutQuad)
					.Tags("drag-and-drop")
					.OnFinal(() =>
					{
					    SetShiftOrder(node, 0);
					})
					.OnComplete(() =>
					{
						InvokeRelations("Abort");
					})
					.Start();
				}
			}
		}

		protected virtual void SetShiftOrder(Node node, int order)
		{
			if(node != null)
			{
				// Every mesh in the node's hierarchy gets the shift and is repositioned in the
				// render order.
				MeshComponent[] gameObjects = node.GetComponentsInChildren<BookPlayer.Components.MeshComponent>();
				
				foreach(BookPlayer.Components.MeshComponent gameObject in gameObjects)
				{
					gameObject.shiftSortingOrder = order;

					node.player.renderOrderManager.UpdatePosition(gameObject);
				}
			}
		}
	}
}
