/*
 * Drives a node's frame animation in one of four modes, chosen in Start: it completes at once when
 * there are one or no frames, steps one frame per Start in sequence mode, jumps to a random frame,
 * or runs a linear tween across the frame range. Settings come from a Hashtable or are copied from
 * another AnimateAction. Frame numbers in the settings are 1-based, while CurrentFrame is 0-based.
 * The running tween is kept in animationTween so that StopPlaying can halt it before a restart.
 * The reversed flag persists between sequence steps until ResetAction clears it.
 */
using System;
using System.Collections;
using BookPlayer.Components;
using UnityEngine;

namespace BookPlayer.Actions
{
    public class AnimateAction : BaseAction
    {
        private float delay;
        private float interval;
        private bool isPlaying;
        private int fromFrame;
        private int toFrame;
        private bool loop;
        private bool pingPong;
        private bool isRandom;
        private bool isSequence;
        private FrameAnimationComponent animation;
        private Tween.Base animationTween;
        private bool reversed;

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);

            loop = data.Get<bool>("loop");
            pingPong = data.Get<bool>("pingpong");
            isRandom = data.Get<bool>("random");
            isSequence = data.Get<bool>("sequence");
            interval = data.GetFloat("interval", 0.1f);
            // Both bounds are clamped to at least 1. The pair from=1, to=1, which is also the
            // default, is read by NextSequence and Animate as "use the whole animation".
            fromFrame = Mathf.Max(data.Get<int>("from", 1), 1);
            toFrame = Mathf.Max(data.Get<int>("to", 1), 1);
        }

        public override void Initialize(BaseAction action)
        {
            base.Initialize(action);
            var animateAction = action as AnimateAction;
            if (animateAction != null)
            {
                loop = animateAction.loop;
                pingPong = animateAction.pingPong;
                isRandom = animateAction.isRandom;
                isSequence = animateAction.isSequence;
                interval = animateAction.interval;
                fromFrame = animateAction.fromFrame;
                toFrame = animateAction.toFrame;
            }
        }

        public override void ResetAction()
        {
            base.ResetAction();
            reversed = false;
        }

        public override void Start()
        {
            // The previous tween is stopped first, so that a restarted action does not leave an
            // older tween writing frames alongside the new one.
            StopPlaying();

            base.Start();

            if (targetNode == null || targetNode.frameAnimationComponent == null)
            {
                return;
            }
            animation = targetNode.frameAnimationComponent;

            // The clamp writes back to the fields and stays in effect for later starts. For
            // example, to=20 on a 12-frame animation becomes 12.
            if (fromFrame > animation.TotalFrames)
            {
                fromFrame = animation.TotalFrames;
            }

            if (toFrame > animation.TotalFrames)
            {
                toFrame = animation.TotalFrames;
            }

            // With 0 or 1 frames there is nothing to step through, so the action finishes without
            // touching the frame.
            if (animation.TotalFrames <= 1)
            {
                Complete();
            }
            else if (isSequence)
            {
                // Sequence mode moves exactly one frame per Start and completes immediately, so
                // repeated starts walk through the range.
                NextSequence();
                Complete();
            }
            else if (isRandom)
            {
                if (fromFrame == 1 && toFrame == 1)
                {
                    // Both ints: the frame is 0..TotalFrames-1 here, and fromFrame-1..toFrame-1
                    // (0-based) in the other branch.
                    animation.CurrentFrame = UnityEngine.Random.Range(0, animation.TotalFrames);
                }
                else
                {
                    animation.CurrentFrame = UnityEngine.Random.Range(fromFrame - 1, toFrame);
                }
                Complete();
            }
            else if (!isPlaying)
            {
                Animate();
            }
        }

        /// <summary>
        /// Advances CurrentFrame by one within [first, last] and handles the ends through loop and
        /// pingPong. Example: from=2, to=5 gives first=1 and last=4. At frame 4 with loop set and
        /// pingPong off, it jumps to 1. With pingPong on, reversed flips and the recursive call
        /// steps to 3.
        /// </summary>
        private void NextSequence()
        {
            if (fromFrame == 1 && toFrame == 1)
            {
                toFrame = animation.TotalFrames;
            }

            var first = fromFrame - 1;
            var last = toFrame - 1;
            if (first > last)
            {
                var tmp = first;
                first = last;
                last = tmp;
            }

            // A frame outside the range snaps to the start frame. When from > to, the start frame
            // is the upper end.
            if (first > animation.CurrentFrame || last < animation.CurrentFrame)
            {
                animation.CurrentFrame = fromFrame - 1;
                return;
            }
            else if (first == last)
            {
                return;
            }

            // The direction is forward when to > from, and the XOR with reversed flips it. next is
            // true while there is still room to move in that direction.
            var next = ((toFrame > fromFrame) ^ reversed) ? animation.CurrentFrame < last : animation.CurrentFrame > first;
            if (next)
            {
                animation.CurrentFrame += ((toFrame > fromFrame) ^ reversed) ? 1 : -1;
            }
            else if (loop)
            {
                if (pingPong)
                {
                    reversed = !reversed;
                    // The recursion stops after one level, because first != last and the frame
                    // sits at the opposite end, so the flipped direction always has room.
                    NextSequence();
                }
                else
                {
                    animation.CurrentFrame = first;
                }
            }
            else if (pingPong && !reversed)
            {
                reversed = true;
                NextSequence();
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (animation != null)
            {
                // Stopping rewinds to the first frame, whatever range was used.
                animation.CurrentFrame = 0;
            }
        }

        public override void StopPlaying()
        {
            if (animationTween != null)
            {
                animationTween.Stop();
                animationTween = null;
            }
        }

        /// <summary>
        /// Tweens a float from `from` to `to + 1` and floors it, so each frame gets an equal slice
        /// of time. The value to+1 itself is never shown. Example: from=1, to=4 gives a tween from
        /// 1 to 5 that maps to CurrentFrame 0..3. The duration is time × |to − from|.
        /// </summary>
        private void Animate(float wait = 0f)
        {
            var from = 1;
            var to = animation.TotalFrames;

            if (fromFrame != 1 || toFrame != 1)
            {
                from = fromFrame;
                to = toFrame;
            }

            animation.CurrentFrame = fromFrame - 1;

            animationTween = Tween.Value(time * (Mathf.Abs(to - from)), wait)
                .From(from).To(to + 1)
                .OnUpdate((float frame) =>
                {
                    if (animation == null)
                    {
                        // The callback can fire after the animation component is gone, so the
                        // tween cancels itself rather than writing to null.
                        animationTween.Stop();
                        return;
                    }
                    var current = Mathf.FloorToInt(frame);
                    if (current != to + 1)
                    {
                        // The modulo keeps the frame inside 0..TotalFrames−1 even if the value
                        // overshoots.
                        animation.CurrentFrame = (current - 1) % animation.TotalFrames;
                    }
                }).SetPingPong(pingPong).OnComplete(() =>
                {
                    if (animation == null)
                    {
                        animationTween.Stop();
                        return;
                    }
                    if (loop)
                    {
                        animation.CurrentFrame = fromFrame - 1;
                        // Each loop pass starts a new tween with interval as its start delay. If
                        // time and interval are both zero, an error is logged and no further tween
                        // starts.
                        if (time > 0 || interval > 0)
                        {
                            Animate(interval);
                        }
                        else
                        {
                            Debug.LogError("Invalid timing for animate action");
                        }
                    }
                    else
                    {
                        SetCompleteFrame(to);
                        Complete();
                    }
                }).OnStop(() =>
                {
                    // When the tween is stopped from outside, the end frame is applied the same
                    // way as on normal completion.
                    SetCompleteFrame(to);
                }).Ease(Tween.Ease.linear).Tags(new string[] { scene.tweenSceneTag }).Start();

            // A tween created while the scene is paused is paused at once, so it starts with the
            // scene.
            if (scene.IsPaused)
            {
                animationTween.Pause();
            }
        }

        /// <summary>
        /// Picks the frame to rest on when the animation ends. For the whole animation (to=1),
        /// pingPong rests on frame 1 and otherwise on lastFrame. For an explicit range with
        /// to&gt;1, pingPong rests on fromFrame and otherwise on toFrame.
        /// </summary>
        private void SetCompleteFrame(int lastFrame)
        {
            if (animation == null)
            {
                return;
            }
            var completeFrame = pingPong ? 1 : lastFrame;
            if (toFrame > 1)
            {
                completeFrame = pingPong ? fromFrame : toFrame;
            }
            animation.CurrentFrame = completeFrame - 1;
        }
    }
}
