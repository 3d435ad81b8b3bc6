/*
 * Shows an error message by cross-fading two sets of canvas groups: the ones in hideInError fade
 * out while the ones in showInErrors fade in. Hiding reverses the fade, or HideErrorFast swaps
 * them at once. The hiden flag records which state the panel is in. It stops a repeated show or
 * hide from running its fade again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.EVMETOR
{
	public class AlertError : MonoBehaviour 
	{
		public Text errorText;

		public CanvasGroup[] hideInError;
		public CanvasGroup[] showInErrors;

		/// <summary>
		/// True while the error groups are hidden. ShowError sets it to false only when its fade
		/// finishes, and both hide methods set it back to true.
		/// </summary>
		bool hiden = true;

		public void ShowError(string text)
		{
			// A null or empty message is treated as a request to hide the panel.
			if (string.IsNullOrEmpty(text))
			{
				HideError();
			}
			else
			{
				errorText.text = text;

			    // If the panel is already shown, only the text is replaced, with no new fade.
			    if (!hiden)
			    {
			        return;
			    }

			    foreach (var item in showInErrors)
			    {
			        // Alpha is set to zero before the objects are activated, so they do not flash
			        // fully visible for a frame before the tween starts.
			        item.alpha = 0;
			        item.gameObject.SetActive(true);
			    }

			    Tween.Value(0.2f, 0f).From(0f).To(1f).OnUpdate(f =>
			    {
			        foreach (var item in hideInError)
			        {
			            item.alpha = 1 - f;
			        }

			        foreach (var item in showInErrors)
			        {
			            item.alpha = f;
			        }
			    })
			        .OnComplete(() =>
			        {
			            hiden = false;
			        })
			        .Start();
			}
		}

		public void HideErrorFast()
		{
			if (hiden)
			{
				return;
			}

			foreach (var item in hideInError)
			{
				item.alpha = 1;
			}

			foreach(var item in showInErrors)
			{
				item.alpha = 0;
				item.gameObject.SetActive(false);
			}

			hiden = true;
		}

		public void HideError()
		{
			if (hiden)
			{
				return;
			}

		    // The value runs from 1 to 0 over 0.25 s, so the hideInError groups get 1 - f and end
		    // fully visible, while the error groups fade out. They are deactivated only in
		    // OnComplete, after the fade ends.
		    Tween.Value(0.25f, 0).From(1f).To(0f).OnUpdate(f =>
		    {
		        foreach (var item in hideInError)
		        {
		            item.alpha = 1 - f;
		        }

		        foreach (var item in showInErrors)
		        {
		            item.alpha = f;
		        }
		    }).OnComplete(() =>
		    {
		        foreach (var item in showInErrors)
		        {
		            item.gameObject.SetActive(false);
		        }

		        hiden = true;
		    }).Start();
        }
	}

}
