/*
 * Plays a node's animation from one of two sources: keyframe tracks that drive the local position,
 * rotation, scale or opacity of referenced nodes, or SWF frame data that places, shows and hides
 * mesh components among the node's descendants. Initialize parses the data, Reset binds tracks to
 * target nodes and meshes, and Play runs a tween from the start time to TotalTime that calls
 * SetTime on each step. SetTime interpolates every keyframe track and turns the time into an SWF
 * frame for SetFrame. The tween reference, currentTime and each track's cached key index are the
 * state these calls share, and targets stay unbound until Reset runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.Components
{
    public class TimelineComponent : BaseComponent
    {
        /// <summary>
        /// Keyframe tracks, one per target and animated property; null when the data had no
        /// "timeline" table.
        /// </summary>
        private Timeline[] timelines;
        /// <summary>
        /// Set only by the asset callback registered in Initialize; while it is non-null, SetTime
        /// also drives frames through SetFrame.
        /// </summary>
        private SwfData swfData;

        /// <summary>
        /// Running playback tween; IsPlaying reports it as non-null, and Pause, Stop and the
        /// tween's final callback clear it.
        /// </summary>
        private Tween.Base tween;
        /// <summary>
        /// Last time passed to SetTime or Play; Resume restarts from it.
        /// </summary>
        private float currentTime = 0;

        /// <summary>
        /// One key: the value reached at time, and the ease applied between this key and the next.
        /// </summary>
        private class TimelineItem
        {
            public System.Func<float, float> easeCallback;
            public float time;
            public float value;
        }

        /// <summary>
        /// Track animating one property of one target node. currentIndex caches the key found for
        /// the last time, so SetTime can skip the search while time stays inside the same segment.
        /// </summary>
        private class Timeline
        {
            public int targetId;
            public Node target;
            public string key;
            public System.Action<Timeline, float> updateCallback;
            public int currentIndex;
            public TimelineItem[] timeline;

            /// <summary>
            /// Scratch copy of the target's transform, read from the node before the update
            /// callback changes one component and written back after, so several tracks on the same
            /// node each alter only their own component.
            /// </summary>
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale;

            /// <summary>
            /// Snapshot taken by Play and restored when playback completes.
            /// </summary>
            public Vector3 initialPosition;
            public Vector3 initialRotation;
            public Vector3 initialScale;
            public float initialOpacity;
        }

        /// <summary>
        /// For SWF data this turns true only once the asset callback has stored a non-null table.
        /// </summary>
        public bool HasData { get { return timelines != null || swfData != null; } }
        public bool IsSWF { get { return swfData != null; } }
        public float FrameRate { get; protected set; }
        public float TotalTime { get; protected set; }
        public int FramesCount { get; protected set; }
        /// <summary>
        /// Reads -1 after Reset or OnEnable until a frame is applied.
        /// </summary>
        public int CurrentFrame { get { return swfData != null ? swfData.currentFrame : 0; } }
        public float CurrentTime { get { return currentTime; } }

        /// <summary>
        /// Expected "timeline" layout: target id (int) to a table of property key to a list of
        /// [easeName, time, value]; time and value accept int or float, anything else becomes 0.
        /// TotalTime ends as the latest key time over all tracks, e.g. tracks ending at 2 and 3.5
        /// give 3.5.
        /// </summary>
        public override void Initialize(Hashtable data)
        {
            TotalTime = 0f;
            timelines = null;

            string swf = data.Get<string>("swf", null);
            if (swf != null)
            {
                // The lambda parameter shadows the field, hence this.swfData below; a null asset
                // clears the field.
                node.player.assetsManager.Register<Hashtable>(node.scene, swf, (swfData) =>
                {
                    if (swfData == null)
                    {
                        this.swfData = null;
                        return;
                    }

                    this.swfData = new SwfData(swfData);

                    // framesCount is an int and frameRate a float, so this is float division: 48
                    // frames at 24 give 2 seconds.
                    TotalTime = this.swfData.framesCount / this.swfData.frameRate;
                    FramesCount = this.swfData.framesCount;
                    FrameRate = this.swfData.frameRate;
                });
            }
            else
            {
                Hashtable timeline = data.Get<Hashtable>("timeline");
                if (timeline != null)
                {
                    List<Timeline> timelines = new List<Timeline>();

                    foreach (DictionaryEntry pair1 in timeline)
                    {
                        // Entries whose key is not an int are skipped.
                        if (pair1.Key is int == false)
                            continue;

                        foreach (DictionaryEntry pair2 in (Hashtable)pair1.Value)
                        {
                            ArrayList timelineItems = (ArrayList)pair2.Value;
                            TimelineItem[] timeline2 = new TimelineItem[timelineItems.Count];

                            for (int i2 = 0; i2 < timeline2.Length; i2++)
                            {
                                ArrayList item = (ArrayList)timelineItems[i2];

                                float time = 0f;
                                if (item[1] is int)
                                    time = (int)item[1];
                                else if (item[1] is float)
                                    time = (float)item[1];

                                float value = 0f;
                                if (item[2] is int)
                                    value = (int)item[2];
                                else if (item[2] is float)
                                    value = (float)item[2];

                                timeline2[i2] = new TimelineItem { easeCallback = GetEaseFunction((string)item[0]), time = time, value = value };

                                if (TotalTime < time)
                                    TotalTime = time;
                            }

                            // Empty key lists are dropped, so SetTime can always read index 0.
                            if (timeline2.Length > 0)
                            {
                                timelines.Add(new Timeline { targetId = (int)pair1.Key, timeline = timeline2, key = (string)pair2.Key, updateCallback = GetUpdateCallback((string)pair2.Key) });
                            }
                        }
                    }

                    this.timelines = timelines.ToArray();
                }

                // Removes the parsed table from the shared data; Hashtable.Remove does nothing
                // when the key is absent.
                data.Remove("timeline");
            }
        }

        /// <summary>
        /// Binds tracks and meshes to nodes and rewinds the cached key indices and the SWF frame.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (timelines != null)
            {
                for (int i = 0; i < timelines.Length; i++)
                {
                    // Targets are resolved here and not in Initialize; a reference that does not
                    // resolve to a Node leaves the target null, and SetTime and Play skip that
                    // track.
                    timelines[i].target = node.project.references[timelines[i].targetId] as Node;
                    timelines[i].currentIndex = 0;

                    // On a camera in a non-3D scene a "position.z" track is disabled by clearing
                    // its target, so SetTime and Play leave that camera's depth alone.
                    if (timelines[i].target != null && timelines[i].target.cameraComponent != null && node.scene.type != Scene.Type.Scene3D)
                    {
                        if (timelines[i].key == "position.z")
                            timelines[i].target = null;
                    }
                }
            }

            if (swfData != null)
            {
                // The capacity is only a hint; PopulateNodes walks all descendants, not just
                // direct children.
                Dictionary<string, Node> nodes = new Dictionary<string, Node>(node.children.Length);
                PopulateNodes(node, nodes);

                for (int i = 0; i < swfData.timelines.Length; i++)
                {
                    Node node;
                    // SWF timelines are matched to descendant nodes by name, e.g. "7" and "7_1"
                    // from SwfData; when no node or mesh matches, the timeline keeps whatever
                    // meshComponent it already had.
                    if (nodes.TryGetValue(swfData.timelines[i].name, out node) && node.meshComponent != null)
                        swfData.timelines[i].meshComponent = node.meshComponent;
                }

                // -1 never equals a clamped frame, so the next SetFrame applies its frame even
                // when it is 0.
                swfData.currentFrame = -1;
            }
        }

        /// <summary>
        /// Depth-first with parents before children; on duplicate names the first node visited
        /// wins.
        /// </summary>
        void PopulateNodes(Node node, Dictionary<string, Node> nodes)
        {
            if (node != null && node.children != null)
            {
                for (int i = 0; i < node.children.Length; i++)
                {
                    if (!nodes.ContainsKey(node.children[i].name))
                        nodes[node.children[i].name] = (Node)node.children[i];

                    PopulateNodes((Node)node.children[i], nodes);
                }
            }
        }

        /// <summary>
        /// Clearing currentFrame before SetTime(0) forces frame 0 to be applied; clearing it again
        /// after makes the next SetFrame, including SetFrame(0) from Stop, apply again.
        /// </summary>
        void OnEnable()
        {
            if (swfData != null)
                swfData.currentFrame = -1;
            SetTime(0f);
            if (swfData != null)
                swfData.currentFrame = -1;
        }

        void OnDisable()
        {
            Stop();
        }

        /// <summary>
        /// Example with TotalTime 5: a start of 2 runs a 3-second tween over 2 to 5; a start of 7
        /// or -1 is reset to 0 and runs 5 seconds.
        /// </summary>
        public void Play(float startTime = 0f, System.Action onComplete = null)
        {
            currentTime = startTime;
            if (timelines != null)
            {
                for (int i = 0; i < timelines.Length; i++)
                {
                    // These snapshots are restored on completion, so targets return to their pose
                    // at the moment Play was called; through Resume that is the paused pose.
                    if (timelines[i].target != null)
                    {
                        timelines[i].initialPosition = timelines[i].target.transform.localPosition;
                        timelines[i].initialRotation = timelines[i].target.transform.localEulerAngles;
                        timelines[i].initialScale = timelines[i].target.transform.localScale;
                        timelines[i].initialOpacity = timelines[i].target.Opacity;
                    }
                }
            }

            // Stops the earlier tween before its reference is replaced.
            if (tween != null)
                tween.Stop();

            if (currentTime > TotalTime || currentTime < 0f)
                currentTime = 0f;

            // Each step feeds the tweened time to SetTime; on completion tracked targets are
            // restored to the snapshot before onComplete runs, and the final callback clears the
            // reference so IsPlaying turns false.
            tween = Tween.Value(TotalTime - currentTime, 0f).From(currentTime).To(TotalTime)
                .OnUpdate((f) => SetTime(f)).OnComplete(() =>
                {
                    if (timelines != null)
                    {
                        for (int i = 0; i < timelines.Length; i++)
                        {
                            if (timelines[i].target != null)
                            {
                                timelines[i].target.transform.localPosition = timelines[i].initialPosition;
                                timelines[i].target.transform.localEulerAngles = timelines[i].initialRotation;
                                timelines[i].target.transform.localScale = timelines[i].initialScale;
                                timelines[i].target.Opacity = timelines[i].initialOpacity;
                            }
                        }
                    }

                    if (onComplete != null)
                        onComplete();
                })
                .OnFinal(() => tween = null)
                .Start();
        }

        public bool IsPlaying()
        {
            return tween != null;
        }

        /// <summary>
        /// currentTime keeps the value from the last tween step and targets stay where they are, so
        /// Resume continues from there.
        /// </summary>
        public void Pause()
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
        }

        /// <summary>
        /// Goes through Play, so a new snapshot of the current pose is taken.
        /// </summary>
        public void Resume(System.Action onComplete)
        {
            Play(currentTime, onComplete);
        }

        /// <summary>
        /// Rewinds time to 0 and shows SWF frame 0; keyframe targets are not moved back, since
        /// SetFrame touches only SWF meshes.
        /// </summary>
        public void Stop()
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }

            currentTime = 0;

            SetFrame(0);
        }

        public void SetTime(float time)
        {
            currentTime = time;
            if (timelines != null)
            {
                for (int i = 0; i < timelines.Length; i++)
                {
                    if (timelines[i].target == null || timelines[i].updateCallback == null)
                        continue;

                    // Fast path: if the cached key still brackets time (current.time <= time and
                    // time < next.time, or current is the last key), no search is done.
                    TimelineItem current = timelines[i].timeline[timelines[i].currentIndex];
                    TimelineItem next = null;
                    if (timelines[i].currentIndex != timelines[i].timeline.Length - 1)
                        next = timelines[i].timeline[timelines[i].currentIndex + 1];

                    if (current.time > time || (next != null && next.time <= time))
                    {
                        // Moving backwards restarts the search from the first key; moving forward
                        // continues from the cached index.
                        if (current.time > time)
                            timelines[i].currentIndex = 0;

                        // Before the first key the track is skipped entirely and its target keeps
                        // whatever pose it has.
                        if (timelines[i].timeline[0].time > time)
                            continue;

                        while (timelines[i].currentIndex < timelines[i].timeline.Length)
                        {
                            current = timelines[i].timeline[timelines[i].currentIndex];
                            next = null;
                            if (timelines[i].currentIndex != timelines[i].timeline.Length - 1)
                                next = timelines[i].timeline[timelines[i].currentIndex + 1];

                            // Stops at the segment from current.time up to but excluding next.time
                            // that holds time, or at the last key once time has passed it.
                            if (current.time <= time && (next == null || next.time > time))
                                break;

                            timelines[i].currentIndex++;
                        }
                    }

                    // Read fresh on every call so writes made by other tracks on the same node in
                    // this pass are kept.
                    timelines[i].position = timelines[i].target.transform.localPosition;
                    timelines[i].rotation = timelines[i].target.transform.localEulerAngles;
                    timelines[i].scale = timelines[i].target.transform.localScale;

                    // Past the last key the track holds the last value.
                    if (next == null)
                    {
                        timelines[i].updateCallback(timelines[i], current.value);
                    }
                    else
                    {
                        // The divisor is positive because next.time > time >= current.time.
                        // Example: keys (1, 0) and (3, 10) at time 2 with a linear ease give a
                        // ratio of 0.5 and a value of 5. Mathf.Lerp clamps its fraction to 0..1,
                        // so overshooting eases stop at the key values.
                        float f = current.easeCallback((time - current.time) / (next.time - current.time));
                        timelines[i].updateCallback(timelines[i], Mathf.Lerp(current.value, next.value, f));
                    }

                    // Compares the node's z before the write with the z after the callback; only a
                    // change of z triggers the render order update.
                    bool updatePos = timelines[i].target.transform.localPosition.z != timelines[i].position.z;

                    timelines[i].target.transform.localPosition = timelines[i].position;
                    timelines[i].target.transform.localEulerAngles = timelines[i].rotation;
                    timelines[i].target.transform.localScale = timelines[i].scale;

                    if (updatePos)
                        node.player.renderOrderManager.UpdateHierarchy(timelines[i].target);
                }
            }

            if (swfData != null)
            {
                // Example: 1.5 seconds at 24 frames per second gives frame 36, clamped to
                // framesCount - 1.
                int frame = Mathf.Clamp(Mathf.FloorToInt(time * swfData.frameRate), 0, swfData.framesCount - 1);

                SetFrame(frame);
            }
        }

        /// <summary>
        /// Applies one SWF frame to every bound mesh, and only when it differs from currentFrame;
        /// the frame number is clamped with FramesCount.
        /// </summary>
        public void SetFrame(int frame)
        {
            frame = Mathf.Clamp(frame, 0, FramesCount - 1);

            if (swfData != null)
            {
                if (swfData.currentFrame != frame)
                {
                    swfData.currentFrame = frame;
                    for (int i = 0; i < swfData.timelines.Length; i++)
                    {
                        MeshComponent meshComponent = swfData.timelines[i].meshComponent;
                        if (meshComponent == null)
                            continue;

                        SwfData.Frame f = swfData.timelines[i].frames[frame];
                        // A null frame entry, whether an empty slot or one marked clipDepth, hides
                        // the mesh.
                        meshComponent.Visible = f != null;
                        if (f != null)
                        {
                            // Depth is made relative to minDepth and placed after the parent's
                            // index: depth 5, minDepth 2 and parent index 10 give 14. The render
                            // order is updated only when this index changes.
                            int newIndex = f.depth - swfData.minDepth + meshComponent.hieraryIndexParent + 1;
                            if (meshComponent.hierarchyIndexOverride != newIndex)
                            {
                                meshComponent.hierarchyIndexOverride = newIndex;
                                node.player.renderOrderManager.UpdatePosition(meshComponent);
                            }

                            // The two-argument Vector3 leaves z at 0.
                            meshComponent.transform.localPosition = new Vector3(f.translateX, f.translateY);
                            meshComponent.SetSWFProperties(swfData.timelines[i].character.pivotX, swfData.timelines[i].character.pivotY, f.rotate0, f.rotate1, f.scaleX, f.scaleY, f.color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Frame data parsed from the SWF table: each character adds one or more timelines, and
        /// each timeline holds a frame array in which every stored frame is a complete state.
        /// </summary>
        public class SwfData
        {
            public int framesCount = 0;
            public int minDepth = 0;
            public int maxDepth = 0;
            public float frameRate = 0;
            public Character[] characters;
            public Timeline[] timelines;

            /// <summary>
            /// -1 means no frame has been applied yet.
            /// </summary>
            public int currentFrame = -1;

            public class Frame
            {
                public short depth;
                public float translateX;
                public float translateY;
                public float rotate0;
                public float rotate1;
                /// <summary>
                /// Scale defaults to 1, so a first frame without scale data is unscaled.
                /// </summary>
                public float scaleX = 1;
                public float scaleY = 1;
                public Color32 color;

                /// <summary>
                /// Copies every field, so frames stored by the parser do not change when the
                /// running lastFrame is edited further.
                /// </summary>
                public Frame(Frame frame)
                {
                    depth = frame.depth;
                    translateX = frame.translateX;
                    translateY = frame.translateY;
                    rotate0 = frame.rotate0;
                    rotate1 = frame.rotate1;
                    scaleX = frame.scaleX;
                    scaleY = frame.scaleY;
                    color = frame.color;
                }

                public Frame()
                {
                }
            }

            public class Timeline
            {
                public string name;
                public Character character;
                public MeshComponent meshComponent;
                public Frame[] frames;
            }

            public class Character
            {
                public float width;
                public float height;
                public float pivotX;
                public float pivotY;
            }

            public SwfData(Hashtable h)
            {
                ArrayList charArray = h.Get<ArrayList>("characters");
                List<Timeline> timelines = new List<Timeline>(charArray.Count);

                framesCount = h.GetInt("frames");
                frameRate = h.GetFloat("frameRate");
                // Both bounds start at the stated maxDepth and widen with each stored frame's
                // depth, so minDepth ends as the smaller of that value and the lowest frame depth.
                minDepth = maxDepth = h.GetInt("maxDepth");

                // Counts timelines per character id so repeated ids get distinct names.
                Dictionary<string, int> nameCache = new Dictionary<string, int>();

                characters = new Character[charArray.Count];
                for (int i = 0; i < charArray.Count; i++)
                {
                    Hashtable character = charArray[i] as Hashtable;

                    // Width, height, pivot and translation are divided by 50; rotation and scale
                    // are kept as read.
                    Character char2 = new Character
                    {
                        width = character.GetFloat("width") / 50f,
                        height = character.GetFloat("height") / 50f,
                        pivotX = character.GetFloat("pivotX") / 50f,
                        pivotY = character.GetFloat("pivotY") / 50f,
                    };
                    characters[i] = char2;

                    string id = character.GetInt("id").ToString();

                    ArrayList timelines2 = character.Get<ArrayList>("timelines");
                    this.timelines = new Timeline[timelines2.Count];
                    for (int i2 = 0; i2 < timelines2.Count; i2++)
                    {
                        ArrayList timeline = timelines2[i2] as ArrayList;
                        Frame[] frames = new Frame[timeline.Count];
                        // Frames are delta-encoded: lastFrame carries every property forward and
                        // each table overrides only the keys it contains. It starts white,
                        // unscaled and at zero.
                        Frame lastFrame = new Frame { color = new Color32(255, 255, 255, 255) };
                        for (int j = 0; j < frames.Length; j++)
                        {
                            Hashtable frame = timeline[j] as Hashtable;
                            // A null entry leaves frames[j] null, hiding the mesh at that frame,
                            // and leaves lastFrame unchanged.
                            if (frame == null)
                                continue;

                            {
                                object o;
                                if ((o = frame["translateX"]) != null)
                                    lastFrame.translateX = GetFloat(o) / 50f;
                                if ((o = frame["translateY"]) != null)
                                    lastFrame.translateY = GetFloat(o) / 50f;

                                if ((o = frame["rotate0"]) != null)
                                    lastFrame.rotate0 = GetFloat(o);
                                if ((o = frame["rotate1"]) != null)
                                    lastFrame.rotate1 = GetFloat(o);
                                if ((o = frame["scaleX"]) != null)
                                    lastFrame.scaleX = GetFloat(o);

                                if ((o = frame["scaleY"]) != null)
                                    lastFrame.scaleY = GetFloat(o);

                                if ((o = frame["depth"]) != null)
                                    lastFrame.depth = (short)GetInt(o);

                                // colorMulti must already hold a boxed Color32 or the cast throws.
                                if ((o = frame["colorMulti"]) != null)
                                    lastFrame.color = (Color32)o;
                            }

                            // A clipDepth frame still updates lastFrame but stores nothing, so the
                            // mesh is hidden at that frame.
                            if (frame.ContainsKey("clipDepth"))
                                continue;

                            frames[j] = new Frame(lastFrame);

                            if (lastFrame.depth > maxDepth)
                                maxDepth = lastFrame.depth;

                            if (lastFrame.depth < minDepth)
                                minDepth = lastFrame.depth;
                        }

                        // count is 0 for a new id, so the first timeline of id "7" is named "7",
                        // the next "7_1", then "7_2".
                        string name = id;
                        int count;
                        if (nameCache.TryGetValue(name, out count))
                            name = name + "_" + count;

                        nameCache[id] = count + 1;

                        timelines.Add(new Timeline { name = name, character = char2, frames = frames });
                    }
                }

                this.timelines = timelines.ToArray();
            }

            /// <summary>
            /// Converts a boxed int, float or double; any other value gives 0.
            /// </summary>
            private float GetFloat(object o)
            {
                if (o is int)
                    return (int)o;
                if (o is float)
                    return (float)o;
                if (o is double)
                    return (float)(double)o;
                return 0;
            }

            /// <summary>
            /// Same conversions; float and double are truncated toward zero, e.g. 2.9 gives 2 and
            /// -2.9 gives -2.
            /// </summary>
            private int GetInt(object o)
            {
                if (o is int)
                    return (int)o;
                if (o is float)
                    return (int)(float)o;
                if (o is double)
                    return (int)(double)o;
                return 0;
            }
        }

        /// <summary>
        /// Maps an ease name to a function of the 0..1 segment ratio; unknown names and null fall
        /// back to linear.
        /// </summary>
        private System.Func<float, float> GetEaseFunction(string name)
        {
            switch (name)
            {
                case "Power0.easeNone": return Tween.Ease.linear;
                case "None": return easeNone;

                case "Power1.easeIn": return Tween.Ease.easeInOutQuad;
                case "Power1.easeOut": return Tween.Ease.easeOutQuad;
                case "Power1.easeInOut": return Tween.Ease.easeInOutQuad;

                case "Power2.easeIn": return Tween.Ease.easeInCubic;
                case "Power2.easeOut": return Tween.Ease.easeOutCubic;
                case "Power2.easeInOut": return Tween.Ease.easeInOutCubic;

                case "Power3.easeIn": return Tween.Ease.easeInQuart;
                case "Power3.easeOut": return Tween.Ease.easeOutQuart;
                case "Power3.easeInOut": return Tween.Ease.easeInOutQuart;

                case "Power4.easeIn": return Tween.Ease.easeInQuint;
                case "Power4.easeOut": return Tween.Ease.easeOutQuint;
                case "Power4.easeInOut": return Tween.Ease.easeInOutQuint;

                case "Back.easeIn": return Tween.Ease.easeInBack;
                case "Back.easeOut": return Tween.Ease.easeOutBack;
                case "Back.easeInOut": return Tween.Ease.easeInOutBack;

                case "Elastic.easeIn": return Tween.Ease.easeInElastic;
                case "Elastic.easeOut": return Tween.Ease.easeOutElastic;
                case "Elastic.easeInOut": return Tween.Ease.easeInOutElastic;

                case "Bounce.easeIn": return Tween.Ease.easeInBounce;
                case "Bounce.easeOut": return Tween.Ease.easeOutBounce;
                case "Bounce.easeInOut": return Tween.Ease.easeInOutBounce;

                case "Circ.easeIn": return Tween.Ease.easeInCirc;
                case "Circ.easeOut": return Tween.Ease.easeOutCirc;
                case "Circ.easeInOut": return Tween.Ease.easeInOutCirc;

                case "Expo.easeIn": return Tween.Ease.easeInExpo;
                case "Expo.easeOut": return Tween.Ease.easeOutExpo;
                case "Expo.easeInOut": return Tween.Ease.easeInOutExpo;

                case "Sine.easeIn": return Tween.Ease.easeInSine;
                case "Sine.easeOut": return Tween.Ease.easeOutSine;
                case "Sine.easeInOut": return Tween.Ease.easeInOutSine;

                default: return Tween.Ease.linear;
            }
        }

        /// <summary>
        /// Returns 0 for every ratio, so a segment holds its start value and jumps at the next key.
        /// </summary>
        private float easeNone(float f)
        {
            return 0f;
        }

        /// <summary>
        /// Position and scale values are used as given; rotation values are radians converted to
        /// degrees, so π/2 gives 90. Unknown keys get a no-op, so their tracks still run but change
        /// nothing.
        /// </summary>
        private System.Action<Timeline, float> GetUpdateCallback(string key)
        {
            switch (key)
            {
                case "position.x": return (t, f) => t.position.x = f;
                case "position.y": return (t, f) => t.position.y = f;
                case "position.z": return (t, f) => t.position.z = f;
                case "rotation.x": return (t, f) => t.rotation.x = Mathf.Rad2Deg * f;
                case "rotation.y": return (t, f) => t.rotation.y = Mathf.Rad2Deg * f;
                case "rotation.z": return (t, f) => t.rotation.z = Mathf.Rad2Deg * f;
                case "scale.x": return (t, f) => t.scale.x = f;
                case "scale.y": return (t, f) => t.scale.y = f;
                case "scale.z": return (t, f) => t.scale.z = f;
                // Opacity goes straight to the node instead of the scratch transform;
                // DefaultOpacity is set to 1 first.
                case "_opacity": return (t, f) => { t.target.DefaultOpacity = 1; t.target.Opacity = f; };
                default: return (t, f) => { };
            }
        }
    }
}
