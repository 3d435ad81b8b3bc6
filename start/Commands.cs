// The start's UI commands: click and type go through the EventSystem's handlers, as a finger on a control would.
using UnityEngine;

namespace Start
{
	public static class Commands
	{
		public static void Click(GameObject target) { throw new System.NotImplementedException("click needs the UI stand-in"); }
		public static void Type(GameObject target, string text) { throw new System.NotImplementedException("type needs the UI stand-in"); }
	}
}
