/*
 * Scales the object each frame by where the screen aspect ratio falls between two reference
 * ratios.
 */
using UnityEngine;

public class ScaleByScreenRatio : MonoBehaviour
{
	public float startWidth = 16;

	public float startHeight = 9;

	public float startScale = 1;

	public float endWidth = 4;

	public float endHeight = 3;

	public float endScale = 1.2f;

	private void Update()
	{
        SetScale();
    }

    public void SetScale()
    {
        float startRatio = startWidth / startHeight;
        float endRatio = endWidth / endHeight;
        float currentRatio = (float)Screen.width / Screen.height;
        // With defaults, 16:9 gives 1, 4:3 gives 1.2 and 1.556 gives 1.1; Abs makes screens wider
        // than 16:9 scale up too.
        transform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, Mathf.Abs((startRatio - currentRatio) / (startRatio - endRatio)));
    }
}
