/*
 * Plays one localized audio clip through an AudioSource it creates, and keeps its own playback
 * clock. Initialize picks the locale's sub-table and registers with the assets manager, whose
 * callback assigns or clears the clip. Play, Pause, UnPause and Stop drive the source and the
 * IsPlaying/IsPaused flags. Update advances the clock from unscaled frame time and pitch while
 * playing, and OnApplicationPause removes the time spent with the app suspended.
 */
using System.Collections;
using UnityEngine;

namespace BookPlayer.Components
{
    public class AudioComponent : BaseComponent
    {
        #region Default param values
        /// <summary>
        /// Base volume. The applied volume is this value times the audio manager's factor for the
        /// GameObject's tag.
        /// </summary>
        public float volume;
        public float pitch;
        #endregion

        #region Public intern param
        public AudioSource audioSource = null;
        public bool IsPlaying { get; protected set; }
        public bool IsPaused { get; protected set; }
        #endregion

        /// <summary>
        /// Own playback clock in seconds, scaled by pitch. GetTime blends it with the source's
        /// time.
        /// </summary>
        private float time;
        /// <summary>
        /// Length of the last application suspension, subtracted once from the clock.
        /// </summary>
        private float pauseTime;
        private float applicationPausedTime;

        private string audioKey = null;

        #region Initialize functions
        public override void Initialize(System.Collections.Hashtable data)
        {
            this.volume = data.GetFloat("volume", 1f);
            this.pitch = data.GetFloat("pitch", 1f);
            // Top-level key, which may differ from the localized key used for loading below.
            this.audioKey = data.Get<string>("key");

            this.audioSource = this.gameObject.AddComponent<AudioSource>();
            this.audioSource.playOnAwake = false;
            this.audioSource.outputAudioMixerGroup = (node.scene.type == Scene.Type.Popup) ? node.player.popupAudioGroup : node.player.sceneAudioGroup;

            System.Collections.Hashtable newData;
            // Lookup order is the current locale's table, then "default", then the top-level data
            // itself.
            if (data.ContainsKey(node.player.locale))
            {
                newData = data.Get<System.Collections.Hashtable>(node.player.locale, null);
            }
            else
            {
                newData = data.Get<System.Collections.Hashtable>("default");
            }

            if (newData == null) newData = data;

            node.player.assetsManager.Register<AudioClip>(this, newData.Get<string>("key"), (AudioClip audioClip) =>
            {
                if (audioClip == null)
                {
                    // A missing clip halts playback and resets the clock and flags.
                    Stop();
                }

                if (audioSource != null)
                {
                    audioSource.clip = audioClip;
                }
            });
        }


        public string GetAudioKey()
        {
            return this.audioKey;
        }


        public override void Reset()
        {
            base.Reset();

            audioSource.Stop();
            audioSource.volume = volume * node.player.audioManager.VolumeByTag(tag);
            audioSource.pitch = pitch;

            time = 0f;
            pauseTime = 0f;

            IsPlaying = false;
            IsPaused = false;
        }
        #endregion

        #region Public functions

        public float GetTime()
        {
            // Follows the source position but never lags the own clock by more than 0.5 s. With
            // time 10 and the source back at 3 after a loop, this gives 9.5. With the source at
            // 10.2, it gives 10.
            return Mathf.Max(Mathf.Min(time, audioSource.time), time - 0.5f);
        }


        public void Play(bool loop)
        {
            Play(loop, volume);
        }


        /// <summary>
        /// The volume argument applies to this play only, and the stored volume field is left
        /// unchanged.
        /// </summary>
        public void Play(bool loop, float volume)
        {
            audioSource.Stop();
            audioSource.loop = loop;
            audioSource.time = 0f;
            audioSource.volume = volume * node.player.audioManager.VolumeByTag(base.tag);
            audioSource.Play();
            time = 0f;
            pauseTime = 0f;

            IsPlaying = true;
            IsPaused = false;
        }


        public void Stop()
        {
            // Null-checked, unlike Pause and UnPause, because it is also reached from the asset
            // callback.
            if (audioSource != null)
            {
                audioSource.Stop();
            }

            time = 0f;
            pauseTime = 0f;

            IsPlaying = false;
            IsPaused = false;
        }


        public void Pause()
        {
            audioSource.Pause();
            IsPaused = true;
        }


        public void UnPause()
        {
            audioSource.UnPause();
            IsPaused = false;
        }
        #endregion

        #region MonoBehaviour
        private void Update()
        {
            if (!IsPaused && IsPlaying && audioSource != null)
            {
                // When the source stops on its own, such as a non-looping clip ending, IsPlaying
                // is cleared.
                if (!audioSource.isPlaying)
                {
                    IsPlaying = false;
                }
                else
                {
                    // Unscaled, so Time.timeScale does not stretch the clock.
                    float deltaTime = Time.unscaledDeltaTime;

                    // Subtracts the suspension only on a frame whose delta covers it. After a 30 s
                    // pause, a 30.02 s frame adds 0.02. A shorter frame counts fully and leaves
                    // pauseTime pending.
                    if (deltaTime >= pauseTime && pauseTime > 0f)
                    {
                        deltaTime -= pauseTime;
                        pauseTime = 0f;
                    }

                    time += deltaTime * audioSource.pitch;
                }
            }
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                applicationPausedTime = Time.realtimeSinceStartup;
            }
            else
            {
                pauseTime = Time.realtimeSinceStartup - applicationPausedTime;
            }
        }
        #endregion
    }
}
