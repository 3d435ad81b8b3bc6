/*
 * Lets the user influence a target node in one of two modes. Spin adds an InfluenceRotator
 * configured from the physics values and prepares the tweens of TransformActions linked on the
 * "Update" exit, so that UpdateSpinProgress can set their progress. Move registers a pointer-click
 * EventTrigger entry; a click is projected onto the node's plane, and SetMovePosition retargets
 * and starts each linked TransformAction. Both modes raise the mesh's ColliderReferenceCount, and
 * StopPlaying lowers it when it removes the entry or the rotator. Start calls StopPlaying first so
 * that restarts do not stack either one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BookPlayer.Components;

namespace BookPlayer.Actions
{
	[System.Serializable]
	public class InfluenceAction : BaseAction
	{	
		/// <summary>
		/// An unmatched influence_type leaves the enum default, Spin.
		/// </summary>
		private Type type;
		private InfluenceRotator rotator;

		/// <summary>
		/// One tween array per linked TransformAction; it is built on the first spin Start and
		/// reused afterwards.
		/// </summary>
		private List<Tween.Base[]> tweens;

		/// <summary>
		/// Created once and reused, so StopPlaying can find this exact entry in the trigger list
		/// and remove it.
		/// </summary>
		private UnityEngine.EventSystems.EventTrigger.Entry entry;

		#region Serialized

		private float friction;
		private float sleepVelocity;
		/// <summary>
		/// Besides configuring the rotator, a nonzero maxVelocity sets the duration of move
		/// animations.
		/// </summary>
		private float maxVelocity;
		private float minVelocity;
		private float minForStop;
		
		private bool banRotation;
		private bool banX;
		private bool banY;

		#endregion

		public InfluenceAction ()
		{
			
		}

		public override void Initialize (Hashtable data)
		{	
			base.Initialize (data);

			string typeString = data.Get<string>("influence_type");

			switch (typeString) {
				case "spin":
					this.type = Type.Spin;
					break;
				case "move":
					this.type = Type.Move;
					break;
			}

			friction = data.GetFloat("friction", 0.0f);
			sleepVelocity = data.GetFloat("sleep_velocity", 0.0f);
			maxVelocity = data.GetFloat("max_velocity", 0.0f);
			minVelocity = data.GetFloat("min_velocity", 0.0f);
			minForStop = data.GetFloat("min_for_stop", 0.0f);

			banRotation = data.Get<bool>("ban_rotation", false);
			banX = data.Get<bool>("ban_x", false);
			banY = data.Get<bool>("ban_y", false);
		}

		public override void Start ()
		{
			StopPlaying ();

			if (this.targetNode != null && this.targetNode.meshComponent != null) {

				if (this.type == Type.Spin) {

					this.targetNode.meshComponent.ColliderReferenceCount++;

					rotator = targetNode.gameObject.AddComponent<InfluenceRotator> ();

					rotator.node = targetNode;
					rotator.action = this;
					rotator.friction = friction;
					rotator.sleepVelocity = sleepVelocity;
					rotator.maxVelocity = maxVelocity;
					rotator.minVelocity = minVelocity;
					rotator.minForStop = minForStop;

					// Each linked TransformAction's tweens are built once, started and stopped at
					// once, and afterwards driven only through SetProgress.
					if (tweens == null && relations != null) {

						tweens = new List<Tween.Base[]>();

						foreach (Relation relation in relations) {
							
							if (relation.exitPoint == "Update") {
								
								var action = project.references [relation.actionId] as TransformAction;
								
								if (action != null) {
									
									var actionTweens = action.SetupTweens ();
									
									foreach (Tween.Base actionTween in actionTweens) {
										actionTween.Start ();
										actionTween.Stop ();
									}
									
									tweens.Add (actionTweens);
									
								}
								
							}
							
						}
					}
				} else {

					if(entry == null) {
						
						entry = new UnityEngine.EventSystems.EventTrigger.Entry();
						entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerClick;
						entry.callback = new UnityEngine.EventSystems.EventTrigger.TriggerEvent ();
						
						entry.callback.AddListener ((UnityEngine.EventSystems.BaseEventData baseEventData) => {

							var e = baseEventData as UnityEngine.EventSystems.PointerEventData;
	
							// A ray from the pressing camera through the click point is
							// intersected with the plane through the node that faces along its
							// forward axis; a click that misses the plane does nothing.
							var ray = e.pressEventCamera.ScreenPointToRay(e.position);

							var plane = new Plane(-targetNode.transform.forward, targetNode.transform.position);

							float distance;

							if(plane.Raycast(ray, out distance)) {

								var pos = ray.GetPoint(distance);

								SetMovePosition(pos);

							}



						});
						
					}

					// An EventTrigger already on the node is reused; otherwise one is added.
					UnityEngine.EventSystems.EventTrigger trigger = targetNode.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();

					if( trigger == null ) {

						trigger = targetNode.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();

					}

					trigger.triggers.Add (entry);

					this.targetNode.meshComponent.ColliderReferenceCount++;

					// Linked transforms are stopped, so they only run when a click retargets them.
					foreach (Relation relation in relations) {
						
						if (relation.exitPoint == "Update") {
							
							var action = project.references [relation.actionId] as TransformAction;
							
							if (action != null) {
								
								action.StopPlaying();
								
							}
							
						}
						
					}

				}

			}
		}

		public override void StopPlaying ()
		{

			if (entry != null && targetNode != null) {

				UnityEngine.EventSystems.EventTrigger trigger = targetNode.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();

				// The count is lowered only when the entry was actually present, which keeps
				// increments and decrements paired.
				if( trigger != null && trigger.triggers.Contains(entry) ) {

					trigger.triggers.Remove(entry);

					this.targetNode.meshComponent.ColliderReferenceCount--;

				}

			}

			if (rotator != null) {

	 			// Only spin mode added a collider reference for the rotator, so only spin mode
	 			// removes one here.
	 			if (this.targetNode != null && this.targetNode.meshComponent != null && type == Type.Spin) {
					this.targetNode.meshComponent.ColliderReferenceCount--;
				}

				GameObject.Destroy (rotator);

				rotator = null;
			}

			base.StopPlaying ();

		}

		/// <summary>
		/// Fires the "Start" relations, then moves the first target node of each TransformAction
		/// linked on "Update" toward the clicked point.
		/// </summary>
		private void SetMovePosition(Vector3 position) {

			this.InvokeRelations ("Start");

			foreach (Relation relation in relations) {
				if (relation.exitPoint == "Update") {
					var action = project.references [relation.actionId] as TransformAction;
					if (action != null) {

						if(action.targetNodes != null && action.targetNodes.Length > 0 && action.targetNodes[0] != null) {

							var startPosition = action.targetNodes[0].transform.position;

							if(!banRotation) {

								var angle = action.targetNodes[0].transform.localEulerAngles;

								// The node faces y = 0 when the point lies to the left of its
								// start position, and 180 otherwise.
								angle.y = (startPosition.x > position.x) ? 0 : 180;

								action.targetNodes[0].transform.localEulerAngles = angle;

							}

							// A banned axis keeps the node's current coordinate, so it moves along
							// the other axis only.
							if(banX) {

								position.x = startPosition.x;

							}

							if(banY) {

								position.y = startPosition.y;

							}

							var distance = Vector3.Distance(startPosition, position);

							action.StopPlaying();

							// The target is an absolute world position, with initialVector
							// cleared.
							action.targetVector = position;
							action.isLocal = false;
							action.initialVector = null;

							if(maxVelocity != 0) {

								// For example, a distance of 6 with maxVelocity 3 gives a 2-second
								// move; with zero the action keeps its own time.
								action.time = distance / maxVelocity;

							}

							action.Start();

						}

					}
				}
			}
		}

		/// <summary>
		/// Sets the same progress on every prepared tween; nothing happens before a spin Start has
		/// built the list.
		/// </summary>
		public void UpdateSpinProgress(float progress) {
			if ( tweens != null )
			{
				tweens.ForEach( delegate(Tween.Base[] ts){
					foreach (Tween.Base actionTween in ts) {
						actionTween.SetProgress (progress);
					}
				});
			}
		}

		private enum Type
		{	
			Spin,
			Move,
		};
		
		
	}
}
