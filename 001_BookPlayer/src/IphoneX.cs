/*
 * At start, only on a screen exactly 2436 by 1125 pixels, halves this canvas's scale factor.
 */
using UnityEngine;
using UnityEngine.UI;

public class IphoneX : MonoBehaviour
{
    void Start()
    {
        if (Screen.width == 2436 && Screen.height == 1125)
        {
            Debug.Log("iPhone X detected!");
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            scaler.scaleFactor = 0.5f;
        }
    }
}
