/*
 * Gives names to the numeric Unity layer indices used by the player.
 */
using UnityEngine;

namespace BookPlayer
{
	public class Constants
	{
		public enum Layer
		{
			Default = 0,
			UI = 4,
			ScreenFlip = 8,
			Popup = 9,
			HUD = 10,
			HUDPopup = 11,
		}
	}
}
