/*
 * Runs the pipe minigame on the popup canvas. Initialize registers three sounds and a background
 * image with repeat wrapping. PreparePlaying passes them to the canvas's pipe with grid size, cell
 * size, the empty_cells list and PopupComplete; StopPlaying later hides the pipe. While enabled, a
 * render-order entry at 5 forwards sorting orders to the pipe.
 */
using BookPlayer.Popups.Pipe;
using UnityEngine;

namespace BookPlayer.Popups {
	public class PipePopup : BasePopup {

		private Texture2D image;
		private AudioClip victoryAudio;
		private AudioClip matchAudio;
		private AudioClip rotationAudio;
		
		// Render order

		private RenderOrder renderOrder5;
		
		public override void Initialize() {
			base.Initialize();
			
			// Victory audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["victory_audio"]), delegate(AudioClip clip) { victoryAudio = clip; });
			
			// Match audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["match_audio"]), delegate(AudioClip clip) { matchAudio = clip; });
			
			// Rotation audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["rotation_audio"]), delegate(AudioClip clip) { rotationAudio = clip; });
			
			// Load the needed images.
			
			string imageName = scene.data.Get<string>("image"); 
			// Repeat wrapping is set before storing, and a missing texture is stored as null.
			scene.player.assetsManager.Register<Texture2D>(scene, imageName, delegate(Texture2D texture) {
				if (texture != null) {
					texture.wrapMode = TextureWrapMode.Repeat;
				}
				image = texture;
			});
		}

		private void OnEnable() {
			// The pipe's sorting order is set only through this entry, since UpdateRenderOrder
			// adds nothing to the base.
			renderOrder5 = new RenderOrder(5, sortingOrder => { scene.player.popupCanvas.pipe.SetSortingOrder(sortingOrder); });
			scene.player.renderOrderManager.Register(renderOrder5);
		}

		private void OnDisable() {
			scene.player.renderOrderManager.UnRegister(renderOrder5);
		}

		public override void PreparePlaying() {
			base.PreparePlaying();

			Pipe.Pipe pipe = scene.player.popupCanvas.pipe;
			pipe.victoryAudio = victoryAudio;
			pipe.matchAudio = matchAudio;
			pipe.rotationAudio = rotationAudio;
			pipe.Create(image, scene.data.Get<int>("columns"), scene.data.Get<int>("rows"), scene.data.Get<int>("width"), scene.data.Get<int>("height"), scene.data.Get<int[]>("empty_cells"), PopupComplete);
			pipe.gameObject.SetActive(true);
		}
		
		public override void UpdateRenderOrder(int sortingOrder) {
			base.UpdateRenderOrder(sortingOrder);
		}

		public override void StopPlaying() {
			base.StopPlaying();
			
			Pipe.Pipe pipe = scene.player.popupCanvas.pipe;
			pipe.gameObject.SetActive(false);
		}
	}	
}
