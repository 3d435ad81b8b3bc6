/*
 * Default three-step scene-switch effect. PreProcess, Process and PostProcess each receive
 * onComplete; the base versions call it at once, and subclasses call the base when their own
 * animation ends. The flip book is hidden before the switch unless the new scene is Scene3D,
 * ReadPage or Contents. It is then given the new scene's pages and shown only for those types.
 */
using UnityEngine;

namespace BookPlayer.SceneSwitchEffects {
	public class BaseEffect : MonoBehaviour {

		[System.NonSerialized] public Player player;
		[System.NonSerialized] public SceneSwitch sceneSwitch;
		[System.NonSerialized] public SceneSwitch.Direction direction;
		[System.NonSerialized] public Scene oldScene;
		[System.NonSerialized] public Scene newScene;
		
// Basic process
		public virtual void PreProcess(System.Action onComplete) {
			if (player.flipBook != null) {
				player.SetGlobalRaycasterScene(null);
				if (newScene != null && newScene.type != Scene.Type.Scene3D && newScene.type != Scene.Type.ReadPage && newScene.type != Scene.Type.Contents) {
					player.flipBook.gameObject.SetActive(false);
				}
			}
			onComplete();
		}

		public virtual void Process(System.Action onComplete) {
			if (player.flipBook != null && newScene != null) {
				player.flipBook.cover.progress = 0;
				player.flipBook.SetLeftPage(newScene.LeftPage);
				player.flipBook.SetRightPage(newScene.RightPage);
				player.flipBook.gameObject.SetActive(newScene.type == Scene.Type.Scene3D || newScene.type == Scene.Type.ReadPage || newScene.type == Scene.Type.Contents);
			}
			onComplete();
		}

		public virtual void PostProcess(System.Action onComplete) {
			player.SetGlobalRaycasterScene(null);
			// Clears the scene references so the effect holds no scenes between switches.
			oldScene = null;
			newScene = null;
			onComplete();
		}
		
// Help build effect

		public virtual bool ObjectsRevealingRequired {
			get {
				return false;
			}
		}
		
	}
}
