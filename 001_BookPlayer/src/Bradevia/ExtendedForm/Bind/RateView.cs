using UnityEngine;

namespace Bradevia.ExtendedForm.Bind
{
	// One page of the rate dialog; closeEvent is the analytics event sent when the dialog is
	// closed on this page.
	public class RateView : MonoBehaviour
	{
		public string closeEvent;

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
