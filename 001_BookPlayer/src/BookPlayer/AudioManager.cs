/*
 * Keeps the player's audio settings: two volume levels that notify listeners when they change, and
 * on/off flags by tag that are saved to player settings and reported through onChange. Each
 * one-shot clip gets its own AudioSource on this GameObject, and a delayed tween removes it when
 * the clip ends. Initialize must run after player is assigned and before Get or Set, because it
 * creates the flag table and loads the stored volumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer {

    public class AudioManager : MonoBehaviour {

        /// <summary>
        /// Raised by Set with the tag and its new value; Initialize and RemoveEvents drop all
        /// subscribers.
        /// </summary>
        public event Action<string, bool> onChange;
        public event Action onAudioVolumeChange;

        //Links
        [NonSerialized]
        public Player player;

        /// <summary>
        /// Flags by tag; a tag with no entry counts as on.
        /// </summary>
        private Dictionary<string, bool> state;

        //Volume
        private float soundfxVolume = 1.0f;
        private float musicVolume = 1.0f;

        public float SoundFXVolume {
            get
            {
                return soundfxVolume;
            }
            set
            {
                // Listeners are told only when the value actually differs, so assigning the same
                // volume again is silent.
                if (soundfxVolume != value)
                {
                    soundfxVolume = value;
                    //upated listenentrs
                    if (onAudioVolumeChange != null)
                    {
                        onAudioVolumeChange();
                    }
                }
            }
        }

        public float MusicVolume {
            get
            {
                return musicVolume;
            }
            set
            {
                if (musicVolume != value)
                {
                    musicVolume = value;
                    //upated listenentrs
                    if (onAudioVolumeChange != null)
                    {
                        onAudioVolumeChange();
                    }
                }
            }
        }

        /// <summary>
        /// Only the exact tag "music" maps to the music volume; every other tag, null included,
        /// gets the sound effect volume.
        /// </summary>
        public float VolumeByTag(string tag)
        {
            return (tag == "music") ? MusicVolume : SoundFXVolume;
        }

        public void Initialize()
        {
            state = new Dictionary<string, bool>();

            onChange = null;

            // Going through the properties fires onAudioVolumeChange for each stored volume that
            // differs from the current one.
            SoundFXVolume = player.playerStoreBinding.SoundFXVolume;
            MusicVolume = player.playerStoreBinding.MusicVolume;
        }

        public void RemoveAll()
        {

            //stop sound waves
            Tween.Stop("audio-manager-sound-shots");

            //remove audio sources
            foreach (AudioSource audioSource in this.GetComponents<AudioSource>())
            {
                audioSource.clip = null;
                Destroy(audioSource);
            }
        }

        public void RemoveEvents()
        {
            //remove events
            this.onChange = null;

        }

        public bool Get(string tag)
        {

            if (string.IsNullOrEmpty(tag))
            {
                return true;
            }

            //find state value
            bool value = true;
            // The lookup trims and lowercases the tag.
            if (!this.state.TryGetValue(tag.Trim().ToLower(), out value))
            {
                return true;
            }

            return value;
        }

        public void Set(string tag, bool value)
        {

            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            //no change required
            if (this.Get(tag) == value)
            {
                return;
            }

            //save
            this.state[tag] = value;
            player.settings.Set("audio-manager-tag-" + tag, value);

            //fire events
            if (this.onChange != null)
            {
                this.onChange(tag, value);
            }

            //blockwise settings
            if (tag == "narration" && value)
            {
                this.Set("tips", !value);
            }
            else
            if (tag == "tips" && value)
            {
                this.Set("narration", !value);
            }
        }

        public AudioSource PlaySoundShot(AudioClip audioClip, float volume = 1.0f, Action onComplete = null)
        {

            if (audioClip != null)
            {

                AudioSource audioSource = this.gameObject.AddComponent<AudioSource>();
                audioSource.clip = audioClip;
                // The volume is fixed when the clip starts: a factor of 0.5 with SoundFXVolume at
                // 0.8 plays at 0.4.
                audioSource.volume = volume * SoundFXVolume;
                audioSource.Play();

                // The tag lets RemoveAll cancel pending removals before it destroys the sources
                // itself.
                Tween.Delay(audioClip.length, ()=> {
                    
                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    Destroy(audioSource);
                    
                }).Target(audioSource).Tags("audio-manager-sound-shots").Start();
                return audioSource;
            }

            // A null clip plays nothing and never calls onComplete.
            return null;
        }

    }

}
