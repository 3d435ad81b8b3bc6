/*
 * Turns a click on a Button, or failing that a CustomButtonColor, into a call to action with this
 * component's ActionType.
 */
namespace BookStore
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Events = UnityEngine.Events;
    using UI;

    public class RegistrationViewButton : MonoBehaviour
    {
        public RegistrationView.ActionType type;
        public Action<RegistrationView.ActionType> action;

        private void Awake()
        {
            Button button = GetComponent<Button>();
            // A Button takes priority, and the return keeps a CustomButtonColor on the same object
            // from firing as well.
            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    // action is read at click time, so it can be assigned after Awake.
                    if (action != null) action(type);
                });
                return;
            }
            CustomButtonColor customButton = GetComponent<CustomButtonColor>();
            if (customButton != null)
            {
                customButton.onClick.AddListener(() =>
                {
                    if (action != null) action(type);
                });
            }
        }
    }
}
