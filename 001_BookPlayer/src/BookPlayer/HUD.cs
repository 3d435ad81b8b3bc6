/*
 * Drives the on-screen overlay made of inspector-assigned parts. The Loading and FadeScreen
 * setters fade their canvas groups in or out through FadeGroup. A hidden group is deactivated once
 * its fade-out ends. Initialize and Unload pass straight through to the popup buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using BookPlayer.UI;
using BookPlayer.Components;

namespace BookPlayer
{
	public class HUD : MonoBehaviour
	{
		public Player player;
		public Canvas canvas;

		public CanvasGroup loadingProgressHud;
		public CanvasGroup fadeScreen;
		public Slider loadingProgress;

		public PopupButtons popupButtons;
		public Hint hint;

		public bool Loading
		{
			set
			{
				if (value)
				{
					FadeGroup(loadingProgressHud, true, 0.2f);
				}
				else
				{
					FadeGroup(loadingProgressHud, false, 0.2f);
				}
			}
		}
		public float LoadingProgress
		{
			set
			{
				loadingProgress.value = value;
			}
		}

		public bool FadeScreen
		{
			set
			{
				if (value)
				{
					FadeGroup(fadeScreen, true, 0.5f);
				}
				else
				{
					FadeGroup(fadeScreen, false, 0.5f);
				}
			}
		}

		public void Initialize()
		{
			popupButtons.Initialize();
		}

		public void Unload()
		{
			popupButtons.Unload();
		}

		private void FadeGroup(CanvasGroup c, bool show, float time)
		{
			// The tag is unique per canvas group, so a new fade cancels only that group's running
			// fade.
			string tag = "fade" + c.GetInstanceID();
			Tween.Stop(c, tag);
			if (!show)
			{
				// An inactive group is already hidden.
				if (!c.gameObject.activeSelf)
				{
					return;
				}
				Tween.Value(0.2f, 0).From(c.alpha).To(0).OnUpdate(delegate (float f) { c.alpha = f; }).Target(c).Tags(tag).OnComplete(() => { c.gameObject.SetActive(false); }).Start();
			}
			else
			{
				// A group that is active and fully opaque needs no tween.
				if (c.gameObject.activeSelf && c.alpha == 1)
				{
					return;
				}

				if (!c.gameObject.activeSelf)
				{
					// Alpha is set to zero before activation so the group does not appear at its
					// old alpha.
					c.alpha = 0;
					c.gameObject.SetActive(true);
				}

				Tween.Value(0.2f, 0).From(c.alpha).To(1).OnUpdate(delegate (float f) { c.alpha = f; }).Target(c).Tags(tag).Start();
			}
		}
	}
}
