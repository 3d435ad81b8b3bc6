/*
 * On each pointer click, plays the assigned clip at the sound-effects volume from BookStore
 * preferences, or at full volume when no BookStore exists. It calls PlaySound on parent when one
 * is set, otherwise on itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookStore.Misc
{
    public class ButtonSound : MonoBehaviour, IPointerClickHandler
    {
        public AudioClip audioClip;
        public MonoBehaviour parent;

        public void OnPointerClick(PointerEventData eventData)
        {
            float volume = 1f;
            if (BookStore.instance != null) {
                volume = BookStore.instance.preferences.SoundFXVolume;
            }

            if (parent != null)
                parent.PlaySound(audioClip, volume);
            else
                this.PlaySound(audioClip, volume);
        }
    }
}
