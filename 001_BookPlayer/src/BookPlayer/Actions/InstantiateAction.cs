/*
 * Spawns copies of its target node at given positions while active, under a chosen parent object,
 * or the scene by default. Each copy gets an InstantiatedObject component and clones of every
 * ParticlesAction, TransformAction and HideShowAction that targets the template, so each copy runs
 * its own animations; the component starts them in Unity's Start. Start and StopPlaying switch
 * isActive, which gates Instantiate. ResetAction destroys all copies, and with the unique flag
 * Awake hides the template and cancels auto-start for other actions that target it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.Actions
{

	[System.Serializable]
	public class InstantiateAction : BaseAction
	{	

		/// <summary>
		/// Instantiate returns null while this is false.
		/// </summary>
		public bool isActive;
		/// <summary>
		/// Seconds a removed copy stays before it is destroyed; particle clones are stopped earlier
		/// within this time.
		/// </summary>
		public float delay;

		private BaseBehaviour parentObject = null;

		/// <summary>
		/// Live copies, oldest first; the list is created by ResetAction and Instantiate adds to
		/// it.
		/// </summary>
		private List<InstantiatedObject> objects;

		/// <summary>
		/// A negative id, the default -1, means the scene is the parent.
		/// </summary>
		private int parentObjectId;
		private bool isUnique;

		public InstantiateAction ()
		{
			
		}

		public override void Initialize (Hashtable data)
		{	
			base.Initialize (data);
			
			parentObjectId = data.Get<int>("parent", -1);
			isUnique = data.Get<bool> ("unique", false);

		}

		public override void Start ()
		{	
			base.Start ();
			
			this.isActive = true;
		}
		
		public override void StopPlaying ()
		{
			base.StopPlaying ();
			
			this.isActive = false;
		}

		public override void Prepare ()
		{
			base.Prepare ();

			if (parentObjectId >= 0) {
				parentObject = project.references [parentObjectId] as BaseBehaviour;
			}

			if (this.parentObject == null) {
				this.parentObject = this.scene;
			}
		}

		public override void Awake ()
		{
			base.Awake ();

			// Other auto-start actions that target the template, singly or in their target array,
			// are cancelled.
			if (this.isUnique && this.targetNode != null) {
				this.targetNode.Visible=false;

				foreach (BaseAction a in this.scene.allSceneActions) {
					if (!a.autoStart || a == this) continue;
					if (a.targetNode == this.targetNode) {
						a.autoStart = false;
					} else if (a.targetNodes !=null && Array.IndexOf (a.targetNodes, this.targetNode) >= 0) {
						a.autoStart = false;
					}
				}
			}
		}

		public override void ResetAction ()
		{
			base.ResetAction ();

			// The first reset creates the list; later resets destroy every copy immediately.
			if (objects == null)
			{
				objects = new List<InstantiatedObject>();			
			} else 
			{
				if(objects!=null)
				{
					objects.ForEach( delegate(InstantiatedObject o){
						o.InstantRemove();
					});
				}
				
				objects.Clear();
			}
		}
		
		public virtual InstantiatedObject Instantiate (Vector3 position)
		{
			if (this.parentObject == null || this.targetNode == null || !this.isActive)
			{
				return null;
			}
			
			// The template's data gets a replaced components table, with an empty frame_animation
			// or mesh entry, before the copy is built from it; particle templates keep their data.
			if (this.targetNode.meshComponent != null)
			{
				if (this.targetNode.meshComponent is Components.FrameAnimationComponent) {
					
					this.targetNode.data ["components"] = new Hashtable {
						{ "frame_animation", new Hashtable()}
					};
					
				} else if (this.targetNode.meshComponent is Components.ParticlesComponent) {
					
					
				} else if (this.targetNode.meshComponent != null) {
					
					this.targetNode.data ["components"] = new Hashtable {
						{ "mesh", new Hashtable()}
					};
					
				}			
			}
			
			targetNode.Visible = false;
			
			// The copy is built from the template's data under the parent, reset, and has its mesh
			// initialized from the template's mesh.
			Node instanceNode = parentObject.CreateChild<Node> (targetNode.data);

			instanceNode.Reset ();

			if (instanceNode.meshComponent != null && this.targetNode.meshComponent != null) {
				instanceNode.meshComponent.Initialize (this.targetNode.meshComponent);
			}

			// Registered in the parent's instantiatedChildren; InstantRemove unregisters it.
			if (this.parentObject.instantiatedChildren == null) {
				this.parentObject.instantiatedChildren = new List<BaseBehaviour>();
			}
			this.parentObject.instantiatedChildren.Add (instanceNode);
			
			InstantiatedObject instantiatedObject = instanceNode.gameObject.AddComponent<InstantiatedObject>();
			instantiatedObject.action = this;
			instantiatedObject.node = instanceNode;

			
			instanceNode.Visible = true;
			instanceNode.transform.position = position;
			
			if (this.targetNode.meshComponent != null)
			{
				instanceNode.meshComponent.RendererSortingOrder = this.targetNode.meshComponent.RendererSortingOrder;
			}
			
			// Each matching action is cloned through Initialize(a). Its relations and target ids
			// are cleared so the clone drives only this copy, it is prepared and awakened, and
			// then it is pointed at the copy's Node.
			scene.allSceneActions.ForEach(delegate(BaseAction a) {
				
				if (a.targetObjectId == this.targetObjectId || (a.targetObjectIds != null && Array.IndexOf (a.targetObjectIds, this.targetObjectId) >= 0)) {
					
					BaseAction action = null;
					
					if (a is ParticlesAction) {
						action = new ParticlesAction();
					} else if (a is TransformAction) {
						action = new TransformAction();
					} else if (a is HideShowAction) {
						action = new HideShowAction();
					}
					
					if (action != null) {
						
						action.scene = scene;
						action.player = player;
						action.project = project;
						
						action.Initialize(a);
						
						action.relations = null;
						action.targetObjectId = -1;
						action.targetObjectIds = null;
						
						action.Prepare ();
						
						action.Awake();
						
						action.targetNode = instantiatedObject.GetComponent<Node> ();
						action.targetNodes = new Node[] { action.targetNode };
						
						instantiatedObject.actions.Add(action);
						
					}
					
				}
				
			});
			
			objects.Add(instantiatedObject);
			
			// At most ten copies are kept live; an eleventh starts removal of the oldest, which leaves the list at once.
			if (objects.Count>10)
			{
				objects[0].Remove();
				objects.RemoveAt(0);
			}

			return instantiatedObject;
		}

		public class InstantiatedObject : MonoBehaviour
		{
			public Node node;
			public InstantiateAction action;
			
			public List<BaseAction> actions = new List<BaseAction> ();
			
			public InstantiatedObject ()
			{
				
			}
			
			/// <summary>
			/// Unity calls this once before the component's first Update, so the cloned actions
			/// begin on the copy's first frame.
			/// </summary>
			void Start ()
			{
				if (actions != null)
				{
					this.actions.ForEach (delegate(BaseAction a) {
						a.Start ();
					});
				}
			}
			
			public void SetPosition (Vector3 position)
			{
				this.transform.position = position;
			}
			
			/// <summary>
			/// Each particle clone is stopped early by its MaxLifeTime. For example, delay 3 with
			/// lifetime 1 stops emitting at 2 s and destroys the copy at 3 s, and a lifetime longer
			/// than the delay stops it at once. After the delay the copy is removed and dropped
			/// from the list; when Instantiate has already dropped it, the search finds nothing.
			/// </summary>
			public void Remove ()
			{
				var delay = this.action.delay;

				if(actions != null)
				{
					this.actions.ForEach(delegate(BaseAction a)
					{
						var particlesAction = a as ParticlesAction;

						if(particlesAction != null && particlesAction.targetNode != null && particlesAction.targetNode.particlesComponent != null )
						{
							Tween.Delay(Mathf.Max(delay - particlesAction.targetNode.particlesComponent.MaxLifeTime, 0.0f), new Action(a.Stop)).Target(this).Start();
						}
					});
				}

				Tween.Delay(delay, delegate {
					
					this.InstantRemove ();
					
					for (int i = 0; i < action.objects.Count; i++) {
						if (action.objects [i] == this) {
							action.objects.RemoveAt (i);
							break;
						}
					}
					
				}).Target(this).Start();
				
			}
			
			/// <summary>
			/// Stops tweens targeting this object, which include pending Remove delays, unregisters
			/// the node from the parent's children and destroys the GameObject.
			/// </summary>
			public void InstantRemove ()
			{
				Tween.Stop (this);

				if (this.action != null && this.action.parentObject != null && this.action.parentObject.instantiatedChildren != null) {
					this.action.parentObject.instantiatedChildren.Remove(this.node);
				}

				GameObject.Destroy (this.gameObject);
			}
		}
	}
}
