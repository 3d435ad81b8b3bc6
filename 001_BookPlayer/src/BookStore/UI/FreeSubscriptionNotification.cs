/*
 * Keeps a static reference to the live instance and runs CheckNotificationStatus each time it is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class FreeSubscriptionNotification : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever instance last ran Awake, and cleared by OnDestroy of any instance.
        /// </summary>
        public static FreeSubscriptionNotification instance;

        public CanvasGroup canvas;

        public Text notificationText;

        private void Awake()
        {
            instance = this;
        }

        private void OnEnable()
        {
            CheckNotificationStatus();
        }

        public static void CheckNotificationStatus()
        {
            if (instance == null)
            {
                return;
            }
        }

        private void OnDestroy()
        {
            instance = null;
        }
    }
}
