/*
 * Shared normal and pressed color pair that CustomButtonColor entries can reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class CustomButtonColorTemplate : MonoBehaviour
    {
        public Color normal;

        public Color pressed;
    }
}
