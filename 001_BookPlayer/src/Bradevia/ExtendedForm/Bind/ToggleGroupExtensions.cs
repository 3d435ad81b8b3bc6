using System.Linq;
using UnityEngine.UI;

namespace Bradevia.ExtendedForm.Bind
{
	public static class ToggleGroupExtensions
	{
		// The toggle of the group that is on, or null.
		public static Toggle GetActive(this ToggleGroup group)
		{
			return group.ActiveToggles().FirstOrDefault();
		}
	}
}
