/*
 * One form of the account panel. It reports button presses, together with itself, to its owner
 * through actionButton, and shows or hides an inline error through AlertError. Editing either
 * input clears the error, and each enable hides any leftover error at once and refreshes the
 * displayed UserID.
 */
namespace BookStore
{
    using System;
    using EVMETOR;
    using UnityEngine;
    using UnityEngine.UI;
    using Events = UnityEngine.Events;
    using UI;

    public class RegistrationView : MonoBehaviour
    {
        [Serializable]
        public enum ActionType
        {
            Registration, Login, ForgotPassword, ShowRegistration, ShowLogin, ShowLoginForgotPassword
        }

        public RectTransform rectTransform;
        public AlertError alertError;
        public Registration.Status viewType;
        public InputField inputEmail;
        public InputField inputPassword;
        public Text textID;
        public Text textEmail;
        public RegistrationViewButton[] buttons;

        /// <summary>
        /// Assigned by Registration.Awake; while it is null, button presses are ignored.
        /// </summary>
        public Action<ActionType, RegistrationView> actionButton;

        /// <summary>
        /// Fetches the RectTransform lazily when none is assigned; Registration uses this height
        /// for its layout.
        /// </summary>
        public float GetHeight()
        {
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();
            return rectTransform.rect.height;
        }

        private void Awake()
        {
            if (buttons != null)
            {
                foreach (RegistrationViewButton b in buttons)
                {
                    // Each RegistrationViewButton reports only its ActionType, and ButtonClick
                    // adds this form as the second argument.
                    b.action = ButtonClick;
                }
            }
            if (inputEmail != null)
            {
                inputEmail.onValueChanged.AddListener((val) => ShowError(string.Empty));
            }
            if (inputPassword != null)
            {
                inputPassword.onValueChanged.AddListener((val) => ShowError(string.Empty));
            }
        }

        private void OnEnable()
        {
            if (alertError != null)
            {
                alertError.HideErrorFast();
            }
            if (textID != null)
            {
                textID.text = UserPreferences.instance.UserID;
            }
        }

        private void ButtonClick(ActionType type)
        {
            if (actionButton != null)
            {
                actionButton(type, this);
            }
        }

        /// <summary>
        /// Null or empty text hides the error, which is how callers clear it. Without an AlertError
        /// the method does nothing.
        /// </summary>
        public void ShowError(string text)
        {
            if (alertError == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                alertError.HideError();
            }
            else
            {
                alertError.ShowError(text);
            }
        }
    }
}
