/*
 * Runs every scene change and popup open or close for the player. It chooses a transition effect,
 * then runs a chain of callbacks: fade scene audio out, stop the old scene, swap assets, activate
 * the new scene, run the effect, and start the new scene playing. Effects are components added to
 * this GameObject once per type and reused, so each call overwrites their oldScene, newScene and
 * direction fields. Only Initialize sets defaultEffect, and Switch and ImmediateSwitch both start
 * from it. In 3D scenes, visible mesh nodes are tipped away before leaving and popped back in
 * after arriving.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using BookPlayer.Components;
using BookPlayer.SceneSwitchEffects;
using BookPlayer.Actions;

namespace BookPlayer
{
	public class SceneSwitch : MonoBehaviour
	{
		/// <summary>
		/// Values for player.defaultSceneSwitchEffect; in this class only FlipBook is checked, when
		/// Initialize resets it to Fade.
		/// </summary>
		public enum Effect
		{
			Fade,
			FlipBook,
			FlipScreen,
		}

        public enum Direction
		{
			Forward,
			Backward,
		}

		/// <summary>
		/// Must be assigned before Initialize or GetEffect, because every newly created effect
		/// copies this reference.
		/// </summary>
		[NonSerialized]
		public Player player;

		[NonSerialized]
    public BaseEffect defaultEffect;

		/// <summary>
		/// One effect component per concrete effect type, created on first request and then shared
		/// by every later call.
		/// </summary>
		private Dictionary<Type, BaseEffect> effectsCache = new Dictionary<Type, BaseEffect> ();

		/// <summary>
		/// The 3D book effect is used only for a 3D project that has a flip book. Otherwise a
		/// screen fade is the default, and a FlipBook default setting falls back to Fade.
		/// </summary>
		public void Initialize()
		{
			if (player.project.type == ProjectType.ThreeD && player.flipBook != null)
			{
				this.defaultEffect = this.GetEffect<Flip3DBookEffect>();
			}
			else
			{
				this.defaultEffect = this.GetEffect<ScreenFadeEffect>();
				if (player.defaultSceneSwitchEffect == Effect.FlipBook)
				{
					player.defaultSceneSwitchEffect = Effect.Fade;
				}
			}
		}

		/// <summary>
		/// The effect is chosen in stages: the default, then a forced fade if either scene is a
		/// popup, then the new scene's own transition unless it is Default. For example, with a
		/// popup old scene, a ScreenFlip new scene and no flip book, the result is
		/// ScreenFlipEffect. onMiddle runs after the new scene is active and before effect.Process.
		/// onComplete runs after the new scene starts playing and must be non-null.
		/// </summary>
		public void Switch(Scene oldScene, Scene newScene, Direction direction, Action onMiddle, Action onComplete)
		{
			BaseEffect effect = this.defaultEffect;

			if ((oldScene != null && oldScene.type == Scene.Type.Popup) ||
                (newScene != null && newScene.type == Scene.Type.Popup))
			{
				effect = GetEffect<ScreenFadeEffect>();
			}

			if (newScene != null && newScene.transition != Scene.Transition.Default)
			{
				switch (newScene.transition)
				{
				case Scene.Transition.None:
					// None is served by a plain BaseEffect component, cached under the BaseEffect
					// type itself.
					effect = GetEffect<BaseEffect>();
					break;
				case Scene.Transition.Fade:
					effect = GetEffect<ScreenFadeEffect>();
					break;
				case Scene.Transition.ScreenFlip:
					if (player.flipBook != null)
					{
						effect = GetEffect<Flip3DBookEffect>();
					}
					else
					{
						effect = GetEffect<ScreenFlipEffect>();
					}
					break;
				}
			}

			effect.oldScene = oldScene;
			effect.newScene = newScene;
			effect.direction = direction;

			// The raycaster scene stays null for the whole transition and is set to newScene only
			// in complete.
			player.SetGlobalRaycasterScene(null);

			// With a null newScene, only onComplete runs here.
			Action complete = () => {
				if (newScene != null) {
					player.SetGlobalRaycasterScene(newScene);
					newScene.StartPlaying();
				}
				onComplete();
			};
			// When the effect wants revealing, a 3D old scene first conceals its nodes, and
			// PreProcess starts only after that animation's delay.
			Action<Action> preProcess = (callback) => {
				if (oldScene != null && effect.ObjectsRevealingRequired && oldScene.type == Scene.Type.Scene3D) {
						ConcealObjects(oldScene, () => effect.PreProcess(callback));
				} else {
						effect.PreProcess(callback);
				}
			};

			// Scene audio starts fading out even if the method returns at the inactive check
			// below.
			FadeAudio(player.audioMixer, "sceneVolume", 0f);

			// Unity cannot start a coroutine on an inactive GameObject, so the switch stops here
			// and neither callback runs.
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			// Waits at least 0.2 s and until the HUD panel tween ends before the old scene is
			// stopped.
			StartCoroutine(WaitForHudToHide(() => {
				if (oldScene != null) {
					oldScene.StopPlaying();	
				}
				preProcess(() => {
					player.audioManager.RemoveAll();
					// Only assets whose tag is not "page" are swapped here. The old scene's "page"
					// assets stay loaded until after PostProcess, where they are unloaded
					// separately.
					player.assetsManager.SwitchScene(oldScene, newScene, () => {
						if (oldScene != null) {
							oldScene.gameObject.SetActive(false);
						}
						// The mesh cache is cleared between deactivating the old scene and
						// preparing the new one.
						MeshComponent.ClearCache();
						if (newScene != null) {
							newScene.PreparePlaying();
							newScene.gameObject.SetActive(true);
							newScene.AwakeActions();
							// Nodes are tipped to -90° before the effect runs, so RevealObjects
							// later has something to rotate back.
							if (effect.ObjectsRevealingRequired && newScene.type == Scene.Type.Scene3D) {
								PrepareRevealing(newScene);
							}
						}

						// A 3D scene gets the front camera view; any other type gets the top view.
						if (player.flipBook != null)
						{
							if (newScene.type == Scene.Type.Scene3D)
							{
								player.flipBook.cameraControl.cameraView = FlipBook.CameraView.Front;
							}
							else
							{
								player.flipBook.cameraControl.cameraView = FlipBook.CameraView.Top;
							}
						}

						if (onMiddle != null)
						{
							onMiddle();
						}

						// Runs after onMiddle, while both the new scene and any open popups are
						// active, so they all receive the notice.
						InvokeChangeSceneActions(newScene);

						effect.Process(() => {
							if (player.flipBook != null) {
								// Pages are refreshed only after the effect's Process finishes.
								player.flipBook.UpdatePages();
							}

							effect.PostProcess(() => {
								// The predicate selects the "page"-tagged assets that the earlier
								// SwitchScene call left loaded.
								player.assetsManager.Unload(oldScene, null, null, (key, tag) => { return tag == "page"; });
								player.assetsManager.MemoryCleanup();
								FadeAudio(player.audioMixer, "sceneVolume", 1f);

								if (effect.ObjectsRevealingRequired && newScene.type == Scene.Type.Scene3D) {
										RevealObjects(newScene, complete);
								}
								else {
									complete();
								}
							});
						});
					}, null, (key, tag) => { return tag != "page"; });
				});
			}));
		}

    /// <summary>
    /// Same chain as Switch, but with no HUD wait or coroutine, and always the default effect with
    /// its direction left from the last use. Only PreProcess of the effect is called, never Process
    /// or PostProcess. onMiddle runs after the page assets are unloaded and audio is fading back
    /// in. newScene must be non-null because complete and the middle step dereference it.
    /// </summary>
    public void ImmediateSwitch(Scene oldScene, Scene newScene, Action onMiddle, Action onComplete){
      BaseEffect effect = this.defaultEffect;

			effect.oldScene = oldScene;
			effect.newScene = newScene;

			player.SetGlobalRaycasterScene(null);

			// The old scene stops at once, before concealing or preprocessing starts.
			if (oldScene != null) {
        oldScene.StopPlaying();
			}

			Action complete = () => {
				player.SetGlobalRaycasterScene(newScene);
				newScene.StartPlaying();
				onComplete();
			};
			Action<Action> preProcess = (callback) => {
				// There is no Scene3D check here, but ConcealObjects, PrepareRevealing and
				// RevealObjects each skip non-3D scenes themselves.
				if (oldScene != null && effect.ObjectsRevealingRequired) {
						ConcealObjects(oldScene, () => effect.PreProcess(callback));
				} else {
						effect.PreProcess(callback);
				}
			};

			FadeAudio(player.audioMixer, "sceneVolume", 0f);

			preProcess(() => {
				player.audioManager.RemoveAll();
				player.assetsManager.SwitchScene(oldScene, newScene, () => {
					if (oldScene != null) {
						oldScene.gameObject.SetActive(false);
					}
					MeshComponent.ClearCache();
					newScene.PreparePlaying();
					newScene.gameObject.SetActive(true);
					newScene.AwakeActions();

					InvokeChangeSceneActions(newScene);
					if (effect.ObjectsRevealingRequired) {
						PrepareRevealing(newScene);
					}

					if (player.flipBook != null)
					{
						if (newScene.type == Scene.Type.Scene3D)
						{
							player.flipBook.cameraControl.cameraView = FlipBook.CameraView.Front;
						}
						else
						{
							player.flipBook.cameraControl.cameraView = FlipBook.CameraView.Top;
						}
					}

					player.assetsManager.Unload(oldScene, null, null, (key, tag) => { return tag == "page"; });
					player.assetsManager.MemoryCleanup();
					FadeAudio(player.audioMixer, "sceneVolume", 1f);

          if (onMiddle != null)
          {
            onMiddle();
          }

					if (effect.ObjectsRevealingRequired) {
						RevealObjects(newScene, complete);
					}
					else {
						complete();
					}
				}, null, (key, tag) => { return tag != "page"; });
			});
    }

		/// <summary>
		/// Does nothing, and calls neither callback, when scene.popup is null. The accelerometer is
		/// turned off here and turned back on by HidePopup. A fullscreen popup runs a forward fade
		/// with no old scene around loading and opening. Otherwise the optional HUD popup scene is
		/// loaded first, and the popup opens with no effect.
		/// </summary>
		public void ShowPopup(Scene scene, Action onMiddle, Action onComplete)
		{
			if (scene.popup == null)
			{
				return;
			}

			if (player.flipBook != null)
			{
				player.flipBook.cameraControl.accelerometerEnabled = false;
			}

			// Scene audio fades out now; popup audio rises only after the popup's assets are
			// loaded.
			FadeAudio(player.audioMixer, "sceneVolume", 0f);
			if (scene.fullscreen)
			{
				BaseEffect effect = GetEffect<ScreenFadeEffect>();
				effect.oldScene = null;
				effect.newScene = scene;
				effect.direction = Direction.Forward;
				effect.PreProcess(() => {
					player.assetsManager.Load(scene, () => {
						scene.PreparePlaying();
						scene.gameObject.SetActive(true);
						scene.AwakeActions();
						FadeAudio(player.audioMixer, "popupVolume", 1f);
						scene.sceneCamera.OpenPopup(() => {
							if (onMiddle != null)
							{
								onMiddle();
							}
							effect.Process(() => {
								effect.PostProcess(() => {
									scene.StartPlaying();
									onComplete();
								});
							});
						});
					});
				});
			}
			else
			{
				LoadHUDPopup(() => {
					player.assetsManager.Load(scene, () => {
						if (player.project.hudPopupScene != null)
						{
							player.project.hudPopupScene.PreparePlaying();
							player.project.hudPopupScene.gameObject.SetActive(true);
							player.project.hudPopupScene.AwakeActions();
							// The HUD popup opens with an empty callback, so nothing waits for its
							// animation.
							player.project.hudPopupScene.sceneCamera.OpenPopup(() => {
							});
						}
						scene.PreparePlaying();
						scene.gameObject.SetActive(true);
						scene.AwakeActions();
						FadeAudio(player.audioMixer, "popupVolume", 1f);
						scene.sceneCamera.OpenPopup(() => {
							if (onMiddle != null)
							{
								onMiddle();
							}
							scene.StartPlaying();
							onComplete();
						});
					});
				});
			}
		}

		/// <summary>
		/// Reverses ShowPopup. A fullscreen popup runs a backward fade toward the current scene,
		/// and onMiddle fires after the popup camera has hidden. A non-fullscreen popup calls
		/// onMiddle immediately, before its hide animation starts.
		/// </summary>
		public void HidePopup(Scene scene, Action onMiddle, Action onComplete)
		{
			// The HUD popup scene is hidden first and only accompanies non-fullscreen popups.
			if (player.project.hudPopupScene != null && !scene.fullscreen)
			{
				player.project.hudPopupScene.sceneCamera.HidePopup(() => {
				});
			}

			FadeAudio(player.audioMixer, "popupVolume", 0f);
			if (scene.fullscreen)
			{
				BaseEffect effect = GetEffect<ScreenFadeEffect>();
				effect.oldScene = scene;
				effect.newScene = player.GetCurrentScene();
				effect.direction = Direction.Backward;
				effect.PreProcess(() => {
					scene.sceneCamera.HidePopup(() => {
						scene.StopPlaying();
						scene.gameObject.SetActive(false);
    				MeshComponent.ClearCache();
    				if (player.flipBook != null)
    				{
    					player.flipBook.cameraControl.accelerometerEnabled = true;
    				}
						if (onMiddle != null)
						{
							onMiddle();
						}
						FadeAudio(player.audioMixer, "sceneVolume", 1f);
						player.assetsManager.Unload(scene, () => {
							effect.Process(() => {
								effect.PostProcess(onComplete);
							});
						});
						// Runs right after Unload is started, not inside its callback.
						player.assetsManager.MemoryCleanup();
					});
				});
			}
			else
			{
				if (onMiddle != null)
				{
					onMiddle();
				}
				FadeAudio(player.audioMixer, "sceneVolume", 1f);
				scene.sceneCamera.HidePopup(() => {
					scene.StopPlaying();
					scene.gameObject.SetActive(false);
					MeshComponent.ClearCache();
					if (player.project.hudPopupScene != null)
					{
						player.project.hudPopupScene.gameObject.SetActive(false);
						player.assetsManager.Unload(player.project.hudPopupScene);
					}
					if (player.flipBook != null)
					{
						player.flipBook.cameraControl.accelerometerEnabled = true;
					}
					// onComplete is passed to Unload, so the caller is told only once the popup's
					// assets are released.
					player.assetsManager.Unload(scene, onComplete);
					player.assetsManager.MemoryCleanup();
				});
			}
		}

		/// <summary>
		/// Calls onComplete directly when the project has no HUD popup scene.
		/// </summary>
		private void LoadHUDPopup(Action onComplete)
		{
			if (player.project.hudPopupScene != null)
			{
				player.assetsManager.Load(player.project.hudPopupScene, onComplete);
			}
			else
			{
				onComplete();
			}
		}

		/// <summary>
		/// Notifies every SceneAction in every active scene of the target scene; a null target
		/// notifies nothing.
		/// </summary>
		private void InvokeChangeSceneActions(Scene targetScene) {
			if (targetScene == null) {
				return;
			}
			foreach (Scene scene in player.project.scenes) {
				if (scene.gameObject.activeInHierarchy) {
					foreach (BaseAction action in scene.allSceneActions) {
						if (action is SceneAction sceneAction) {
							sceneAction.OnSceneChange(targetScene);
						}
					}
				}
			}
		}

		private IEnumerator WaitForHudToHide(Action onComplete) {
			yield return new WaitForSeconds(0.2f);
			// Polls once per frame while any tween tagged "hud-panel" is running.
			while (Tween.IsRunning(new string[1]{"hud-panel"})) {
				yield return new WaitForEndOfFrame();
			}
			onComplete();
		}

		// get cached effect
		public BaseEffect GetEffect<T>() where T : BaseEffect
		{
			// On a cache miss, a new component of type T is added and given the player and this
			// switch before it is stored.
			BaseEffect effect;
			if (!effectsCache.TryGetValue(typeof(T), out effect))
			{
				effect = gameObject.AddComponent<T>();
				effect.player = player;
				effect.sceneSwitch = this;
				effectsCache[typeof(T)] = effect;
			}
			return effect;
		}

		#region Node reveal effect

		/// <summary>
		/// A top-level visible mesh node, its sort key, and the deeper mesh nodes that are animated
		/// together with it.
		/// </summary>
		class VisibleNode
		{
			public Node node;
			public float order;
			public List<Node> children;
		}

		/// <summary>
		/// Walks the scene tree. The first mesh node on each path becomes a group, and mesh nodes
		/// below it are added to that group's list. Non-mesh nodes are passed through. Sort key =
		/// sortingOrder × 10 − z, or minus the mean child z for an empty mesh that has mesh
		/// children. For example, sortingOrder 2 with z 3 gives 17. Groups are sorted ascending.
		/// </summary>
		List<VisibleNode> VisibleNodes(Scene scene) {
			List<VisibleNode> result = new List<VisibleNode>();
			Action<BaseBehaviour, List<Node>> run = null;

			run = (node, list) => {
				if (node.children != null) {
					foreach (Node child in node.children) {
						// Skipping a child here skips its whole subtree as well.
						if (child == null || !child.Visible || child.Opacity == 0) {
							continue;
						}

						if (child.meshComponent != null) {
							// A non-null list means the walk is already inside a group, so this
							// mesh joins it.
							if (list != null) {
								list.Add(child);
							} else {
								List<Node> childrenMesh = new List<Node>();
								run(child, childrenMesh);
								float depth = child.meshComponent.RendererSortingOrder * 10;
								if (child.meshComponent.IsEmpty && childrenMesh.Count > 0) {
									float z = 0;
									childrenMesh.ForEach(u => z += u.transform.position.z);
									depth -= z / childrenMesh.Count;
								} else {
									depth  -= child.transform.position.z;
								}
								result.Add(new VisibleNode { node = child, order = depth, children = childrenMesh});
								continue;
							}
						}
						run(child, list);
					}
				}
			};

			run(scene, null);

			result.Sort((l, r) => { return l.order.CompareTo(r.order); });

			return result;
		}

		/// <summary>
		/// Tips each group to x = -90 at full visibility, ready for RevealObject to rotate it back.
		/// </summary>
		void PrepareRevealing(Scene scene) {
			if (scene.type != Scene.Type.Scene3D) {
				return;
			}
			VisibleNodes(scene).ForEach(r => {
				Vector3 rot = r.node.localRotation;
				rot.x = -90;
				r.node.localRotation = rot;
				r.node.meshComponent.UpdateVisibility(true, 1);
				r.children.ForEach(n => {
					n.meshComponent.UpdateVisibility(true, 1);
				});
			});
		}

		/// <summary>
		/// Group i starts i/n seconds in, and completion fires 0.25 s after the last start. For
		/// example, with n = 4 the starts are 0, 0.25, 0.5 and 0.75, and completion is at 1.0.
		/// </summary>
		void RevealObjects(Scene scene, Action onComplete){
			if (scene.type != Scene.Type.Scene3D) {
				onComplete();
				return;
			}
			List<VisibleNode> nodes = VisibleNodes(scene);
			if (nodes.Count == 0) {
				onComplete();
				return;
			}
			float delay = 0f;
			nodes.ForEach(r => {
				RevealObject(r, delay);
				delay += 1f/nodes.Count;
			});
			Tween.Delay(delay + 0.25f - 1f/nodes.Count, onComplete).Start();
		}

		/// <summary>
		/// Delays run in reverse list order, with delta = min(1/n, 0.25). With n = 2, delta is
		/// 0.25, the delays are 0.25 and 0, and the total is 0.75. With n ≥ 4, delays step down
		/// from 1 − 1/n to 0, and the total is 1.25.
		/// </summary>
		void ConcealObjects(Scene scene, Action onComplete) {
			if (scene.type != Scene.Type.Scene3D) {
				onComplete();
				return;
			}
			List<VisibleNode> nodes = VisibleNodes(scene);
			if (nodes.Count == 0) {
				onComplete();
				return;
			}
			float delay = 1f;
			float delta = Mathf.Min(1f/nodes.Count, 0.25f);
			if (nodes.Count < 4) {
				delay = nodes.Count * delta;
			}
			float total = delay + 0.25f;
			nodes.ForEach(r => {
				// The clamp keeps float rounding from producing a negative delay for the last
				// group.
				if (delay > 0) delay = Mathf.Max(delay - delta, 0);
				ConcealObject(r, delay);
			});

			Tween.Delay(total, onComplete).Start();
		}

		void RevealObject(VisibleNode r, float delay) {
			Tween.Value(0.1f, delay)
				 .OnUpdate(f => {
					r.children.ForEach(n => {
						n.meshComponent.UpdateVisibility(true, f);
					});
					r.node.meshComponent.UpdateVisibility(true, f);
				})
				.Start();
			// The stored "rotation" value is converted from radians to degrees to restore the
			// node's authored pose.
			TweenRotate.Rotate(r.node, 0.2f, delay).To(r.node.data.Get<Vector3>("rotation", Vector3.zero) * Mathf.Rad2Deg).Local.Start();
			Vector3 baseScale = r.node.data.Get<Vector3>("scale", Vector3.one);
			// Squashes to 85 % width and 115 % height, then ping-pongs back for a bounce.
			baseScale.x *= 0.85f;
			baseScale.y *= 1.15f;
			Tween.Scale(r.node, 0.15f, delay).To(baseScale).PingPong.Start();
		}

		void ConcealObject(VisibleNode r, float delay) {
			// The fade starts 0.1 s after the tip-over and runs from the node's current opacity
			// down to 0.
			Tween.Value(0.1f, delay + 0.1f)
				 .From(r.node.Opacity)
				 .To(0)
				 .OnUpdate(f => {
					r.children.ForEach(n => {
						n.meshComponent.UpdateVisibility(true, f);
					});
					r.node.meshComponent.UpdateVisibility(true, f);
				})
				.Start();
			TweenRotate.Rotate(r.node, 0.2f, delay).ToX(-90).Local.Start();
			Vector3 baseScale = r.node.data.Get<Vector3>("scale", Vector3.one);
			baseScale.x *= 0.85f;
			baseScale.y *= 1.15f;
			Tween.Scale(r.node, 0.15f, delay).To(baseScale).PingPong.Start();
		}

		#endregion

		// audio mixer fade
		void FadeAudio (UnityEngine.Audio.AudioMixer audioMixer, string name, float targetVolume)
		{
			float volume;
			// Maps a 0–1 level to a decibel value: 0 → -40 dB, 0.5 → -20 dB, 1 → 0 dB.
			float target = -40f * (1f - Mathf.Clamp01(targetVolume));
			// If the mixer does not expose this parameter name, no fade happens.
			if (audioMixer.GetFloat(name, out volume))
			{
				// Stops any running fade on the same mixer and parameter so two fades do not
				// compete.
				Tween.Stop(audioMixer, name);
				// A fade to full volume takes 0.5 s; any other fade takes 1 s.
				Tween.Value(targetVolume == 1f ? 0.5f : 1f, 0)
				     .From(volume).To(target)
				     .OnUpdate(f => { audioMixer.SetFloat(name, f); })
				     .Target(audioMixer).Tags(name).Ease(Tween.Ease.linear)
				     .Start();
			}
		}
	}
}
