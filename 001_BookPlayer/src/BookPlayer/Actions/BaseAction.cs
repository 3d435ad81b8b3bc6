/*
 * Base class for actions built from parsed data that link to each other through named points.
 * Initialize reads the relations, duration and target object ids. Prepare turns those ids into
 * nodes via project.references and recurses into child actions; Awake does the same walk, and
 * AutoStart does it only for GroupAction. Start, Stop and Complete fire InvokeRelations with their
 * own exit-point name, which calls InvokeMethod on each linked action. A static counter shared by
 * every action and reset each rendered frame limits chained invocations so that cycles cannot run
 * forever.
 */
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
	public class BaseAction
	{
		public int id;
		public Player player;
		public Project project;
		public Scene scene;
		public BaseAction parent;
		public BaseAction[] actions;

		public Relation[] relations;

		public float time;

		/// <summary>
		/// A value of -1 means no single target; Prepare resolves it only when it is 0 or more.
		/// </summary>
		public int targetObjectId = -1;
		public Node targetNode;
		public Node[] targetNodes;

		public bool autoStart;

		public int[] targetObjectIds;

		/// <summary>
		/// Set to the invoking action only while InvokeMethod runs inside InvokeRelations, and
		/// cleared again by Prepare and AutoStart.
		/// </summary>
		protected BaseAction callingAction;

		// statics
		public static int recursionCount = 0;
		/// <summary>
		/// The frame in which recursionCount was last reset; both counters are static, so they are
		/// shared across all actions.
		/// </summary>
		public static int renderedFrameCount = 0;
		public const int MAX_RECURSION_COUNT = 1000;
		
		public virtual void Initialize(Hashtable data)
		{
			var relationsj = data["relations"] as ArrayList;
			if(relationsj != null) {
				relations = new Relation[relationsj.Count];
				for(var i = 0; i < relations.Length; i++) {
					var relationj = relationsj[i] as Hashtable;

					var relation = new Relation();
					// The relation's direct action reference is not set here, so InvokeRelations
					// looks it up by actionId in project.references.
					relation.actionId = relationj.Get<int>("action");
					relation.inPoint = relationj.Get<string>("in");
					relation.exitPoint = relationj.Get<string>("out");

					relations[i] = relation;
				}
			}

			if(data.ContainsKey("time")) {
				time = data.GetFloat("time");
			}

			var objectsj = data["objects"] as ArrayList;
			if(objectsj != null) {
				targetObjectIds = new int[objectsj.Count];
				for(var i = 0; i < targetObjectIds.Length; i++) {
					targetObjectIds[i] = (int)objectsj[i];
				}
			}

			// A missing "object" key yields -1, which means no single target.
			targetObjectId = data.Get<int>("object", -1);
		}
		
		public virtual void Initialize(BaseAction action)
		{
			relations = action.relations;
			time = action.time;
			targetObjectId = action.targetObjectId;
			targetObjectIds = action.targetObjectIds;
		}
		
		public virtual void Prepare()
		{
			callingAction = null;
			
			if(targetObjectId >= 0) {
				targetNode = project.references[targetObjectId] as Node;
			}
			if(targetObjectIds != null) {
				// References that are not Node become null and are filtered out on the next line,
				// so targetNodes can be shorter than targetObjectIds.
				targetNodes = System.Array.ConvertAll(targetObjectIds, id => project.references[id] as Node);
				targetNodes = System.Array.FindAll(targetNodes, n => n != null);
			} else {
				targetNodes = new Node[0];
			}

			// prepare child actions
			if(actions != null) {
				foreach(var action in actions) {
					if(action != null) {
						action.Prepare();
					}
				}
			}
		}
		
		public virtual void Awake()
		{
			// awake child actions
			if(actions != null) {
				foreach(var action in actions) {
					if(action != null) {
						action.Awake();
					}
				}
			}
		}
		
		public virtual void AutoStart()
		{
			callingAction = null;
			
			if(autoStart) {
				Start();
			}

			if(this is GroupAction && actions != null) {
				foreach(var action in actions) {
					if(action != null) {
						action.AutoStart();
					}
				}
			}
		}
		
		public bool HasRelation(string exitPoint)
		{
			return relations != null &&
					System.Array.Exists(relations, r => r.exitPoint == exitPoint);
		}

		public void InvokeRelations(string exitPoint)
		{
			if(relations == null) {
				return;
			}

			foreach(var relation in relations) {
				if(relation.exitPoint == exitPoint) {
					var action = relation.action == null
								 ? project.references[relation.actionId] as BaseAction
								 : relation.action;
					if(action != null) {
						// The counter is never decremented, so it counts every invocation in a
						// frame, not nesting depth; the 1001st in one frame logs an error and
						// skips the rest of this loop.
						int frame = Time.renderedFrameCount;
						if(frame != renderedFrameCount) {
							recursionCount = 0;
							renderedFrameCount = frame;
						}
						recursionCount++;
						if(recursionCount > MAX_RECURSION_COUNT) {
							Debug.LogError("Actions cycling detected");
							return;
						}
						action.callingAction = this;
						action.InvokeMethod(relation.inPoint);
						action.callingAction = null;
					}
				}
			}
		}

		/// <summary>
		/// "On" and "Off" are aliases for Start and Stop, and any other name is ignored.
		/// </summary>
		public virtual void InvokeMethod(string name)
		{
			if(name == "Start" || name == "On") {
				Start();
				return;
			}
			if(name == "Stop" || name == "Off") {
				Stop();
				return;
			}
			if(name == "In") {
				In();
				return;
			}
		}

		public virtual void StopPlaying()
		{
		}
		
		public virtual void In()
		{
		}

		public virtual void Start()
		{
			InvokeRelations("Start");
		}

		public virtual void Stop()
		{
			// Stop and Complete both end playback first and only then fire their relations.
			StopPlaying();
			InvokeRelations("Stop");
		}
		
		public virtual void Complete()
		{
			StopPlaying();
			InvokeRelations("Complete");
		}
		
		public virtual void ResetAction()
		{
			StopPlaying();

			if(actions != null) {
				foreach(var action in actions) {
					action.ResetAction();
				}
			}
		}
		
		public virtual void Pause()
		{
			// This pauses every tween carrying the scene tag, not only this action's.
			Tween.Pause(scene.tweenSceneTag);
		}
		
		public virtual void Unpause()
		{
			Tween.Unpause(scene.tweenSceneTag);
		}
		
		public virtual void Update()
		{
			// reserved for derived classes
		}
	}
}
