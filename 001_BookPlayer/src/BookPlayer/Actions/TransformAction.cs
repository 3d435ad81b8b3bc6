/*
 * Animates rotation, scale or position of each target node toward targetVector, with one Vector3
 * tween per node. The ease is built from the "ease_type" and "ease_function" data. Start builds
 * the tweens through SetupTweens and hooks completion, repeat and reverse events on the last
 * non-null tween. It then starts them all, while the playing flag blocks restarts until the run
 * ends. initialVector holds each node's starting value and serves three uses: isOffset targets,
 * resetting on every loop repeat, and restoring on Stop when resetOnStop is set. StopPlaying stops
 * the tweens and drops them.
 */
using System.Collections;
using UnityEngine;
using static Tween;

namespace BookPlayer.Actions
{
    using System;

    public class TransformAction : BaseAction
    {
        #region Fields

        /// <summary>
        /// For rotation this holds degrees, because Initialize converts the radians in the data.
        /// </summary>
        public Vector3 targetVector;
        public bool loop;
        public bool pingPong;
        public bool isLocal;
        public bool isOffset;
        public bool resetOnStop;
        /// <summary>
        /// Starting values, indexed like targetNodes, recorded each time tweens are built.
        /// </summary>
        public Vector3[] initialVector;

        private string transformType;
        /// <summary>
        /// Set by Start and cleared when the last tween finishes, by ResetAction or by StopPlaying;
        /// while set, Start does nothing.
        /// </summary>
        private bool playing;
        private EaseType easeType;
        /// <summary>
        /// One tween per target node at the same index; kept until finished or stopped, and
        /// SetupTweens returns it unchanged while it is non-null.
        /// </summary>
        private Tween.Base[] tweens;

        #endregion

        #region Methods

        public TransformAction()
        {
        }

        #region Overrides

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);

            transformType = data.Get<string>("transform_type");
            loop = data.Get("loop", false);
            pingPong = data.Get<bool>("ping_pong");
            isLocal = data.Get("is_local", true);
            isOffset = data.Get("is_offset", false);
            resetOnStop = data.Get("reset_on_stop", false);

            var easeTypeStr = data.Get<string>("ease_type");
            var easeFunctionStr = data.Get<string>("ease_function");
            // Either marker gives a linear ease, whatever the other field holds.
            if (easeTypeStr == "easeNone" || easeFunctionStr == "Power0")
            {
                easeType = EaseType.Linear;
            }
            else
            {
                // The ease_type text is followed by a curve-family suffix, so "Power2" appends
                // "Cubic". The result must name an EaseType member, or Enum.Parse throws.
                string easeStr = easeTypeStr;
                switch (easeFunctionStr)
                {
                    case "Power1":
                        easeStr += "Quad";
                        break;
                    case "Power2":
                        easeStr += "Cubic";
                        break;
                    case "Power3":
                        easeStr += "Quart";
                        break;
                    case "Power4":
                        easeStr += "Quint";
                        break;
                    case "Bounce":
                        easeStr += "Bounce";
                        break;
                    case "Circ":
                        easeStr += "Circ";
                        break;
                    case "Expo":
                        easeStr += "Expo";
                        break;
                    case "Sine":
                        easeStr += "Sine";
                        break;
                    default:
                        // An unknown curve name falls back to a linear ease.
                        easeStr = null;
                        break;
                }

                easeType = easeStr == null
                    ? EaseType.Linear
                    : (EaseType)Enum.Parse(typeof(EaseType), easeStr);
            }

            targetVector = data.Get("target_vector", Vector3.zero);

