/*
 * Runs the daily-bonus gift button. Create instantiates the prefab with a coin amount and the
 * closed sprite. OpenPresent blocks repeat presses, a missing connection and zero-coin gifts, then
 * asks the bonus manager to spend the daily bonus. On success it refreshes books and coins; if the
 * balance changed it plays AnimateGift, otherwise it shows an "already received" alert and swaps
 * in an empty placeholder. AnimateGift chains tweens that float and fade a coin label, then fade
 * the gift and destroy its GameObject, and OnDestroy stops any tween still held.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;
using BookStore.EVMETOR;

namespace BookStore
{
	public class Gift : MonoBehaviour
	{
		public Image image;
		public Sprite normalSprite;
		public Sprite openSprite;

		public ParticleSystem[] particles;

		public CanvasGroup canvasGroup;

		public Text coinsText;

		public AudioClip clickSound;
		public AudioClip coinsSound;

		/// <summary>
		/// Overwritten by Create; the 100 applies only when a gift is instantiated some other way.
		/// </summary>
		[HideInInspector]
		public int coins = 100;

		/// <summary>
		/// pressed is set before the asynchronous request and open only once the animation starts,
		/// so together they reject clicks while a request is pending or after opening.
		/// </summary>
		bool open = false;
		bool pressed = false;

		/// <summary>
		/// Handles are kept so each tween's OnUpdate can stop itself when its target is gone, and
		/// so OnDestroy can stop whatever is still running.
		/// </summary>
		Tween.Base tweenMove;
		Tween.Base tweenScale;
		Tween.Base tweenValue;
		Tween.Base tweenAlfa;
		Tween.Base tweenColor;

		public static Gift Create(Gift prefab, int coins)
		{
			Debug.Log("-- Create gift with " + coins + " coins");

			Gift gift = Instantiate(prefab);
			gift.coins = coins;
			gift.image.sprite = gift.normalSprite;
			return gift;
		}

		public void OpenPresent()
		{
			// Already opened, or a request already in flight: ignore the click.
			if (open || pressed)
				return;

			if (!EVMETOR.Misc.InternetAvailable() || BookStore.instance.data.bonusManager.inUpdate)
			{
				WindowsController.ShowConnectionError();
				return;
			}

			BookStore.instance.bonusRewardController.CheckBonuses(true);

			// A zero-coin gift is not spent; the bonus list is reloaded and the view refreshed
			// instead, and pressed stays false so the gift can be clicked again.
			if (coins == 0)
			{
				Debug.LogError("Can't open gift with zero coins!");
				BookStore.instance.data.bonusManager.GetAllBonuses((res)=>{ BookStore.instance.booksM4View.RefreshBonuses(); });
				return;
			}

			this.PlaySound(clickSound);
			pressed = true;

			// Captured before the request so the callback can tell whether coins were really
			// granted: 500 before and 600 after opens the gift, while 500 both times is treated as
			// already received.
			int coinsBefore = UserPreferences.instance.Coins;
			BookStore.instance.data.bonusManager.UseBonus(BonusManager.BonusType.DailyBonus, (bool res)=>
			{
				NDebug.Log("bonusManager : "+res);
				if(res)
				{
					BookStore.instance.booksM4View.RefreshBooks();

					BookStore.instance.booksM4View.RefreshCoins(true, ()=>
					{
						// Guards against starting the animation twice if the refresh callback runs
						// more than once.
						if (!open)
						{
							if (coinsBefore != BookStore.instance.data.coinsManager.CurentCoins)
							{
								open = true;
								AnimateGift();
							}
							else
							{
								Debug.LogWarning("1) Dailybonus is already received!");
								ShowBonusIsAlreadyRecieved();
							}
						}
					});
				}
                else if(!EVMETOR.Misc.InternetAvailable())
                {
                    // Failure while offline shows the connection error and clears pressed so the
                    // user can retry.
                    WindowsController.ShowConnectionError(()=>{}, ()=>{});
                    pressed = false;
                }
                else
				{
					// Failure while online is treated as the bonus having been claimed already.
					Debug.LogWarning("2) Dailybonus is already received!");
					ShowBonusIsAlreadyRecieved();
                }

			});

		}

		/// <summary>
		/// Shows the localized alert, then replaces this gift with the empty placeholder.
		/// </summary>
		private static void ShowBonusIsAlreadyRecieved()
		{
            WindowsController.instance.alertMeassage.Show(
                LocalizationManager.GetTermTranslation("alert_dailybonus_wrongdate_button"), 
                null,
                LocalizationManager.GetTermTranslation("alert_dailybonus_wrongdate_description"), 
                LocalizationManager.GetTermTranslation("alert_dailybonus_wrongdate_title"), 
                null, null, null);
			
			BookStore.instance.booksM4View.DestroyGift();
			BookStore.instance.booksM4View.CreateEmpty();
		}

		void AnimateGift()
		{
			coinsText.text = string.Format("{0}", coins);
			image.sprite = openSprite;

			canvasGroup.gameObject.SetActive(true);
			canvasGroup.transform.localPosition = Vector3.zero;

			tweenMove = Tween.Move(canvasGroup, 2.2f)
				.From(0, 0, 0)
				.To(0, 200, 0)
				.OnStart(() =>
				{
					// The coin sound starts half a second after the label begins to rise.
					Tween.Delay(0.5f, () => this.PlaySound(coinsSound)).Start();
				})
				.OnUpdate(() =>
				{
					// A destroyed Unity object compares equal to null, so the tween stops instead
					// of touching a dead component.
					if (canvasGroup == null)
						tweenMove.Stop();
				})
				.Start();
			tweenScale = Tween.Scale(canvasGroup, 0.85f)
				.From(0.5f, 0.5f, 1)
				.To(1, 1, 0)
				.OnUpdate(() =>
				{
					if (canvasGroup == null)
						tweenScale.Stop();
				})
				.Start();
			// f runs from 1 to 0, so alpha = 1 - f fades the label in from 0 to 1.
			tweenValue = Tween.Value(1, 0)
				.From(1)
				.To(0)
				.OnUpdate((f) =>
				{
					if (canvasGroup == null)
						tweenValue.Stop();
					else
						canvasGroup.alpha = 1 - f;
				})
				.OnComplete(() =>
				{
					// After the fade-in finishes, the label fade-out and the gift-image fade start
					// together.
					tweenAlfa = Tween.Value(1, 2.5f)
					.From(1)
					.To(0)
					.OnUpdate((f) =>
					{
						if (canvasGroup == null)
							tweenAlfa.Stop();
						else
							canvasGroup.alpha = f;
					})
					.Start();

					tweenColor = Tween.Value(1, 2.8f)
					.From(1)
					.To(0)
					.OnUpdate((f) =>
					{
						if (image == null)
							tweenColor.Stop();
						else
							image.color = new Color(1, 1, 1, f);
					})
					.OnComplete(() =>
					{
						// Move and scale may still be running; they are stopped and cleared here
						// so OnDestroy finds nothing left to stop.
						if (tweenMove != null)
						{
							tweenMove.Stop();
							tweenMove = null;
						}

						if (tweenScale != null)
						{
							tweenScale.Stop();
							tweenScale = null;
						}

						// The placeholder is created before this gift's GameObject is destroyed.
						BookStore.instance.booksM4View.CreateEmpty();

						if (gameObject != null)
							Destroy(gameObject);
					})
					.Start();

				})

				.Start();

			if (particles != null)
			{
				for (int i = 0; i < particles.Length; i++)
				{
					particles[i].gameObject.SetActive(true);

					// Each particle system is set to play once rather than loop.
					particles[i].loop = false;
					particles[i].Play();
				}
			}
		}

		void OnDestroy()
		{
			if (tweenMove != null)
			{
				tweenMove.Stop();
				tweenMove = null;
			}

			if (tweenScale != null)
			{
				tweenScale.Stop();
				tweenScale = null;
			}

			if (tweenValue != null)
			{
				tweenValue.Stop();
				tweenValue = null;
			}

			if (tweenAlfa != null)
			{
				tweenAlfa.Stop();
				tweenAlfa = null;
			}

			if (tweenColor != null)
			{
				tweenColor.Stop();
				tweenColor = null;
			}
		}
	}
}
