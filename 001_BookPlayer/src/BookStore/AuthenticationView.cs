/*
 * Clears an authentication form each time it is enabled and lets callers put a message in its
 * error label. Every UI reference is optional and is skipped when it is not assigned.
 */
namespace BookStore
{
    using UnityEngine;
    using UnityEngine.UI;

    public class AuthenticationView : MonoBehaviour
    {
        public InputField email;
        public InputField password;
        public InputField userName;
        public Toggle sendNotification;
        public Text errorText;
        public Text infoText;

        /// <summary>
        /// Runs on every enable, so reopening the form drops typed credentials and old errors, and
        /// the notification toggle goes back to on.
        /// </summary>
        private void OnEnable()
        {
            if (email != null)
            {
                email.text = string.Empty;
            }
            if (password != null)
            {
                password.text = string.Empty;
            }
            if (userName != null)
            {
                userName.text = string.Empty;
            }
            if (errorText != null)
            {
                errorText.text = string.Empty;
            }
            if (sendNotification != null)
            {
                sendNotification.isOn = true;
            }
        }

        public void ShowError(string error)
        {
            if (errorText != null)
            {
                errorText.text = error;
            }
        }
    }
}
