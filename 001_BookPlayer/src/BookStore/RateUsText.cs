/*
 * Each time the object is enabled, sets the label to a rating prompt chosen by platform: one text
 * on Android, another everywhere else.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
	public class RateUsText : MonoBehaviour 
	{
		public Text rateUsText;

		private void OnEnable()
		{
			rateUsText.text = Application.platform == RuntimePlatform.Android ?
				"Оцените в Google Play?" : "Оцените в App Store?";
		}
	}
}
