/*
 * Animates a highlighted book. StartAll spawns a particle effect from particlePrefab under this
 * object and, if a glow image is set, shows the present image and pulses the glow's alpha in a
 * repeating tween. Pausing and StopAll tear both effects down and destroy the particle instance,
 * and resuming rebuilds them. The isAnimating and isPaused flags keep repeated calls from starting
 * the effects twice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI {
	public class BookGlow : MonoBehaviour {

		public ParticleSystem particlePrefab;
		public Image glowImage;
		public Image presentImage;
		
		ParticleSystem particle;
		Renderer[] renderers;
		
		Tween.Base tweenGlow;
		Tween.Base tweenDelay;
		
		bool isAnimating;
		bool isPaused;
		
		Color glowColor = Color.black;

		void OnDestroy() {
			StopGlow();
		}

		private void StartAnimatingParticles() {
			if(particle == null) {
				particle = Instantiate(particlePrefab, gameObject.transform, false);
			}
			particle.gameObject.SetActive(true);
			particle.Play(true);
		}
		private void StopAnimatingParticles() {
			if(particle != null) {
				particle.Stop(true);
				Destroy(particle.gameObject);
				particle = null;
				renderers = null;
			}
		}
		
		private void StartGlow(float delay = 1.4f) {
			if(glowImage == null) return;
			if(presentImage != null)
				presentImage.gameObject.SetActive(true);
			// Black means the color has not been captured yet, so the first start takes the
			// image's inspector color. A clear color turns the glow off.
			if(glowColor == Color.black) glowColor = glowImage.color;
			if(glowColor == Color.clear) return;
			tweenDelay = Tween.Delay(delay, () => {
				glowImage.gameObject.SetActive(true);
				// Alpha runs between 0.6 at f=0 and 1.1 at f=1 and back again. On completion
				// StartGlow schedules itself with the same delay, which StartAll sets to 0. This
				// repeats until StopGlow clears both tweens.
				tweenGlow = Tween.Value(1f, 0f).From(0f).To(1f)
				.OnUpdate((f) => {
					if(glowImage != null)
						glowImage.color = new Color(glowColor.r, glowColor.g, glowColor.b, f/2f + 0.6f);
				}).PingPong.OnComplete(() => StartGlow(delay))
				.Start();
			}).Start();
		}
		
		public void SetParticleSortingOrder(int order) {
			if(particle == null)
				return;
			// The renderers are cached until the particle instance is destroyed, which resets the
			// cache.
			if(renderers == null)
				renderers = particle.GetComponentsInChildren<Renderer>();
			for(int a=0; a<renderers.Length; a++)
				renderers[a].sortingOrder = order;
		}
		
		private void StopGlow() {
			if(tweenDelay != null) {
				tweenDelay.Stop();
				tweenDelay = null;
			}
			if(tweenGlow != null) {
				tweenGlow.Stop();
				tweenGlow = null;
			}
			if(presentImage != null)
				presentImage.gameObject.SetActive(false);
			if(glowImage != null)
				glowImage.gameObject.SetActive(false);
		}
		
		public void StartAll() {
			if(!isAnimating) {
				isAnimating = true;
				isPaused = false;
				StartAnimatingParticles();
				StartGlow(0);
			}
		}
		
		public void StopAll() {
			isAnimating = false;
			isPaused = false;
			StopGlow();
			StopAnimatingParticles();
		}
		
		public bool Pause {
			set {
				if(value) {
					if(isAnimating && !isPaused) {
						StopGlow();
						StopAnimatingParticles();
						isPaused = true;
					}
				} else {
					if(isAnimating && isPaused) {
						StartAnimatingParticles();
						StartGlow(0);
						isPaused = false;
					}
				}
			}
		}
		
		public void SetGlowColor(Color color) {
			glowColor = color;
		}
	}
}
