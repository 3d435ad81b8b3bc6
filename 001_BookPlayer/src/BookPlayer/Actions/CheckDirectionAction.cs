/*
 * Reports how the target node moved between successive Starts: the first Start only records its
 * position, and each later one fires "None" or one horizontal and one vertical relation, then
 * updates the position and fires "Start".
 */
using UnityEngine;

namespace BookPlayer.Actions
{
	public class CheckDirectionAction : BaseAction {
		Vector3 position;
		bool hasPosition;

		public override void Start()
		{
			if(targetNode == null) {
				base.Start();
				return;
			}

			if(!hasPosition) {
				hasPosition = true;
				position = targetNode.transform.position;
			} else {
				// Converting to Vector2 drops z, so movement only in depth counts as "None"; a
				// move of (+1, -2) fires "Right" and then "Down".
				Vector2 delta = targetNode.transform.position - position;

				if(delta.sqrMagnitude == 0) {
					InvokeRelations("None");
				} else {

					if(delta.x > 0) {
						InvokeRelations("Right");
					} else if(delta.x < 0) {
						InvokeRelations("Left");
					}

					if(delta.y > 0) {
						InvokeRelations("Up");
					} else if(delta.y < 0) {
						InvokeRelations("Down");
					}
				}
				
				position = targetNode.transform.position;
				base.Start();
			}
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			
			// Clearing the flag makes the next Start record the position again instead of
			// comparing.
			hasPosition = false;
		}
	}
}
