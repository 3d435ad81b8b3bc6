using UnityEngine;
using UnityEngine.UI;

namespace PlayerTest
{
	// The harness's build label: the date the player was built, then a suffix (the loaded book's
	// build date).
	public class BuildDate : MonoBehaviour
	{
		public Text text;
		public string date;

		string suffix = string.Empty;

		public string Suffix
		{
			set
			{
				suffix = value;
				UpdateText();
			}
		}

		void Start()
		{
			UpdateText();
		}

		void UpdateText()
		{
			text.text = "Build: " + date + suffix;
		}
	}
}
