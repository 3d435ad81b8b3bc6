/*
 * Sets each listed Text to the font paired with the current I2 Localization language, on every
 * localize event and once at Start. When several entries match for one Text, the last one wins.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LocalizeLabelFont : MonoBehaviour {

	[System.Serializable]
	public class LangText {
		public Text text;
		public Font font;
		public string code;
		public void Check() {
			if(code == LocalizationManager.CurrentLanguageCode) {
				text.font = font;
			}
		}
	}
	public LangText[] langTexts;


	void Awake() {
		LocalizationManager.OnLocalizeEvent += CustomLocalization;
	}
	
	void OnDestroy() {
		LocalizationManager.OnLocalizeEvent -= CustomLocalization;
	}

	void CustomLocalization() {
		if(langTexts != null) {
			foreach(LangText lo in langTexts) {
				lo.Check();
			}
		}
	}

	void Start() {
		CustomLocalization();
	}
}
