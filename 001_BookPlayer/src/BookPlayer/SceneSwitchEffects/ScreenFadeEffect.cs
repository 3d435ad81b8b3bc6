/*
 * Fades a full-screen black overlay in before the switch and out after it. PreProcess builds the
 * overlay under the HUD on first use and fades alpha from 0 to 1 over 0.5 s before running the
 * base PreProcess. PostProcess runs the base PostProcess as the fade-out starts and destroys the
 * overlay in the tween's final callback. Tweens are tagged fade on this object, so each step stops
 * the previous one.
 */
using BookPlayer.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.SceneSwitchEffects {
	
	public class ScreenFadeEffect : BaseEffect {

		private GameObject go;
		private RawImage image;
		
		public override void PreProcess(System.Action onComplete) {
			Tween.Stop(this, "fade");

			if (go == null) {
				go = new GameObject("ScreenFade");
				go.transform.SetParent(player.hud.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				image = go.AddComponent<RawImage>();
			}

			image.color = new Color(0, 0, 0, 0);

			RectTransform rectTransform = (RectTransform) go.transform;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			// Offsets one unit past each edge make the overlay slightly larger than the HUD.
			rectTransform.offsetMin = new Vector2(-1, -1);
			rectTransform.offsetMax = new Vector2(1, 1);
			
			Tween.Value(0.5f, 0f).From(0).To(1).OnUpdate(delegate(float f) {
				image.color = new Color(0, 0, 0, f);
			}).OnComplete(delegate() {
				base.PreProcess(onComplete);
			}).Target(this).Tags("fade").Start();
		}

		public override void PostProcess(System.Action onComplete) {
			Tween.Stop(this, "fade");
			Tween.Value(0.5f, 0f).From(1).To(0).OnUpdate(delegate(float f) {
				image.color = new Color(0, 0, 0, f);
			}).OnFinal(delegate() {
				Destroy(go);
				go = null;
				image = null;
			}).OnStart(delegate() {
				base.PostProcess(onComplete);
			}).Target(this).Tags("fade").Start();
		}

		public override void Process(System.Action onComplete) {
			base.Process(onComplete);
		}

	}
}
