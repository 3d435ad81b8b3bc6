// Engine stand-in: the legacy Animation component and AnimationClip. Clips are kept by name; Play plays one for its length in simulated time (its curves are not applied to the objects).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		[Serializable]
		class Entry { public string name; public AnimationClip clip; }
		readonly List<Entry> clips = new List<Entry>();
		[NonSerialized] string playing;
		[NonSerialized] float endsAt;

		public void AddClip(AnimationClip clip, string newName) { clips.RemoveAll(e => e.name == newName); clips.Add(new Entry { name = newName, clip = clip }); }

		public bool Play(string animation)
		{
			var e = clips.Find(c => c.name == animation);
			if (e == null || e.clip == null) return false;
			playing = animation;
			endsAt = Time.time + e.clip.length;
			return true;
		}
		public void Stop() { playing = null; }
		public bool isPlaying { get { return playing != null && isActiveAndEnabled && Time.time < endsAt; } }
	}

	public sealed class AnimationClip : Object
	{
		float end;
		// The time of the last key of the curves set on the clip.
		public float length { get { return end; } }
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (curve != null && curve.length > 0) end = Mathf.Max(end, curve[curve.length - 1].time);
		}
	}
}
