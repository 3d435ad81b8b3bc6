/*
 * Plays one looping clip on an AudioSource that is added on first Play, fading it in over half a
 * second whenever the component is enabled or Play is called. Stop fades from the current volume
 * to zero and then stops the source. Both fades share the volume field, so a new fade begins where
 * the last one left off.
 */
using UnityEngine;

namespace BookStore.Misc
{
    public class BackgroundMusic : MonoBehaviour
    {
        public AudioClip audioClip;

        private AudioSource audioSource;
        private float volume;

        private void OnEnable()
        {
            Play();
        }

        public void Play()
        {
            volume = 0f;
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.clip = audioClip;
                audioSource.loop = true;
                audioSource.volume = volume;
                audioSource.playOnAwake = false;
            }

            // Playback starts only when the source is silent, so a repeated Play does not restart
            // the clip from its beginning.
            if (!audioSource.isPlaying)
            {
                volume = 0f;
                audioSource.volume = 0f;
                audioSource.Play();
            }

            // Stopping this target's tween first keeps a running fade-out's OnComplete from
            // stopping the source after Play.
            Tween.Stop(this);
            Tween.Value(0.5f).From(volume).To(1f).OnUpdate(f => {
                volume = f;
                audioSource.volume = f;
            }).Target(this).Start();
        }

        public void Stop()
        {
            // Nothing has been played yet, so there is no source to fade.
            if (audioSource == null)
                return;

            Tween.Stop(this);
            Tween.Value(0.5f).From(volume).To(0f).OnUpdate(f => {
                volume = f;
                audioSource.volume = f;
            }).Target(this).OnComplete(() => audioSource.Stop()).Start();
        }

        public void OnDestroy()
        {
            // Keeps fade callbacks from touching the source after this object is destroyed.
            Tween.Stop(this);
        }
    }
}
