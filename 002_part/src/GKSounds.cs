/*
 * Plays the first clip in sounds with the given name on a new AudioSource, which is destroyed
 * after the clip length plus any delay; unknown names are ignored.
 */
using UnityEngine;

public class GKSounds : MonoBehaviour
{
	public AudioClip[] sounds;
	
	public void Play(string name)
	{
		foreach(AudioClip audio in sounds)
		{
			if (audio.name == name)
			{
				AudioSource source = gameObject.AddComponent<AudioSource>();
				source.clip = audio;
				source.Play();
				
				Destroy(source, audio.length);
				return;
			}
		}
	}
	
	public void Play(string name, float delay)
	{
		foreach (AudioClip audio in sounds)
		{
			if (audio.name == name)
			{
				AudioSource source = gameObject.AddComponent<AudioSource>();
				source.clip = audio;
				// A 0.5 second delay passes 22050 to Play.
				source.Play((ulong)(delay*44100));
				
				Destroy(source, audio.length + delay);
				return;
			}
		}
	}
}
