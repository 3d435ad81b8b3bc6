/*
 * One tile of the pipe puzzle. Each click rotates it 90° with a scale pulse and a sound. When the
 * pulse ends it checks its own angle and, once upright, locks itself, plays the match sound and
 * asks Pipe to check the whole board. Clicks are ignored while the board is not interactable,
 * during an animation, on static tiles, or once the tile is valid.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookPlayer.Popups.Pipe
{
    public class Piece : MonoBehaviour, IPointerClickHandler
    {
        [System.NonSerialized] public Pipe pipe;
        [System.NonSerialized] public bool isStatic;

        private bool inAnimate;
        private bool valid;
        private AudioSource rotationAudioSource;
        private AudioSource matchAudioSource;

        public bool IsValid()
        {
            // Accepts rounded angles of 358, 359, 0 and 1. For example, 359 gives (359+2) % 360 =
            // 1 < 4, while 2 gives 4, which fails.
            return (Mathf.Abs(Mathf.RoundToInt(transform.localEulerAngles.z)) + 2) % 360 < 4;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!pipe.interactable || inAnimate || isStatic || valid)
            {
                return;
            }
            (transform as RectTransform).SetAsLastSibling();
            rotationAudioSource = pipe.player.audioManager.PlaySoundShot(pipe.rotationAudio);
            inAnimate = true;
            Tween.Scale(this, 0.13f, 0f).To(1.1f, 1.1f).PingPong.OnComplete(() =>
            {
                inAnimate = false;
                // Validity is checked in the scale tween's completion, independent of the separate
                // rotate tween.
                valid = IsValid();
                if (valid)
                {
                    matchAudioSource = pipe.player.audioManager.PlaySoundShot(pipe.matchAudio);
                    pipe.CheckCompletion();
                }
            }).Start();
            Tween.Rotate(this, 0.25f).ToZ(transform.localEulerAngles.z + 90f).Start();
        }

        private void OnDisable()
        {
            // Pending sound sources are stopped and destroyed when the tile is disabled.
            if (rotationAudioSource != null)
            {
                Tween.Stop(rotationAudioSource);
                Destroy(rotationAudioSource);
                rotationAudioSource = null;
            }

            if (matchAudioSource != null)
            {
                Tween.Stop(matchAudioSource);
                Destroy(matchAudioSource);
                matchAudioSource = null;
            }
        }
    }
}
