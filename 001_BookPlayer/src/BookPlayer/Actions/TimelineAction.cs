/*
 * Plays a frame range or a time range of the TimelineComponent on the target node by driving it
 * from a value tween. Settings come either from data or from another TimelineAction. Start first
 * drops this action's own tween. It then stops every other playing TimelineAction aimed at the
 * same node, so only one drives a timeline at a time. Next it builds one of two tweens: for SWF
 * timelines it steps whole frames, and otherwise it sets continuous time. Both call Complete when
 * they finish, and StopPlaying clears the tween and the playing flag.
 */
using BookPlayer.Components;
using UnityEngine;

namespace BookPlayer.Actions
{
    using System.Collections;
    using static Tween;

    public class TimelineAction : BaseAction
    {
        private bool loop;
        private bool pingPong;
        /// <summary>
        /// True only between a Start that built a tween and the next StopPlaying; other
        /// TimelineActions read it to decide whom to stop.
        /// </summary>
        private bool isPlaying;
        private int fromFrame;
        private int toFrame;
        private float speed;
        private TimelineComponent timeline;
        private Base tween;

        public TimelineAction()
        {
        }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);

            loop = data.Get("loop", false);
            pingPong = data.Get("pingpong", false);
            // Negative frame numbers become 0; from 0 and to 0 together mean the whole timeline.
            fromFrame = Mathf.Max(data.Get("from", 0), 0);
            toFrame = Mathf.Max(data.Get("to", 0), 0);
            // Speed divides the tween duration, so 2 halves it; the clamp keeps the divisor away
            // from zero.
            speed = Mathf.Clamp(data.GetFloat("speed", 1), 0.001f, 100f);
            isPlaying = false;
        }

        public override void Initialize(BaseAction action)
        {
            base.Initialize(action);

            if (action is TimelineAction timelineAction)
            {
                loop = timelineAction.loop;
                pingPong = timelineAction.pingPong;
                fromFrame = timelineAction.fromFrame;
                toFrame = timelineAction.toFrame;
                speed = timelineAction.speed;
                isPlaying = false;
            }
        }

        public override void ResetAction()
        {
            base.ResetAction();
        }

        public override void Start()
        {
            // Drops any tween from an earlier run, so restarting never leaves two tweens writing
            // the same timeline.
            StopPlaying();

            // Without a target node, or a timeline with data, only base.Start runs and no tween is
            // made.
            if (targetNode == null)
            {
                base.Start();
                return;
            }

            timeline = targetNode.GetComponent<TimelineComponent>();
            if (timeline == null || !timeline.HasData)
            {
                base.Start();
                return;
            }

            // This action's own isPlaying was cleared by StopPlaying above, so only other actions
            // on the same node are stopped here.
            scene.allSceneActions.ForEach(
                a =>
                {
                    if (a is TimelineAction ta && a.targetNode == targetNode &&
                        ta.isPlaying)
                    {
                        a.StopPlaying();
                    }
                }
            );

            isPlaying = true;

            int from = fromFrame;
            int to = toFrame;
            // The default range ends at the last frame index for SWF, or at the total time rounded
            // up: 4.2 s gives 5, which the non-SWF clamp below cuts back to 4.2.
            if (from == 0 && to == 0)
            {
                to = timeline.IsSWF
                    ? timeline.FramesCount - 1
                    : Mathf.CeilToInt(timeline.TotalTime);
            }

            // Also stops tweens tagged "timeline" on this component that this action does not hold
            // itself.
            Tween.Stop(timeline, "timeline");
            if (timeline.IsSWF)
            {
                // Duration counts both end frames: frames 10 to 19 at 10 fps give 10 frames, which
                // is 1 s.
                var time = (Mathf.Abs(to - from) + 1) / timeline.FrameRate;
                int fromInt = Mathf.Min(from, to);
                int toInt = Mathf.Max(from, to);
                timeline.SetFrame(from);
                // A forward range tweens 0 to 1 and a backward one 1 to 0, so the one mapping
                // below walks frames in either direction.
                float parity = from < to ? 0 : 1;

                tween = Tween.Value(time / speed, 0f)
                    .From(parity)
                    .To(1f - parity)
                    .OnUpdate(f =>
                                  {
                                      // With fromInt 10 and toInt 19, f 0.5 gives floor(10·0.5 +
                                      // 10) = 15; f 1 gives 20, which the clamp turns into 19.
                                      int frame = Mathf.Clamp(
                                          Mathf.FloorToInt(
                                              (toInt - fromInt + 1) * f + fromInt
                                          ), fromInt, toInt
                                      );

                                      timeline.SetFrame(frame);
                                  }
                     )
                    .SetPingPong(pingPong)
                    .SetLoop(loop)
                    .OnComplete(Complete)
                    .Target(timeline)
                    .Tags("timeline", scene.tweenSceneTag)
                    .Start();
            }
            else
            {
                // Time playback always runs forward, so a reversed range is swapped and plays from
                // the smaller to the larger value.
                if (from > to)
                {
                    int t = from;
                    from = to;
                    to = t;
                }

                // Whole-number from and to are used as seconds and are kept inside the timeline's
                // length.
                float timeFrom = Mathf.Clamp(from, 0, timeline.TotalTime);
                float timeTo = Mathf.Clamp(to, 0, timeline.TotalTime);

                timeline.SetTime(timeFrom);
                tween = Tween.Value((timeTo - timeFrom) / speed, 0f)
                    .From(timeFrom)
                    .To(timeTo)
                    .OnUpdate(f =>
                              {
                                  timeline.SetTime(f);
                              }
                     )
                    .SetPingPong(pingPong)
                    .SetLoop(loop)
                    .OnComplete(Complete)
                    .Target(timeline)
                    .Tags("timeline", scene.tweenSceneTag)
                    .Start();
            }

            // A tween created while the scene is paused starts paused, to stay in step with the
            // other scene tweens.
            if (tween != null && scene.IsPaused)
            {
                tween.Pause();
            }

            base.Start();
        }

        public override void StopPlaying()
        {
            isPlaying = false;
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }

            base.StopPlaying();
        }
    }
}
