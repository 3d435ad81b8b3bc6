/*
 * Slides the top menu between a visible anchored position and one 200 units up, with tweens tagged
 * "menu". Show activates the object, brings it to the front and stops running menu tweens; Hide
 * deactivates the object once its slide ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
	public class TopMenu : MonoBehaviour
	{
		readonly Vector3 hidePosition = new Vector3(0, 200);
		readonly Vector3 showPosition = Vector3.zero;

        public void Show(Action onComplete = null)
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            // Last sibling is drawn above the other children of the same parent.
            transform.SetAsLastSibling();
            // A Hide still sliding would turn the menu off at its end.
            Tween.Stop(transform, "menu");
            transform.Move(0.3f, 0.1f).Anchored.To(showPosition)
                .OnComplete(onComplete)
                .Tags("menu").Start();
        }

        public void Hide(Action onComplete = null)
        {
            transform.Move(0.3f, 0f).Anchored.To(hidePosition)
                .OnComplete(() =>
                {
                    // Deactivated before the callback runs, so the callback sees the menu already
                    // inactive.
                    gameObject.SetActive(false);
                    if (onComplete != null)
                        onComplete();
                })
                .Tags("menu").Start();
        }      
    }   
}
