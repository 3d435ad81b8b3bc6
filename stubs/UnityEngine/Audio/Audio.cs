// Engine stand-in: audio. AudioClip knows its length (WAV headers are read); AudioSource "plays" for the clip's length in simulated time; the mixer keeps its floats.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public int channels { get; private set; } = 1;
		public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}

		// Reads the length from a RIFF/WAVE file; other formats (mp3, ogg, opus) are not decoded and give a clip of length 0 unless a length is given.
		internal static AudioClip FromBytes(string name, byte[] bytes, float fallbackLength)
		{
			var clip = new AudioClip { name = name };
			try
			{
				if (bytes.Length > 12 && System.Text.Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && System.Text.Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE")
				{
					int pos = 12, bits = 16;
					while (pos + 8 <= bytes.Length)
					{
						string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
						int size = BitConverter.ToInt32(bytes, pos + 4);
						if (id == "fmt ") { clip.channels = BitConverter.ToInt16(bytes, pos + 10); clip.frequency = BitConverter.ToInt32(bytes, pos + 12); bits = BitConverter.ToInt16(bytes, pos + 22); }
						else if (id == "data") { clip.samples = Math.Min(size, bytes.Length - pos - 8) / Math.Max(1, clip.channels * bits / 8); break; }
						pos += 8 + size + (size & 1);
					}
					return clip;
				}
			}
			catch (Exception) { }
			clip.frequency = 44100;
			clip.samples = (int)(fallbackLength * 44100);
			return clip;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		[NonSerialized] bool playing, paused;
		[NonSerialized] float startedAt, pausedPosition;
		[NonSerialized] readonly List<(AudioClip clip, float until)> oneShots = new List<(AudioClip, float)>();

		float Position { get { return paused ? pausedPosition : (Time.time - startedAt) * Mathf.Abs(pitch); } }
		public bool isPlaying
		{
			get
			{
				if (!playing || paused || clip == null || !isActiveAndEnabled) return false;
				if (!loop && Position >= clip.length) { playing = false; return false; }
				return true;
			}
		}
		public float time
		{
			get { if (clip == null || !playing) return 0; var p = Position; return loop && clip.length > 0 ? p % clip.length : Mathf.Min(p, clip.length); }
			set { if (paused) pausedPosition = value; else startedAt = Time.time - value / Mathf.Max(0.0001f, Mathf.Abs(pitch)); }
		}
		// The clips heard now, for the start's dump.
		public IEnumerable<AudioClip> Audible { get { if (isPlaying) yield return clip; foreach (var s in oneShots) if (s.until > Time.time && s.clip != null) yield return s.clip; } }

		public void Play() { playing = true; paused = false; startedAt = Time.time; }
		public void Play(ulong delay) { Play(); startedAt = Time.time + delay / 44100f; }
		public void Stop() { playing = false; paused = false; oneShots.Clear(); }
		public void Pause() { if (!playing || paused) return; pausedPosition = Position; paused = true; }
		public void UnPause() { if (!paused) return; paused = false; startedAt = Time.time - pausedPosition / Mathf.Max(0.0001f, Mathf.Abs(pitch)); }
		/// <summary>
		/// The volumeScale argument is ignored in this stub; Unity scales the one-shot's volume by
		/// it. Here the one-shot is only tracked as audible until its clip's length has passed.
		/// </summary>
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			oneShots.RemoveAll(s => s.until <= Time.time);
			if (c != null) oneShots.Add((c, Time.time + c.length));
		}

		void Awake() { if (playOnAwake && clip != null) Play(); }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		// A mixer asset with its exposed parameters (at 0 dB) and its groups, as the start builds it.
		public AudioMixer(string name, string[] exposedParameters, params string[] groupNames)
		{
			this.name = name;
			foreach (var p in exposedParameters) exposed[p] = 0;
			foreach (var g in groupNames) groups.Add(new AudioMixerGroup { name = g });
		}
		public bool SetFloat(string name, float value) { if (!exposed.ContainsKey(name)) return false; exposed[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return exposed.TryGetValue(name, out value); }
		public AudioMixerGroup[] FindMatchingGroups(string subPath) { return groups.Where(g => g.name.Contains(subPath)).ToArray(); }
	}
	public class AudioMixerGroup : Object { }
}
