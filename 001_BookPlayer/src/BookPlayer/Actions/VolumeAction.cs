/*
 * Fades the volume of an AudioAction to a target level over the action's time. The AudioAction is
 * found by the index in "action" within project.references. Start stops any running fade and
 * tweens from the sound's current volume. Complete is called only when that tween finishes.
 * StopPlaying stops the fade where it is.
 */
using UnityEngine;
using static Tween;

namespace BookPlayer.Actions
{
    using System.Collections;

    public class VolumeAction : BaseAction
    {
        #region Fields

        private Base tween;
        /// <summary>
        /// Index into project.references; -1 means no sound, and then Start makes no tween and
        /// never calls Complete.
        /// </summary>
        private int soundActionId;
        private float volume;

        #endregion

        #region Methods

        public VolumeAction()
        {
        }

        #region Overrides

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);

            soundActionId = data.Get("action", -1);
            volume = data.GetFloat("volume", 1f);
        }

        public override void Start()
        {
            StopPlaying();

            base.Start();

            // A reference that is not an AudioAction is likewise skipped with no Complete.
            if (soundActionId >= 0)
            {
                if (project.references[soundActionId] is AudioAction soundAction)
                {
                    // The fade begins at the volume the sound has at this moment, so a fade
                    // started mid-fade continues smoothly.
                    tween = Tween.Value(time, 0f)
                                 .From(soundAction.Volume)
                                 .To(volume)
                                 .OnUpdate(
                                      f =>
                                      {
                                          soundAction.Volume = f;
                                      }
                                  )
                                 .Tags(scene.tweenSceneTag)
                                 .Target(soundAction)
                                 .OnComplete(
                                      () =>
                                      {
                                          // Cleared before Complete so a later StopPlaying does
                                          // not stop a finished tween.
                                          tween = null;
                                          Complete();
                                      }
                                  )
                                 .Start();
                    if (scene.IsPaused)
                    {
                        tween.Pause();
                    }
                }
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

        #endregion
    }
}
