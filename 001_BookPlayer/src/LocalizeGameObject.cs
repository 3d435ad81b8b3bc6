/*
 * Activates only the objects whose code matches the current I2 Localization language and
 * deactivates the rest. It rechecks on every localize event and once at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LocalizeGameObject : MonoBehaviour {
	[System.Serializable]
	public class LangObject {
		public GameObject go;
		public string code;
	}
	public LangObject[] objects;

	void Awake() {
		LocalizationManager.OnLocalizeEvent += CustomLocalization;
	}

	void OnDestroy() {
		LocalizationManager.OnLocalizeEvent -= CustomLocalization;
	}

	void CustomLocalization() {
		if(objects != null) {
			foreach(LangObject lo in objects) {
				lo.go.SetActive(lo.code == LocalizationManager.CurrentLanguageCode);
			}
		}
	}

	void Start() {
		CustomLocalization();
	}
}
