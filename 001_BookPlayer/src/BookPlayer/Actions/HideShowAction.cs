/*
 * Hides, shows or toggles target nodes by fading their opacity, tagging each fade "opacity" so
 * that a new run can stop older fades on the same nodes. For auto-started zero-time actions not
 * inside a ComponentAction, Awake applies a hide or a toggle before the first frame. Start runs
 * AnimateOpacity on each node and counts the callbacks down so that Complete is called once. A
 * zero time becomes a fade lasting one 60 fps frame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
	[System.Serializable]
	public class HideShowAction : BaseAction
	{	
		/// <summary>
		/// Set from action_type; an unmatched string leaves the enum default, Hide.
		/// </summary>
		private ActionType actionType;
		
		/// <summary>
		/// True while a fade tween started by this action is running; Stop only acts while it is
		/// set.
		/// </summary>
		private bool isPlaying;
		
		/// <summary>
		/// Set once Awake has already flipped visibility, so the first toggle fades toward the new
		/// visibility instead of reading opacity; Start clears it.
		/// </summary>
		private bool toggledAtAwake;

		public HideShowAction ()
		{
			
		}
		
		public override void Initialize (Hashtable data)
		{	
			base.Initialize (data);
			
			string str = (string)data["action_type"];
			
			switch (str) {
			case "hide":
				actionType = ActionType.Hide;
				break;
			case "show":
				actionType = ActionType.Show;
				break;
			case "hideAndShow":
				actionType = ActionType.Toggle;
				break;
			}
		}
		
		/// <summary>
		/// Copies actionType from the source on top of the base copy, which InstantiateAction
		/// relies on when it clones actions for a copy.
		/// </summary>
		public override void Initialize (BaseAction action)
		{
			base.Initialize(action);
			
			HideShowAction specificAction = action as HideShowAction;
			
			if (specificAction != null)
			{
				this.actionType = specificAction.actionType;
			}
		}
		
		public override void Awake ()
		{
			base.Awake ();
			
			// Only Hide and Toggle are applied early; Show waits for Start.
			if ( autoStart && !(parent is ComponentAction) && time == 0.0f && targetNodes != null)
			{
				switch(actionType)
				{
				case ActionType.Hide:
					foreach(Node node in targetNodes)
					{
						node.Visible = false;
					}						
					break;						
				case ActionType.Toggle:
					foreach(Node node in targetNodes)
					{
						node.Visible = !node.Visible;
					}
					toggledAtAwake = true;
					break;
				}
			} 
		}
		
		/// <summary>
		/// Older fades are stopped before base.Start, so each new fade starts from the node's
		/// current opacity.
		/// </summary>
		public override void Start ()
		{	
			if(isPlaying && targetNodes != null)
			{
				foreach(Node node in targetNodes)
				{
					Tween.Stop (node, "opacity");
				}
			}
			
			if (targetNodes != null) {
				
				foreach(Node node in targetNodes)
				{
					if(node != null )
					{
						Tween.Stop (node, "opacity");
					}
				}

				
				base.Start ();
				
				// Each node's callback decrements count, and the one that reaches zero calls
				// Complete; null nodes call back at once.
				int count = targetNodes.Length;
				
				foreach(Node node in targetNodes)
				{
					AnimateOpacity(node, delegate {
						
						count--;
						if (time != 0.0f)
						{
							if (count==0)
							{
								Complete();
							}
						}
						
					});
				}
				
				toggledAtAwake = false;
				
				// For an instant action whose targets are all null the callbacks do not call
				// Complete, and Complete is called once here instead.
				if (time == 0.0f)
				{
					Complete();
				}
			} 
			else 
			{
				base.Start();
				
				Complete ();
			}
			
		}	
		
		public override void StopPlaying ()
		{
			if(targetNodes != null)
			{
				foreach(Node node in targetNodes)
				{
					Tween.Stop(node, "opacity");
				}
			}
			
			isPlaying = false;
		}
		
		public override void Stop ()
		{			
			if (this.isPlaying)
			{
				StopPlaying();
				InvokeRelations("Stop");
			}			
		}
		
		private void AnimateOpacity (Node node, Action onComplete)
		{
			if (node == null)
			{
				onComplete ();
				return;
			}
			
			// 0.01666667 is 1/60. It is stored in the field, so later nodes and Start's callbacks
			// see a nonzero time.
			if (time == 0.0f) time = 0.01666667f; 
			
			// A hidden node starts its fade from opacity 0.
			if (time != 0.0f && !node.Visible)
			{
				node.Opacity = 0.0f;
			}
			
			if (actionType == ActionType.Show)
			{
				node.Visible = true;
			}
			
			float targetOpacity = (actionType == ActionType.Hide ) ? 0.0f : 1.0f;
			
			if(actionType == ActionType.Toggle)
			{
				// Toggle treats a node above half opacity as shown and fades it out, otherwise
				// fades it in; after the Awake flip it follows the node's visibility.
				targetOpacity = toggledAtAwake ? (node.Visible ? 1.0f : 0.0f) : ((node.Opacity > 0.5f) ? 0.0f : 1.0f);
				
				// A node fading in is made visible first, so the fade can be seen.
				if (targetOpacity == 1.0f)
					node.Visible = true;
			}
			
			if (time == 0.0f)
			{
				node.Opacity = targetOpacity;
				
				if (actionType == ActionType.Hide )	
					node.Visible = false;
				
				onComplete();
				
				return;
			}
			
			isPlaying = true;
			
			// The tween runs from the current opacity to the target and is tagged "opacity" so
			// that Start and StopPlaying can stop it by node.
			Tween.Base tween = Tween.Value(time, 0.0f)
				.From(node.Opacity)
				.To(targetOpacity)
				.OnUpdate(delegate(float f) {
					
					node.Opacity = f;
					
				})
				.Tags("opacity", this.scene.tweenSceneTag)
				.Target(node)
				.OnComplete(delegate() {
					
					// A hide, or a toggle that fades out, leaves the node invisible after the fade
					// ends.
					if (actionType == ActionType.Hide || (actionType == ActionType.Toggle && targetOpacity == 0.0f) )
					{
						node.Visible = false;
					}
					
					isPlaying = false;
					onComplete ();
					
				})
				.Start();
			
			if (scene.IsPaused)
			{
				tween.Pause();
			}
			
		}	
		
		private enum ActionType
		{
			Hide,
			Show,
			Toggle
		};
	}
}
