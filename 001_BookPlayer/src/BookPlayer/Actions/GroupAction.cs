/*
 * Defines an action type that adds no behaviour beyond BaseAction's.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
	[System.Serializable]
	public class GroupAction : BaseAction
	{	
		

		public GroupAction ()
		{
				
		}
			
	}


}
