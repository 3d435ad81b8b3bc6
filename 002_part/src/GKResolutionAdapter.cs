/*
 * Repositions, rescales or hides an object on enable according to the screen's aspect ratio, using
 * one of three per-ratio settings edited on the component. The ratio class is computed once from
 * the screen size and cached in a static shared by all instances.
 */
using UnityEngine;

public class GKResolutionAdapter : MonoBehaviour
{
	public enum Resolution
	{
		None,
		Screen4x3,
		Screen3x2,
		Screen16x9,
		Other,
	}
	
	[System.Serializable]
	public class ResolutionAdapt
	{
		public Resolution	resolution;
		public bool 		active;
		public bool 		enabled;
		public Vector2 		position;
		public Vector2 		scale;
		
		public ResolutionAdapt(Resolution res)
		{
			active = false;
			resolution = res;
		}
	}

	public ResolutionAdapt resolution4x3 = new ResolutionAdapt(Resolution.Screen4x3);
	public ResolutionAdapt resolution3x2 = new ResolutionAdapt(Resolution.Screen3x2);
	public ResolutionAdapt resolution16x9 = new ResolutionAdapt(Resolution.Screen16x9);
	
	static Resolution _resolution = Resolution.None;
	
	public static Resolution resolution
	{
		get
		{
			if (_resolution != Resolution.None) { return _resolution; }
			
			// Long side over short side, so orientation does not matter: 1024x768 gives 1.333
			// (Screen4x3), and 1920x1080 gives 1.778 (Screen16x9).
			float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);

			if (ratio <= 1.3433334f)
			{
				_resolution = Resolution.Screen4x3;
			}
			else if (ratio <= 1.51f)
			{
				_resolution = Resolution.Screen3x2;
			}
			else if (ratio <= 1.7877778f)
			{
				_resolution = Resolution.Screen16x9;
			}
			else
			{
				_resolution = Resolution.Other;
			}
			
			return _resolution;
		}
	}
	
	void OnEnable()
	{
		ResolutionAdapt adapt = null;
		switch (resolution)
		{
		case Resolution.Screen4x3:
			adapt = resolution4x3;
			break;
				
		case Resolution.Screen3x2:
			adapt = resolution3x2;
			break;
				
		case Resolution.Screen16x9:
			adapt = resolution16x9;
			break;
				
		default:
			break;
		}
		
		// Only an entry marked active is applied; Other has no entry and leaves the object as it
		// is. Position z is kept, and a zero scale.x keeps the current scale.
		if (adapt != null && adapt.active)
		{
			if (!adapt.enabled)
			{
				gameObject.SetActive(false);
			}
			
			Vector3 position = transform.localPosition;
			position.x = adapt.position.x;
			position.y = adapt.position.y;
			transform.localPosition = position;
			
			if (adapt.scale.x != 0)
			{
				transform.localScale = new Vector3(adapt.scale.x, adapt.scale.y, 1);
			}
		}
	}
}
