using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.UI
{
	// The HUD's row of popup buttons: one for each popup that the page's Popup actions open and
	// whose scene has a "popup-button" image. A button can be tapped, to open its popup again, once
	// that popup has been opened; it is marked once the popup has been completed.
	public class PopupButtons : MonoBehaviour
	{
		// A hidden button (a RawImage with a child "Passed") copied for each popup.
		public Button template;

		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

		public void Initialize()
		{
			Unload();
		}

		public void Unload()
		{
			foreach (var button in buttons.Values)
			{
				Destroy(button.gameObject);
			}
			buttons.Clear();
		}

		// A new page starts with its buttons shut and unmarked.
		public void ResetAll()
		{
			foreach (var button in buttons.Values)
			{
				button.interactable = false;
				button.transform.Find("Passed").gameObject.SetActive(false);
			}
		}

		// A null texture (the page's images unloaded) takes the button away.
		public void SetTexture(int id, Texture2D texture)
		{
			Button button;
			if (texture == null)
			{
				if (buttons.TryGetValue(id, out button))
				{
					Destroy(button.gameObject);
					buttons.Remove(id);
				}
				return;
			}

			if (!buttons.TryGetValue(id, out button))
			{
				button = Instantiate(template, transform);
				button.name = "Popup-" + id;
				button.interactable = false;
				button.transform.Find("Passed").gameObject.SetActive(false);
				button.onClick.AddListener(() => Open(id));
				button.gameObject.SetActive(true);
				buttons[id] = button;
			}
			button.GetComponent<RawImage>().texture = texture;
		}

		public void SetEnabled(int id)
		{
			Button button;
			if (buttons.TryGetValue(id, out button))
			{
				button.interactable = true;
			}
		}

		public void SetPassed(int id)
		{
			Button button;
			if (buttons.TryGetValue(id, out button))
			{
				button.interactable = true;
				button.transform.Find("Passed").gameObject.SetActive(true);
			}
		}

		void Open(int id)
		{
			var player = Player.instance;
			if (player.project != null)
			{
				player.ShowPopup(Array.Find(player.project.scenes, s => s.id == id));
			}
		}
	}
}
