/*
 * Gives press feedback for a GKBase: it scales the object and fades an overlay (the child named
 * "over" unless one is set) on finger down and up. In a choice group it keeps the tapped button
 * highlighted while it resets the others. Handlers are attached in OnEnable and removed in
 * OnDisable.
 */
using UnityEngine;

public class GKButton : MonoBehaviour
{
	public GKBase button;
	public GKBase buttonOver;
	
	public GKButton[] choiceButtons;
	public bool pressed;
	
	public bool scale = true;
	public bool hideDefaultOnTap;
	
	void OnEnable()
	{
		if (button == null)
		{
			button = gameObject.GetComponent<GKBase>();
			
			Transform child = transform.Find("over");
			if (child != null)
			{
				buttonOver = child.GetComponent<GKBase>();
			}
		}
		
		// The overlay starts visible only if the button starts pressed; a separate overlay object
		// is also activated or deactivated to match.
		if (buttonOver != null)
		{
			buttonOver.opacity = pressed ? 1: 0;
			if(button != buttonOver)
			{
				buttonOver.gameObject.SetActive(pressed);
			}
		}

		button.onFingerDown += new GKEvent(OnFingerDown);
		button.onFingerUp += new GKEvent(OnFingerUp);
		// Finger-out is handled like finger-up, so sliding off the button restores it.
		button.onFingerOut += new GKEvent(OnFingerUp);
		button.onTap += new GKTapEvent(OnTap);
	}
	
	void OnDisable()
	{
		button.onTap -= new GKTapEvent(OnTap);
		button.onFingerDown -= new GKEvent(OnFingerDown);
		button.onFingerUp -= new GKEvent(OnFingerUp);
		button.onFingerOut -= new GKEvent(OnFingerUp);
	}
	
	void OnTap(GKBase self, int tapCount)
	{
		// Tapping a button that has choice peers marks it pressed, fades every other peer back to
		// its default look and clears their pressed flag.
		if (choiceButtons.Length > 0)
		{
			pressed = true;
				
			foreach (GKButton button in choiceButtons)
			{
				if (button != this)
				{
					if(button.button != button.buttonOver)
					{
						Tween.OpacityTo(button.button, "to", 1, "time", 0.1f);
						Tween.OpacityTo(button.buttonOver, "to", 0, "time", 0.1f, "activate", true);
					}
					else
					{
						Tween.OpacityTo(button.buttonOver, "to", 0, "time", 0.1f);
					}
					
					button.pressed = false;
				}
			}
			
			Tween.OpacityTo(buttonOver, "to", 1, "time", 0.1f);
		}
	}
	
	void OnFingerDown(GKBase self)
	{
		if (scale) { Tween.ScaleTo(transform, "x", 1.2f, "y", 1.2f, "time", 0.01f); }

		if (buttonOver != null)
		{
			if (hideDefaultOnTap && button != null) { Tween.OpacityTo(button, "to", 0, "time", 0.01f); }
			Tween.OpacityTo(buttonOver, "to", 1, "time", 0.01f, "activate", true);
		}
	}
	
	void OnFingerUp(GKBase self)
	{
		// Once pressed, finger-up leaves the scale and overlay as they are.
		if (pressed) { return; }
		
		if (scale) { Tween.ScaleTo(transform, "x", 1f, "y", 1f, "time", 0.5f, "delay", 0.1f); }

		if (buttonOver != null)
		{
			if (hideDefaultOnTap && button != null) { Tween.OpacityTo(button, "to", 1, "time", 0.5f, "delay", 0.1f); }
			Tween.OpacityTo(buttonOver, "to", 0, "time", 0.5f, "delay", 0.1f, "activate", button != buttonOver);
		}
	}
}
