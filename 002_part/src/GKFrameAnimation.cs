/*
 * Plays a frame animation by showing and hiding child GKBase objects whose names list the frames
 * they appear in. Start hides every child not listed for frame 0 and must run before Play. Play is
 * a coroutine that steps one frame every speed seconds.
 */
using UnityEngine;
using System.Collections;

public class GKFrameAnimation : MonoBehaviour
{
	/*
	 * frames marked with start - end will be displayed in between
	 * you can separate multiple through commas
	 * name=2-8,13,17,19-22 (numbers only)
	 */
	
	public float 	speed = 0.1f;
	public int 		totalFrames = 1;
	
	private bool 	stop;
	private GKBase[]frames;
	
	void Start () 
	{
		frames = GetComponentsInChildren<GKBase>();
		
		foreach (GKBase gkbase in frames)
		{
			if (!gkbase.name.StartsWith("0-") && !gkbase.name.StartsWith("0,") && gkbase.name != "0")
			{
				gkbase.opacity = 0;
			}
		}
	}
	
	public void Stop()
	{
		stop = true;
	}
	
	public IEnumerator Play()
	{
		yield return null;
		
		stop = false;
		
		// Frames run from 0 through totalFrames inclusive, and an open range like "5-" lasts to
		// totalFrames. For "2-8,13", frame 5 shows the child and frame 10 hides it.
		for (int frame = 0; frame <= totalFrames; frame++)
		{
			if (stop) { break; }
			
			foreach (GKBase gkbase in frames)
			{
				// This object is itself returned by GetComponentsInChildren and is skipped by
				// name.
				if (gkbase.name == name)
				{
					continue;
				}
				
				string[] fs = gkbase.name.Split(',');
				
				bool inFrame = false;
				
				foreach (string f in fs)
				{
					string[] ft = f.Split('-');
					int start = int.Parse(ft[0]);
					int end = totalFrames;
					
					if (ft.Length > 1 && ft[1].Length > 0)
					{
						end = int.Parse(ft[1]);
					}
					
					if (frame >= start && frame <= end)
					{
						inFrame = true;
						break;
					}
				}
				
				gkbase.opacity = inFrame ? 1 : 0;
			}
			
			yield return new WaitForSeconds(speed);
		}
	}
}
