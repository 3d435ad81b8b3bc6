/*
 * Create must run after the public sizes, textures and sounds are set: it wipes the board, builds
 * every card as a CardView child of board and wires each one back to this game. A tap goes from
 * CardView to Turn, which uses turned, waiting and won to decide what the tap does. A match goes
 * on to CheckCompletion, which fires onComplete when the game is won. Clear undoes everything
 * Create built, and disabling the object also calls it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookPlayer.Popups.MatchGame
{
	/// <summary>
	/// Card-matching board: each card of the popup is dealt twice, face down, in columns x rows
	/// places. A tap turns a card; two turned cards that match stay up, two that don't turn back
	/// after a second. The game is won when every winning pair (winCondition All) or one winning
	/// pair (One) is matched. The cards lie on the board over the background image.
	/// </summary>
	public class MatchGame : MonoBehaviour
	{
		public Player player;
		public Canvas matchGameCanvas;
		public RawImage image;
		public RectTransform board;

		[NonSerialized] public int columns;
		[NonSerialized] public int rows;
		[NonSerialized] public int padding;
		[NonSerialized] public float cardWidth;
		[NonSerialized] public float cardHeight;
		[NonSerialized] public MatchGamePopup.WinCondition winCondition;
		[NonSerialized] public AudioClip matchAudio;
		[NonSerialized] public AudioClip rotationAudio;
		[NonSerialized] public AudioClip victoryAudio;
		[NonSerialized] public Texture2D backgroundTexture;
		[NonSerialized] public Texture2D backside;

		private List<CardView> cards = new List<CardView>();
		private CardView turned;
		private bool waiting;
		private bool won;
		private Action onComplete;

		public void SetSortingOrder(int sortingOrder)
		{
			matchGameCanvas.sortingOrder = sortingOrder;
		}

		public void Create(List<MatchGamePopup.Card> cardData, Action onComplete)
		{
			Clear();
			this.onComplete = onComplete;
			image.texture = backgroundTexture;

			// Pairs fill the places in turn from the popup's cards; an odd place stays empty.
			var deck = new List<MatchGamePopup.Card>();
			// The pair count uses integer division and cycles through cardData. For example, 5
			// columns by 3 rows gives 7 pairs (14 cards); with 3 popup cards, the first two
			// entries are each dealt four times. An empty list deals nothing.
			for (var i = 0; i < columns * rows / 2 && cardData.Count > 0; i++)
			{
				deck.Add(cardData[i % cardData.Count]);
				deck.Add(cardData[i % cardData.Count]);
			}
			// This shuffle swaps each place with a random place at or below it; Range's upper
			// bound is exclusive, so i + 1 lets a card stay where it is.
			for (var i = deck.Count - 1; i > 0; i--)
			{
				var j = UnityEngine.Random.Range(0, i + 1);
				var card = deck[i];
				deck[i] = deck[j];
				deck[j] = card;
			}

			for (var i = 0; i < deck.Count; i++)
			{
				var go = new GameObject("card " + i, typeof(RectTransform));
				go.layer = gameObject.layer;
				var rectTransform = (RectTransform) go.transform;
				rectTransform.SetParent(board, false);
				rectTransform.sizeDelta = new Vector2(cardWidth, cardHeight);
				// Cards fill row by row, centred on the board. With 4 columns, 3 rows, width 100
				// and padding 10, card 5 sits at x = (1 - 1.5) * 110 = -55 and y = (1 - 1) * 110 =
				// 0.
				rectTransform.localPosition = new Vector3(
					(i % columns - (columns - 1) / 2f) * (cardWidth + padding),
					((rows - 1) / 2f - i / columns) * (cardHeight + padding));
				var view = go.AddComponent<CardView>();
				view.game = this;
				view.card = deck[i];
				// The face image must exist before Show, which writes its texture.
				view.face = go.AddComponent<RawImage>();
				view.Show(false);
				cards.Add(view);
			}
		}

		private void Turn(CardView view)
		{
			// A card that is already up covers matched cards and the first pick, so tapping it
			// again cannot pair it with itself.
			if (won || waiting || view.up) return;
			view.Show(true);
			player.audioManager.PlaySoundShot(rotationAudio);
			if (turned == null)
			{
				turned = view;
				player.audioManager.PlaySoundShot(view.card.audio1);
				return;
			}

			var first = turned;
			turned = null;
			// Only the two views dealt from the same popup card compare equal.
			if (first.card == view.card)
			{
				player.audioManager.PlaySoundShot(view.card.matchAudio != null ? view.card.matchAudio : matchAudio);
				first.matched = view.matched = true;
				CheckCompletion(view.card);
			}
			else
			{
				player.audioManager.PlaySoundShot(view.card.audio2);
				// Taps are ignored until the tween turns both cards back; because the tween
				// targets this game, Clear's Tween.Stop cancels it.
				waiting = true;
				Tween.Delay(1f, () => {
					first.Show(false);
					view.Show(false);
					waiting = false;
				}).Target(this).Start();
			}
		}

		private void CheckCompletion(MatchGamePopup.Card matched)
		{
			if (!matched.winning) return;
			// Matching a card that isn't winning never ends the game; under One, the first winning
			// match ends it.
			if (winCondition == MatchGamePopup.WinCondition.All && cards.Exists(c => c.card.winning && !c.matched)) return;
			won = true;
			if (victoryAudio != null)
			{
				// With a victory clip, onComplete is handed to PlaySoundShot instead of being
				// called here.
				player.audioManager.PlaySoundShot(victoryAudio, 1f, onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		private void Clear()
		{
			// Stopping tweens first keeps a pending turn-back from touching destroyed views.
			Tween.Stop(this);
			foreach (var card in cards)
			{
				Destroy(card.gameObject);
			}
			cards.Clear();
			turned = null;
			waiting = won = false;
		}

		private void OnDisable()
		{
			Clear();
		}

		private class CardView : MonoBehaviour, IPointerClickHandler
		{
			public MatchGame game;
			public MatchGamePopup.Card card;
			public RawImage face;
			public bool up;
			public bool matched;

			public void Show(bool up)
			{
				this.up = up;
				face.texture = up ? card.image : game.backside;
			}

			public void OnPointerClick(PointerEventData eventData)
			{
				game.Turn(this);
			}
		}
	}
}
