/*
 * Pulses the glow image's alpha between 0 and 1 in an endless ping-pong tween while enabled, and
 * stops the tween on disable so re-enabling never stacks a second one.
 */
namespace BookStore
{
    using UnityEngine;
    using UI;

    public class SettingsBanner : MonoBehaviour
    {
        public UnityEngine.UI.Image glow;

        private Tween.Base glowTween;

        private void OnEnable()
        {
            glowTween = Tween.Value(6f, 0f).From(0f).To(1f).OnUpdate((f) => glow.color = new Color(1f, 1f, 1f, f)).PingPong.Loop.Start();
        }

        private void OnDisable()
        {
            if (glowTween != null)
            {
                glowTween.Stop();
                glowTween = null;
            }
        }
    }
}
