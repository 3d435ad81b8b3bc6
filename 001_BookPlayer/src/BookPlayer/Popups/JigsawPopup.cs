/*
 * Sets up the shared jigsaw minigame on the player's popup canvas from scene data. Initialize
 * registers asset requests whose callbacks store three sounds, the decoded puzzle data, the
 * background image and one texture per atlas index. PreparePlaying reads those fields, so it
 * relies on the callbacks having run. It builds one material per atlas and hands everything to the
 * jigsaw, with PopupComplete as the finish callback. While enabled, two render-order entries set
 * the canvases' sorting orders, and StopPlaying hides the jigsaw. The materials are owned here and
 * destroyed in OnDestroy.
 */
using System.Collections;
using BookPlayer.Popups.Jigsaw;
using UnityEngine;

namespace BookPlayer.Popups {
	public class JigsawPopup : BasePopup {

		private string jigsawType;
		private Hashtable data;
		private Texture2D image;
		private Texture2D[] atlases;
		private Material[] atlasMaterials;
		private AudioClip pickAudio;
		private AudioClip matchAudio;
		private AudioClip rotationAudio;
		
		// Render order

		private RenderOrder renderOrder5;
		private RenderOrder renderOrder10;

		public override void Initialize() {
			base.Initialize();
			
			// The type names the asset folder: puzzle data lives at jigsaw/<type>/data and atlas i
			// at jigsaw/<type>/i.
			jigsawType = scene.data["jigsaw_type"] as string;
			
			// Pick audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["pick_audio"]), delegate(AudioClip clip) { pickAudio = clip; });
			
			// Match audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["match_audio"]), delegate(AudioClip clip) { matchAudio = clip; });
			
			// Rotation audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["rotation_audio"]), delegate(AudioClip clip) { rotationAudio = clip; });
			
			// Jigsaw data.
			scene.player.assetsManager.Register<byte[]>(scene, "jigsaw/" + jigsawType + "/data", delegate (byte[] data) {
				// A missing asset, or a decoded value that is not a Hashtable, leaves data null.
				if (data != null) {
					this.data = BOR.Decode(data) as Hashtable;
				} else {
					this.data = null;
				}
			});

			// Background image.
			
			string imageName = scene.data.Get<string>("image"); 
			scene.player.assetsManager.Register<Texture2D>(scene, imageName, delegate (Texture2D texture) { image = texture; });

			// Jigsaw atlases.
			
			int count = scene.data.Get<int>("jigsaw_atlas_count");
			atlases = new Texture2D[count];
			
			for (int i = 0; i < count; i++) {
				// The index goes through Register's extra argument because a lambda capturing the
				// for variable i would see its final value. With count 3, each callback writes its
				// own slot of atlases[0..2].
				scene.player.assetsManager.Register<Texture2D, int>(scene, "jigsaw/" + jigsawType + "/" + i, delegate (Texture2D texture, int index) { atlases[index] = texture; }, i);	
			}
		}

		public override void PreparePlaying() {
			base.PreparePlaying();

			var jigsaw = scene.player.popupCanvas.jigsaw;

			int atlasCount = data.Get<int>("atlas_count");
			
			atlasMaterials = new Material[atlasCount];
			// Each index below atlas_count must have a loaded texture in atlases. Each material
			// takes its atlas as the main texture and the background image as _ImageTex.
			for (int i = 0; i < atlasCount; i++) {
				var material = new Material(jigsaw.shader);
				material.mainTexture = atlases[i];
				material.SetTexture("_ImageTex", image);
				atlasMaterials[i] = material;
			}
			
			jigsaw.matchAudio = matchAudio;
			jigsaw.pickAudio = pickAudio;
			jigsaw.rotationAudio = rotationAudio;
			jigsaw.Create(scene, image, data, atlasMaterials, PopupComplete);
			jigsaw.gameObject.SetActive(true);
			
		}

		public override void UpdateRenderOrder(int sortingOrder) {
			base.UpdateRenderOrder(sortingOrder);
			
			scene.player.popupCanvas.jigsaw.SetSortingOrder(sortingOrder);
		}

		public override void StartPlaying()	{
			base.StartPlaying();
		}

		public override void StopPlaying() {
			base.StopPlaying();

			Jigsaw.Jigsaw jigsaw = scene.player.popupCanvas.jigsaw;
			jigsaw.gameObject.SetActive(false);
		}

		public override void Reset() {
			base.Reset();
		}

		private void OnEnable() {
			// Entry 5 drives the image canvas. Entry 10 sets both the scroll panel and board
			// canvases, so those two always share one sorting order.
			renderOrder5 = new RenderOrder(5, sortingOrder => { scene.player.popupCanvas.jigsaw.image.GetComponent<Canvas>().sortingOrder = sortingOrder; });
			renderOrder10 = new RenderOrder(10, sortingOrder => { scene.player.popupCanvas.jigsaw.panelScrollRect.GetComponent<Canvas>().sortingOrder = sortingOrder; scene.player.popupCanvas.jigsaw.board.GetComponent<Canvas>().sortingOrder = sortingOrder; });
			scene.player.renderOrderManager.Register(renderOrder5);
			scene.player.renderOrderManager.Register(renderOrder10);
		}

		private void OnDisable() {
			scene.player.renderOrderManager.UnRegister(renderOrder5);
			scene.player.renderOrderManager.UnRegister(renderOrder10);
		}

		private void OnDestroy() {
			// atlasMaterials is still null if PreparePlaying never ran.
			if (atlasMaterials != null) {
				foreach (var material in atlasMaterials) {
					Destroy(material);
				}
				atlasMaterials = null;
			}
		}
	}
}
