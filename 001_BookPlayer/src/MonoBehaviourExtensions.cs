using UnityEngine;

// Helpers that components call on themselves.
public static class MonoBehaviourExtensions
{
	// A copy of the prefab placed under this object.
	public static T CreateInstance<T>(this MonoBehaviour parent, T prefab) where T : Component
	{
		return Object.Instantiate(prefab, parent.transform);
	}

	// Plays the clip once through an audio source on this object, added if it has none.
	public static void PlaySound(this Component component, AudioClip clip, float volume = 1f)
	{
		if (clip == null)
		{
			return;
		}
		var source = component.GetComponent<AudioSource>();
		if (source == null)
		{
			source = component.gameObject.AddComponent<AudioSource>();
		}
		source.PlayOneShot(clip, volume);
	}
}
