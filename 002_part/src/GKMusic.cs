/*
 * Fades an AudioSource in and out for play, stop and mute. Every live instance is kept in a static
 * list, so globalMute can mute or unmute them all. Each fade first stops any tween running on this
 * component, so a new fade replaces the previous one.
 */
using UnityEngine;
using System.Collections;

public class GKMusic : MonoBehaviour
{
	public float 			volume = 1;
	
	private AudioSource		music;
	
	private bool _mute;
	
	private static ArrayList musics = new ArrayList();
	
	public static bool _globalMute = false;
	
	public static bool globalMute
	{
		get
		{
			return _globalMute;
		}
		set
		{
			_globalMute = value;
			foreach (GKMusic m in musics)
			{
				if (m.music)
				{
					m.mute = value;
				}
			}
		}
	}
	
	public bool mute
	{
		get
		{
			return _mute;
		}
		set
		{
			_mute = value;
			
			// Muting fades to zero before setting AudioSource.mute; unmuting clears the mute at
			// once and fades back to volume.
			if(_mute)
			{
				Mute(null);
			}
			else
			{
				UnMute(null);
			}
		}
	}
	
	void Awake()
	{
		music = audio;
		musics.Add(this);
		// New instances start with the current global mute state.
		_mute = _globalMute;
		music.volume = volume;
	}

	void OnDestroy()
	{
		musics.Remove(this);
	}
	
	public void Play()
	{
		Play(null);
	}

	public void Stop()
	{
		Stop(null);
	}
	
	public void Play(TweenCallback onComplete)
	{
		if(music.isPlaying)
		{
			return;
		}
		
		// Playback starts silent and fades up to volume; Play is ignored while already playing.
		music.volume = 0;
		music.Play();
		if(_mute)
		{
			music.mute = true;
		}
		FadeIn(onComplete);
	}
	
	public void Stop(TweenCallback onComplete)
	{
		if(!music.isPlaying)
		{
			return;
		}
		
		FadeOut(delegate
		{
			music.Stop ();
			if(onComplete != null)
			{
				onComplete();
			}
		});
	}
	
	public void Mute(TweenCallback onComplete)
	{
		// Muting is skipped when nothing is playing or the source is already muted.
		if (!music.isPlaying || music.mute)
		{
			return;
		}
		
		FadeOut(delegate
		{
			music.mute = true;
			if(onComplete != null)
			{
				onComplete();
			}
		});
	}
	
	public void UnMute(TweenCallback onComplete)
	{
		music.mute = false;
		FadeIn(onComplete);
	}

	public void FadeOut(TweenCallback onComplete)
	{
		Tween.Stop(this);
		Tween.ValueTo(this, "from", music.volume, "to", 0, "onupdate", new TweenFloatValue(delegate(float f)
		{
			music.volume = f;
		}), "oncomplete", onComplete);
	}
	
	public void FadeIn(TweenCallback onComplete)
	{
		Tween.Stop(this);
		Tween.ValueTo(this, "from", music.volume, "to", volume, "onupdate", new TweenFloatValue(delegate(float f)
		{
			music.volume = f;
		}), "oncomplete", onComplete);
	}
}
