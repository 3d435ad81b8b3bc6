/*
 * Waits for the action's time through a delay tween tagged with the scene tag, then calls
 * Complete. Start cancels any pending wait first, and the delay starts paused if the scene is
 * paused. StopPlaying cancels it.
 */
using static Tween;
using UnityEngine;

namespace BookPlayer.Actions
{
    public class TimerAction : BaseAction
    {
        private Base tween;

        public TimerAction()
        {
        }

        #region Overrides

        public override void Start()
        {
            StopPlaying();

            base.Start();

            tween = Tween.Delay(
                                time, () =>
                                {
                                    // The reference is cleared before Complete, so a later
                                    // StopPlaying does not stop a tween that has already finished.
                                    tween = null;
                                    Complete();
                                }
                     )
                    .Tags(scene.tweenSceneTag)
                    .Start();
            if (scene.IsPaused)
            {
                tween.Pause();
            }
        }

        public override void StopPlaying()
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
        }

        #endregion
    }
}
