/*
 * ComponentAction groups child actions. When started, it fires Start on its ComponentInAction
 * children. Stopping it, or completing it with stop_on_complete set, stops every descendant.
 * ComponentOutAction completes its parent when it starts or when its Complete method is invoked.
 */
using UnityEngine;
using System.Collections;

namespace BookPlayer.Actions
{
	public class ComponentAction: BaseAction
	{
		bool stopOnComplete;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			stopOnComplete = data.Get<bool>("stop_on_complete", false);
		}

		public override void Initialize(BaseAction action)
		{
			base.Initialize(action);

			// The source must be a ComponentAction; otherwise the cast throws.
			stopOnComplete = ((ComponentAction)action).stopOnComplete;
		}

		public override void Start()
		{
			base.Start();

			if(actions != null)
			{
				foreach(BaseAction action in actions)
				{
					if(action is ComponentInAction)
					{
						action.InvokeRelations("Start");
					}
				}
			}
		}

		public override void Stop()
		{
			base.Stop();

			StopAction(this);
		}

		public override void Complete()
		{
			if(stopOnComplete)
			{
				StopAction(this);
			}

			base.Complete();
		}

		/// <summary>
		/// Depth-first: each child is stopped before its own children.
		/// </summary>
		void StopAction(BaseAction action)
		{
			if(action.actions != null)
			{
				foreach(BaseAction childAction in action.actions)
				{
					childAction.StopPlaying();

					StopAction(childAction);
				}
			}
		}
	}

	public class ComponentInAction: BaseAction
	{

	}

	public class ComponentOutAction: BaseAction
	{
		public override void InvokeMethod(string name)
		{
			base.InvokeMethod(name);
			
			if(name == "Complete")
			{
				parent.Complete();
			}
		}
		
		public override void Start()
		{
			base.Start();

			if(parent != null)
			{
				parent.Complete();
			}
		}
	}
}
