/*
 * Prepares the shared match-card game from scene data. Initialize registers sounds, the background
 * and card-backside textures, and one Card per entry in cards. Each Card's clips and image are
 * filled by callbacks that receive the Card itself. PreparePlaying copies grid layout, win rule
 * and those assets onto the canvas's match game, then creates it with the card list and
 * PopupComplete, so it relies on the callbacks having run. While the component is enabled, a
 * render-order entry at 30 sets the image canvas's sorting order.
 */
using System.Collections;
using System.Collections.Generic;
using BookPlayer.Popups.MatchGame;
using UnityEngine;

namespace BookPlayer.Popups {

	public class MatchGamePopup : BasePopup {
		
		/// <summary>
		/// Assets and flag for one card. winning comes from the card's data, or is forced on for
		/// every card when no card sets it.
		/// </summary>
		public class Card {
			public bool winning;
			public Texture2D image;
			public AudioClip matchAudio;
			public AudioClip audio1;
			public AudioClip audio2;
		}
		
		/// <summary>
		/// Chosen from win_condition in PreparePlaying.
		/// </summary>
		public enum WinCondition {All, One}
		
		/// <summary>
		/// Replaced by Initialize, so repeated calls start from an empty list.
		/// </summary>
		private List<Card> cards = new List<Card>();
		
		private AudioClip victoryAudio;
		private AudioClip matchAudio;
		private AudioClip rotationAudio;
		private Texture2D backgroundTexture;
		private Texture2D backside;
		
		// Render order

		private RenderOrder renderOrder30;

		public override void Initialize() {
			base.Initialize();
			
			// Victory audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["victory_audio"]), delegate(AudioClip clip) { victoryAudio = clip; });
			
			// Match audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["match_audio"]), delegate(AudioClip clip) { matchAudio = clip; });

			// Rotation audio.
			scene.player.assetsManager.Register<AudioClip>(scene, GetAudioKey(scene.data["rotation_audio"]), delegate(AudioClip clip) { rotationAudio = clip; });

			// Background image.
			scene.player.assetsManager.Register<Texture2D>(scene, scene.data.Get<string>("image"), delegate(Texture2D texture) { backgroundTexture = texture; });

			// Card backside image.
			scene.player.assetsManager.Register<Texture2D>(scene, scene.data.Get<string>("card_backside"), delegate(Texture2D texture) {
				// Repeat wrapping is set before storing, and a missing texture is stored as null.
				if (texture != null) {
					texture.wrapMode = TextureWrapMode.Repeat;
				}
				backside = texture; 
			});

			cards = new List<Card>();
			var hasWinningCard = false;
			// Each entry is cast to Hashtable, so an entry of any other type throws
			// InvalidCastException.
			var cardsArray = scene.data.Get<ArrayList>("cards");
			foreach (var o in cardsArray) {
				var data = (Hashtable) o;
				var card = new Card();
				card.winning = data.Get<bool>("winning");
				if (card.winning) {
					hasWinningCard = true;
				}
				// The Card goes in as the extra argument, so each callback fills its own card
				// rather than one shared through the loop.
				scene.player.assetsManager.Register<AudioClip, Card>(scene, GetAudioKey(data["match_audio"]), delegate(AudioClip clip, Card c) { c.matchAudio = clip; }, card);
				scene.player.assetsManager.Register<AudioClip, Card>(scene, GetAudioKey(data["audio1"]), delegate(AudioClip clip, Card c) { c.audio1 = clip; }, card);
				scene.player.assetsManager.Register<AudioClip, Card>(scene, GetAudioKey(data["audio2"]), delegate(AudioClip clip, Card c) { c.audio2 = clip; }, card);
				scene.player.assetsManager.Register<Texture2D, Card>(scene, data.Get<string>("image"), delegate(Texture2D texture, Card c) {
					if (texture != null) {
						texture.wrapMode = TextureWrapMode.Repeat;
					}
					c.image = texture;
				}, card);
				cards.Add(card);
			}

			// Some sanity checks.
			
			if (!hasWinningCard) {
				// With no card marked winning, all cards become winning; three cards all false
				// turn into three winning cards.
				foreach (var c in cards) {
					c.winning = true;
				}
			}
		}

		public override void PreparePlaying() {
			base.PreparePlaying();
			
			MatchGame.MatchGame matchGame = scene.player.popupCanvas.matchGame;
			// Missing keys fall back to 1 column, 1 row, padding 1 and card sizes of 0.
			matchGame.columns = scene.data.Get<int>("columns", 1);
			matchGame.rows = scene.data.Get<int>("rows", 1);
			matchGame.padding = scene.data.Get<int>("padding", 1);
			matchGame.cardWidth = scene.data.GetFloat("card_width", 0);
			matchGame.cardHeight = scene.data.GetFloat("card_height", 0);
			// Any value other than all or one leaves winCondition as it was.
			switch (scene.data.Get<string>("win_condition", "all")) {
				case "all":
					matchGame.winCondition = WinCondition.All;
					break; 
				case "one":
					matchGame.winCondition = WinCondition.One;
					break;
			}
			matchGame.matchAudio = matchAudio;
			matchGame.rotationAudio = rotationAudio;
			matchGame.victoryAudio = victoryAudio;
			matchGame.backgroundTexture = backgroundTexture;
			matchGame.backside = backside;
			matchGame.Create(cards, PopupComplete);
			matchGame.gameObject.SetActive(true);
		}

		public override void UpdateRenderOrder(int sortingOrder) {
			base.UpdateRenderOrder(sortingOrder);
			
			scene.player.popupCanvas.matchGame.SetSortingOrder(sortingOrder);
		}
		
		public override void StartPlaying()	{
			base.StartPlaying();
		}

		public override void StopPlaying() {
			base.StopPlaying();

			MatchGame.MatchGame matchGame = scene.player.popupCanvas.matchGame;
			matchGame.gameObject.SetActive(false);
		}
		
		private void OnEnable() {
			renderOrder30 = new RenderOrder(30, sortingOrder => { scene.player.popupCanvas.matchGame.image.GetComponent<Canvas>().sortingOrder = sortingOrder; });
			scene.player.renderOrderManager.Register(renderOrder30);
		}

		private void OnDisable() {
			scene.player.renderOrderManager.UnRegister(renderOrder30);
		}
	}	
}
