/*
 * Sets a LayoutElement's minimum width and/or height to the Text's preferred size plus fixed
 * margins, when called or, if onEnable is set, whenever enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutMinSizeToTextSize : MonoBehaviour
{
	public LayoutElement layoutElement;

	public float additionalWidth;

	public float additionalHeight;

	public Text text;

	public bool byWidth;

	public bool byHeight;

	public bool onEnable;

	public void SizeToText()
	{
		if (byWidth)
		{
			float width = text.preferredWidth;
			layoutElement.minWidth = additionalWidth + width;
		}
		if (byHeight)
		{
			float height = text.preferredHeight;
			layoutElement.minHeight = additionalHeight + height;
		}
	}

	private void OnEnable()
	{
		if (onEnable)
		{
			SizeToText();
		}
	}
}
