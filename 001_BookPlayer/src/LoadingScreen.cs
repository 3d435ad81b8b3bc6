/*
 * Shows a loading overlay. Play disables the current EventSystem to block input, activates the
 * object and the particle, and starts a canvas fade. Stop re-enables that same EventSystem, fades
 * out, then deactivates the object and forces a garbage collection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LoadingScreen : MonoBehaviour {
	public void Play(bool disableEventSystem = true)	{
		if(disableEventSystem) {
			if(eventSystem == null)
				eventSystem = UnityEngine.EventSystems.EventSystem.current;
			if(eventSystem != null && eventSystem.enabled)
				eventSystem.enabled = false;
		}
		
		canvasGroup.alpha = 0f;
		gameObject.SetActive(true);
		particle.gameObject.SetActive(true);
		// Stopping any tween on the canvas group first keeps a running fade-out from overriding
		// this fade-in.
		Tween.Stop(canvasGroup);
		Tween.Value(0.5f, 0f)
		.OnUpdate((float f) => canvasGroup.alpha = f)
		.Target(canvasGroup).Start();
	}
	public void Stop() {
		if(eventSystem != null)
			eventSystem.enabled = true;
		eventSystem = null;
		particle.gameObject.SetActive(false);
		
		Tween.Stop(canvasGroup);
		Tween.Value(0.5f, 0f).To(0f)
		.OnUpdate((float f) => canvasGroup.alpha = f)
		.Target(canvasGroup)
		.OnComplete(() => {
			gameObject.SetActive(false);
			System.GC.Collect();
		}).Start();
	}
	
	public CanvasGroup canvasGroup;
	EventSystem eventSystem;
    public ParticleSystem particle;
}