            if (transformType == "rotation")
            {
                // Radians become degrees: π gives 180.
                targetVector = targetVector * 180 / Mathf.PI;
            }
        }

        public override void Initialize(BaseAction action)
        {
            base.Initialize(action);

            // Tweens and initialVector are not copied; they are rebuilt the first time this copy
            // starts.
            if (action is TransformAction transformAction)
            {
                transformType = transformAction.transformType;
                loop = transformAction.loop;
                pingPong = transformAction.pingPong;
                isLocal = transformAction.isLocal;
                isOffset = transformAction.isOffset;
                resetOnStop = transformAction.resetOnStop;
                easeType = transformAction.easeType;
                targetVector = transformAction.targetVector;
            }
        }

        public override void ResetAction()
        {
            base.ResetAction();
            playing = false;
        }

        public override void Start()
        {
            // With no targets nothing happens: neither base.Start nor Complete runs.
            if (targetNodes == null || targetNodes.Length == 0)
            {
                return;
            }

            if (playing)
            {
                return;
            }

            playing = true;
            base.Start();

            // Leftover tweens are stopped and cleared because SetupTweens would otherwise hand
            // back the old array.
            if (tweens != null)
            {
                foreach (var t in tweens)
                {
                    if (t != null)
                    {
                        t.Stop();
                    }
                }

                tweens = null;
            }

            SetupTweens();

            // SetupTweens returns null when any target node is null; the action then stays marked
            // as playing.
            if (tweens == null)
            {
                return;
            }

            if (tweens.Length > 0)
            {
                // All tweens share one duration, so the last one's events stand for the whole
                // group.
                Tween.Base last = Array.FindLast(tweens, t => t != null);
                if (last != null)
                {
                    if (!last.loop)
                    {
                        // Non-looping: OnFinal clears playing, and on completion every tween is
                        // finished at its end value before Complete runs.
                        last.OnFinal(() => { playing = false; });
                        last.OnComplete(
                            () =>
                            {
                                if (tweens != null)
                                {
                                    foreach (var t in tweens)
                                    {
                                        if (t != null)
                                        {
                                            t.Finish();
                                        }
                                    }

                                    tweens = null;
                                }

                                Complete();
                            }
                        );
                    }
                    else
                    {
                        // Looping never calls Complete; each repeat restores the starting values
                        // and raises the "Repeat" relations.
                        last.OnRepeat(
                            () =>
                            {
                                ResetState();
                                InvokeRelations("Repeat");
                            }
                        );
                    }

                    if (last.pingpong)
                    {
                        last.OnReverse(() => { InvokeRelations("Reverse"); });
                    }

                    foreach (var tween in tweens)
                    {
                        tween.Start();
                    }
                }
                else
                {
                    // An unknown transform type leaves every slot null, so the action completes at
                    // once without moving anything.
                    Complete();
                }
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Public so callers can get the tweens before Start; a second call returns the same array.
        /// </summary>
        public Base[] SetupTweens()
        {
            if (tweens != null)
            {
                return tweens;
            }

            if (targetNodes == null)
            {
                return null;
            }

            // A single null node aborts the whole setup.
            foreach (Node node in targetNodes)
            {
                if (node == null)
                {
                    return null;
                }
            }

            tweens = new Base[targetNodes.Length];

            // Rotation and scale are made with a duration of 1 and position with time; all get
            // time through Time below.
            Func<Node, TweenVector3> create;
            switch (transformType)
            {
                case "rotation":
                    create = n => TweenRotate.Rotate(n, 1, 0).DisableAngleFixing;
                    break;
                case "scale":
                    create = n => Tween.Scale(n, 1, 0);
                    break;
                case "position":
                    create = n =>
                    {
                        TweenVector3 tween =
                            Tween.Move(n, time, 0)
                            .SetLocal(isLocal);
                        // Moving a mesh node refreshes its render order on every tween step.
                        if (n.meshComponent != null)
                        {
                            tween.OnUpdate(
                                () =>
                                {
                                    player.renderOrderManager.UpdateHierarchy(n);
                                }
                            );
                        }

                        return tween;
                    };
                    break;
                default:
                    // Leaves an array of nulls, which Start treats as nothing to play.
                    return tweens;
            }

            // Snapshot taken before any tween runs; isOffset, ResetState and Stop read it.
            if (transformType == "rotation")
            {
                initialVector =
                    Array.ConvertAll(
                        targetNodes, (Node n) => { return n.localRotation; }
                    );
            }
            else if (transformType == "position")
            {
                initialVector = Array.ConvertAll(
                    targetNodes, (Node n) => { return n.transform.localPosition; }
                );
            }
            else if (transformType == "scale")
            {
                initialVector = Array.ConvertAll(
                    targetNodes, (Node n) => { return n.transform.localScale; }
                );
            }

            for (var i = 0; i < targetNodes.Length; ++i)
            {
                if (targetNodes[i] == null)
                {
                    continue;
                }

                if (transformType == "scale")
                {
                    // Any running "tap-bounce" tween on the node is jumped to its end first, so it
                    // does not fight the new scale tween.
                    Tween.Finish(targetNodes[i], "tap-bounce");
                }

                var target = targetVector;
                // Offset targets add to the start value: start position (1,0,0) with target
                // (0,2,0) gives (1,2,0).
                if (isOffset)
                {
                    target += initialVector[i];
                }

                TweenVector3 tween = create(targetNodes[i]).To(target);
                if (transformType == "rotation")
                {
                    // Rotation tweens start explicitly from the node's current localRotation.
                    tween.From(targetNodes[i].localRotation);
                }

                tween.SetLoop(loop).SetPingPong(pingPong);
                tween.Ease(easeType).Time(time).Tags("transform", scene.tweenSceneTag);
                // Tweens built while the scene is paused start paused.
                if (scene.IsPaused)
                {
                    tween.Pause();
                }

                tweens[i] = tween;
            }

            return tweens;
        }

        public override void Stop()
        {
            // Restoring needs one recorded value per current target node; otherwise nodes keep
            // their last values.
            if (resetOnStop && initialVector != null &&
                initialVector.Length == targetNodes.Length)
            {
                if (transformType == "rotation")
                {
                    for (var i = 0; i < targetNodes.Length; i++)
                    {
                        targetNodes[i].localRotation = initialVector[i];
                    }
                }
                else if (transformType == "position")
                {
                    for (var i = 0; i < targetNodes.Length; i++)
                    {
                        targetNodes[i].transform.localPosition = initialVector[i];
                    }
                }
                else if (transformType == "scale")
                {
                    for (var i = 0; i < targetNodes.Length; i++)
                    {
                        targetNodes[i].transform.localScale = initialVector[i];
                    }
                }
            }

            base.Stop();
        }

        public override void StopPlaying()
        {
            base.StopPlaying();

            playing = false;
            if (tweens != null)
            {
                foreach (var t in tweens)
                {
                    if (t != null)
                    {
                        t.Stop();
                    }
                }

                tweens = null;
            }
        }

        #endregion

        #region Calls

        /// <summary>
        /// Puts every node back at its recorded starting value; in the scale branch it stops at the
        /// first node that is null or has no transform.
        /// </summary>
        private void ResetState()
        {
            if (transformType == "rotation")
            {
                for (var i = 0; i < targetNodes.Length; i++)
                {
                    targetNodes[i].localRotation = initialVector[i];
                }
            }
            else if (transformType == "position")
            {
                for (var i = 0; i < targetNodes.Length; i++)
                {
                    targetNodes[i].transform.localPosition = initialVector[i];
                }
            }
            else if (transformType == "scale")
            {
                for (var i = 0; i < targetNodes.Length; i++)
                {
                    if (targetNodes[i] == null || targetNodes[i].transform == null)
                    {
                        return;
                    }

                    targetNodes[i].transform.localScale = initialVector[i];
                }
            }
        }

        #endregion

        #endregion
    }
}
