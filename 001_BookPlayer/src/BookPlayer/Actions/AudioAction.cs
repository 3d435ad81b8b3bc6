/*
 * Plays audio for an action by one of three routes. A global action goes through a shared
 * GlobalAudio under the project. Otherwise it uses the target node's audio component, or a clip
 * loaded by key into an AudioSource on a GameObject created for this action. Initialize registers
 * the clip with the asset manager, preferring a locale-specific key, and non-global actions
 * subscribe to the audio manager's tag on/off events. Update polls the active source and calls
 * Complete once it has ended; playing, paused and hwPlaying record that progress. Pausing follows
 * both the scene pause and the audio manager's switch for this action's tag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace BookPlayer.Actions
{
    public class AudioAction : BaseAction
    {
        public AudioSource audioSource;
        public AudioClip audioClip;

        private float volume = 1f;
        private bool loop;
        private bool singleton;
        private bool global;
        private string tag;
        private string audioKey;
        private bool playing;
        private bool paused;
        private bool hwPlaying;
        private Node audioNode;
        private Tween.Base completeTween;
        private GameObject audioGo;
        private GlobalAudio.SubAudio globalSubAudio;

        /// <summary>
        /// Searches the project's children on every access and creates a GlobalAudio if none is
        /// found. Initialize runs only on the instance that was just created.
        /// </summary>
        private GlobalAudio globalAudio
        {
            get {
                var result = project.GetComponentInChildren<GlobalAudio>();
                if (result == null)
                {
                    var audioGo = new GameObject("GlobalAudio");
                    audioGo.transform.SetParent(project.transform);
                    audioGo.transform.localPosition = Vector3.zero;
                    audioGo.transform.localScale = Vector3.one;
                    result = audioGo.AddComponent<GlobalAudio>();

                    result.player = player;
                    result.Initialize();
                }
                return result;
            }
        }

        /// <summary>
        /// Setting a new value reapplies volume × tag volume to whichever source is active.
        /// Assigning the same value does nothing.
        /// </summary>
        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                if (volume != value)
                {
                    volume = value;
                    if (playing)
                    {
                        var vol = volume * player.audioManager.VolumeByTag(tag);
                        if (audioSource != null)
                        {
                            audioSource.volume = vol;
                        }
                        if (targetNode != null && targetNode.audioComponent != null && targetNode.audioComponent.audioSource != null)
                        {
                            targetNode.audioComponent.audioSource.volume = vol;
                        }
                    }
                    if (globalSubAudio != null && globalSubAudio.IsPlaying)
                    {
                        globalSubAudio.Volume = volume * player.audioManager.VolumeByTag(tag);
                    }
                }
            }
        }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);

            loop = data.Get<bool>("loop");
            singleton = data.Get<bool>("singleton");
            global = data.Get<bool>("global");
            tag = data.Get<string>("tag");
            volume = 1f;

            var audio = data["audio"] as Hashtable;
            if (audio != null)
            {
                audioKey = audio.Get<string>("key");

                // A key found under locales[player.locale] overrides the base key. A missing
                // locale entry keeps the base key.
                var locales = audio.Get<Hashtable>("locales", null);
                if (locales != null)
                {
                    var audioLocale = locales.Get<Hashtable>(player.locale);
                    if (audioLocale != null)
                    {
                        audioKey = audioLocale.Get<string>("key", audioKey);
                    }
                }

                // The clip arrives through this callback. If a source already exists by then, it
                // is given the clip too.
                scene.player.assetsManager.Register<AudioClip>(scene, audioKey, (clip) => {
                    audioClip = clip;

                    if (audioSource != null)
                    {
                        audioSource.clip = clip;
                    }
                });
            }

            if (!global)
            {
                player.audioManager.onChange += new Action<string, bool>(OnTagStateChange);
            }
        }

        public override void ResetAction()
        {
            base.ResetAction();

            hwPlaying = false;
            playing = false;
            paused = false;

            if (targetNode != null && targetNode.audioComponent != null)
            {
                // Resetting takes the action volume from the target's audio component, when there
                // is one.
                volume = targetNode.audioComponent.volume;
            }
        }

        public override void Start()
        {
            // A singleton action first stops every other singleton AudioAction in the scene, so
            // only one plays at a time.
            if (singleton)
            {
                scene.allSceneActions.ForEach((a) =>
                {
                    if (a is AudioAction && a != this && ((AudioAction)a).singleton)
                    {
                        a.Stop();
                    }
                });
            }

            if (global)
            {
                string key = null;

                // These locals shadow the field; the field is read as this.volume. Example:
                // component volume 0.5 × action volume 0.8 plays at 0.4.
                var volume = 1f;
                var pitch = 1f;
                if (targetNode != null && targetNode.audioComponent != null)
                {
                    key = targetNode.audioComponent.GetAudioKey();
                    volume = targetNode.audioComponent.volume;
                    pitch = targetNode.audioComponent.pitch;
                }
                else
                {
                    key = audioKey;
                }

                if (!string.IsNullOrEmpty(key))
                {
                    // Completion is signalled by GlobalAudio's callback, not by Update. base.Start
                    // runs even when there is no key to play.
                    globalSubAudio = globalAudio.Play(key, loop, volume * this.volume, pitch, tag, () => Complete());
                }

                base.Start();
            }
            else
            {
                if (targetNode != null && targetNode.audioComponent != null)
                {
                    audioNode = targetNode;
                    // Here `volume` is the field, because the local from the global branch is out
                    // of scope.
                    audioNode.audioComponent.Play(loop, volume);
                    hwPlaying = false;
                    playing = true;
                }
                else if (audioClip != null)
                {
                    // An existing source is reused: it is stopped, given the clip again, rewound
                    // to 0 and restarted.
                    if (audioSource != null)
                    {
                        audioSource.Stop();
                        audioSource.clip = audioClip;
                        audioSource.loop = loop;
                        audioSource.time = 0;
                        audioSource.volume = Volume * player.audioManager.VolumeByTag(tag);
                        audioSource.Play();
                    }
                    else
                    {
                        audioGo = new GameObject("audio");
                        audioGo.transform.SetParent(scene.transform);

                        audioSource = audioGo.AddComponent<AudioSource>();
                        // Popup scenes route to the popup mixer group, and every other scene type
                        // routes to the scene group.
                        audioSource.outputAudioMixerGroup = scene.type == Scene.Type.Popup ? player.popupAudioGroup : player.sceneAudioGroup;
                        audioSource.clip = audioClip;
                        audioSource.loop = loop;
                        audioSource.time = 0;
                        audioSource.volume = Volume * player.audioManager.VolumeByTag(tag);
                        audioSource.Play();
                    }
                    hwPlaying = false;
                    playing = true;
                }
                paused = false;
                // If the tag is switched off, playback is paused right after it starts. Otherwise
                // a paused scene pauses it.
                if (!player.audioManager.Get(this.tag))
                {
                    OnTagStateChange(this.tag, false);
                }
                else if (scene.IsPaused)
                {
                    PauseAudio();
                }
                base.Start();

                // When there is neither an audio component nor a loaded clip, nothing plays and
                // the action completes immediately.
                if (!playing)
                {
                    Complete();
                }
            }
        }

        public override void Stop()
        {
            // playing is read before StopPlaying clears it, so the "Stop" relations fire only when
            // audio was actually playing.
            var wasPlaying = playing;

            if (global)
            {
                // A global action stops the whole GlobalAudio, not just its own sub-audio.
                globalAudio.Stop();
            }
            StopPlaying();

            if (wasPlaying)
            {
                InvokeRelations("Stop");
            }
        }

        public override void Pause()
        {
            base.Pause();
            if (!global)
            {
                PauseAudio();
            }
        }

        public override void Unpause()
        {
            base.Unpause();
            if (!global)
            {
                UnpauseAudio();
            }
        }

        public override void StopPlaying()
        {
            hwPlaying = false;
            playing = false;
            paused = false;
            if (audioNode != null)
            {
                audioNode.audioComponent.Stop();
                audioNode = null;
            }
            if (audioSource != null)
            {
                Tween.Stop(audioSource);

                // The generated GameObject is destroyed, so the next Start creates a new source.
                UnityEngine.Object.Destroy(audioGo);
                audioGo = null;
                audioSource = null;
            }
        }

        public override void Update()
        {
            if (playing && !paused)
            {
                var isEnded = false;
                if (targetNode != null && targetNode.audioComponent != null && targetNode.audioComponent.audioSource != null)
                {
                    var source = targetNode.audioComponent.audioSource;
                    // hwPlaying latches once the source has been seen playing past time 0. A
                    // source that is stopped at time 0 with a valid clip and has never been seen
                    // playing does not count as ended yet.
                    hwPlaying = hwPlaying || (source.isPlaying && source.time != 0);
                    isEnded = !source.isPlaying && (source.clip == null || hwPlaying || source.time != 0 || source.clip.length == 0);
                }
                else if (audioClip != null && audioSource != null)
                {
                    hwPlaying = hwPlaying || (audioSource.isPlaying && audioSource.time != 0);
                    isEnded = !audioSource.isPlaying && (audioSource.clip == null || hwPlaying || audioSource.time != 0 || audioSource.clip.length == 0);
                }

                if (isEnded)
                {
                    hwPlaying = false;
                    playing = false;
                    Complete();
                }
            }
        }

        /// <summary>
        /// While the scene is paused, any tag event pauses the audio. Otherwise only events for
        /// this action's own tag toggle it.
        /// </summary>
        private void OnTagStateChange(string tag, bool value)
        {
            if (scene.IsPaused)
            {
                PauseAudio();
            }
            else if (playing && tag == this.tag) {
                if (value)
                {
                    UnpauseAudio();
                }
                else
                {
                    PauseAudio();
                }
            }
        }

        private void PauseAudio()
        {
            if (playing && !paused)
            {
                if (targetNode != null && targetNode.audioComponent != null)
                {
                    // This checks for the audio component but not its audioSource, unlike Update.
                    targetNode.audioComponent.audioSource.Pause();
                }
                else if (audioClip != null && audioSource != null)
                {
                    audioSource.Pause();
                }
                paused = true;
            }
        }

        private void UnpauseAudio()
        {
            // Resuming also requires the tag to be switched on, so the audio stays paused while
            // its tag is off.
            if (playing && paused && player.audioManager.Get(this.tag))
            {
                if (targetNode != null && targetNode.audioComponent != null)
                {
                    targetNode.audioComponent.audioSource.UnPause();
                }
                else if (audioClip != null && audioSource != null)
                {
                    audioSource.UnPause();
                }
                paused = false;
            }
        }
    }
}
