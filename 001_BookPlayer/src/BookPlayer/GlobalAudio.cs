/*
 * Plays one global track at a time. GlobalAudio creates a SubAudio on a child GameObject for each
 * request and stops the previous one first. SubAudio asks the assets manager for the clip and
 * starts playback when the load callback delivers it. The volume ramps up from zero, and for a
 * non-looping clip a stop is scheduled after the clip's length. Stop ramps the volume down,
 * releases the asset and destroys the GameObject. Initialize must be called to subscribe to tag
 * on/off changes, which pause or resume the current track when its tag matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer
{
	public class GlobalAudio : MonoBehaviour
	{
		public class SubAudio : MonoBehaviour
		{
			public string audioKey;
			public bool loop;
			public string audioTag;
			public AudioSource audioSource;
			public bool paused;
			public Action onComplete;
			private Player player;
			private object assetRegister;

			private bool isPlaying;
			public bool IsPlaying
			{
				get
				{
					return isPlaying;
				}
			}
			public float Volume
			{
				get
				{
					return audioSource.volume;
				}
				set
				{
					if (audioSource != null)
					{
						audioSource.volume = value;
					}
				}
			}

			public void Play(Player player, string audioKey, bool loop, float volume, float pitch, string tag)
			{
				this.player = player;
				this.audioKey = audioKey;
				this.loop = loop;
				this.audioTag = tag;
				// The target volume is scaled by the tag's volume; for example, 0.8 with a tag
				// factor of 0.5 gives 0.4.
				volume *= player.audioManager.VolumeByTag(tag);

				audioSource = gameObject.AddComponent<AudioSource>();
				// Starting at zero lets the ramp rise from silence.
				audioSource.volume = 0;
				audioSource.loop = loop;
				audioSource.pitch = pitch;

				// When the tag is switched off, the clip still starts and is paused at once, so
				// OnTagStateChange can resume it later.
				paused = !player.audioManager.Get(tag);

				assetRegister = player.assetsManager.Register<AudioClip>(player.project, audioKey, delegate (AudioClip clip)
				{
					if (clip == null && audioSource != null)
					{
						audioSource.clip = null;
					}
					// The isPlaying guard keeps a repeated callback from restarting a clip that is
					// already playing.
					if (clip != null && gameObject != null && !isPlaying)
					{
						isPlaying = true;
						audioSource.clip = clip;
						audioSource.Play();

						if (paused)
						{
							audioSource.Pause();
						}

						Tween.Value(0.5f, 0).From(audioSource.volume).To(volume).OnUpdate(delegate (float f)
						{
							audioSource.volume = f;
						}).Target(this).Start();

						// Non-looping clips call onComplete and then Stop once the clip's length
						// has passed.
						if (!loop)
						{
							Tween.Delay(clip.length, new Action(() =>
							{
								isPlaying = false;
								if (onComplete != null) onComplete();
								Stop();
							})).Target(this).Start();
						}
					}
				});
				player.assetsManager.Load(new HashSet<string> { audioKey });
			}

			public void Stop()
			{
				// Cancels the pending ramp-up and completion delay so they cannot fire after
				// stopping.
				Tween.Stop(this);

				Tween.Value(0.5f, 0).From(audioSource.volume).To(0).OnUpdate(delegate (float f)
				{
					audioSource.volume = f;
				}).Target(this).OnComplete(() =>
				{
					isPlaying = false;
					audioSource.Stop();

					// Clearing both fields keeps the asset from being unloaded or unregistered
					// twice.
					if (audioKey != null)
					{
						player.assetsManager.Unload(new HashSet<string> { audioKey });
						audioKey = null;
					}
					if (assetRegister != null)
					{
						player.assetsManager.UnRegister(assetRegister);
						assetRegister = null;
					}

					Destroy(gameObject);
				}).Start();
			}

			/// <summary>
			/// Stops the tweens that target this object so their callbacks do not reach a destroyed
			/// source.
			/// </summary>
			private void OnDestroy()
			{
				isPlaying = false;
				Tween.Stop(this);
			}
		}

		public Player player;

		private SubAudio currentAudio;

		public SubAudio Play(string key, bool loop, float volume, float pitch, string tag, Action onComplete = null)
		{
			// A request for the key that is already playing returns the same instance; a finished
			// track or a different key starts fresh.
			if (currentAudio != null && currentAudio.IsPlaying && currentAudio.audioKey == key)
			{
				return currentAudio;
			}

			Stop();

			GameObject go = new GameObject(key);
			go.transform.SetParent(transform);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;

			currentAudio = go.AddComponent<SubAudio>();
			currentAudio.onComplete = onComplete;

			currentAudio.Play(player, key, loop, volume, pitch, tag);

			return currentAudio;
		}

		public void Stop()
		{
			if (currentAudio != null)
			{
				currentAudio.Stop();
				// The reference is dropped at once while the old SubAudio fades out and destroys
				// itself on its own.
				currentAudio = null;
			}
		}

		/// <summary>
		/// Needs player to be set first; OnDestroy removes the handler.
		/// </summary>
		public void Initialize()
		{
			player.audioManager.onChange += OnTagStateChange;
		}

		void OnDestroy()
		{
			player.audioManager.onChange -= OnTagStateChange;
		}

		private void OnTagStateChange(string tag, bool value)
		{
			if (currentAudio != null && currentAudio.audioTag == tag)
			{
				currentAudio.paused = !value;
				if (currentAudio.audioSource != null)
				{
					// Only acts when the source's state differs from the requested one.
					if (value && !currentAudio.audioSource.isPlaying)
					{
						currentAudio.audioSource.UnPause();
					}
					else if (!value && currentAudio.audioSource.isPlaying)
					{
						currentAudio.audioSource.Pause();
					}
				}
			}
		}
	}
}
