/*
 * Makes the target nodes tappable. Start registers pointer-down and click handlers on each node's
 * mesh component. A press fires MouseDown, and a click with little movement calls Tap. Tap can
 * play a sound, spawn a floating text label with an optional outline that drifts and fades, and
 * bounce the node's scale. It then fires the Start and Complete relations. Objects it creates are
 * tracked in tempGameObjects and destroyed by StopPlaying. The sound's mute state follows the
 * audio manager's tag changes and Pause/Unpause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BookPlayer.Actions
{
    public class TapAction : BaseAction
    {
        /// <summary>
        /// Created on the first sound and reused. Its object is destroyed by StopPlaying, and a
        /// destroyed Unity object compares equal to null, so the next Tap creates a fresh one.
        /// </summary>
        AudioSource audioSource = null;
        AudioClip audioClip = null;
        /// <summary>
        /// Holds the audio object and every label still animating; labels remove themselves when
        /// their fade ends.
        /// </summary>
        List<GameObject> tempGameObjects = new List<GameObject>();
        bool animate = false;
        string text = null;
        string fontName = null;
        float textSize = 0f;
        float strokeSize = 0f;
        Color32 textColor;
        Color32 strokeColor;
        /// <summary>
        /// Per-axis multipliers for the bounce peak; the default (0.9, 1.1) narrows x and stretches
        /// y.
        /// </summary>
        Vector2 scale;
        /// <summary>
        /// Prevents registering handlers twice and tells RemoveEvent whether there is anything to
        /// remove.
        /// </summary>
        bool eventAssigned = false;
        /// <summary>
        /// True from Play until a delay equal to the clip length ends; the mute logic acts only
        /// while it is set.
        /// </summary>
        bool audioIsPlaying = false;
        string audioTag = null;
        float volume = 0f;
        Font font = null;

        public TapAction() { }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
            animate = data.Get<bool>("animate", false);
            fontName = data.Get<string>("font");
            text = data.Get<string>("text");
            textSize = data.GetFloat("text_size", 10f);
            textColor = data.GetColor32("text_color", Color.white);
            scale = data.Get<Vector2>("scale", new Vector2(0.9f, 1.1f));
            audioTag = data.Get<string>("tag");
            strokeSize = data.GetFloat("stroke_size");
            strokeColor = data.GetColor32("stroke_color", Color.white);
            volume = data.Get<float>("volume", 1f);
            // A per-locale override keyed by player.locale replaces the text, and falls back to
            // the base text when missing.
            Hashtable locales = data.Get<Hashtable>("locales", null);
            if (locales != null)
            {
                Hashtable locale = locales.Get<Hashtable>(player.locale);
                if (locale != null)
                {
                    text = locale.Get<string>("text", text);
                }
            }
            // The font is looked up only when both text and font name are set; an unmatched name
            // leaves it null.
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(fontName))
            {
                font = Array.Find(player.fonts, (f) =>
                {
                    return f.name == fontName;
                });
            }
            Hashtable audioData = data["audio"] as Hashtable;
            if (audioData != null)
            {
                // The clip may arrive later through the callback, so it is also pushed into an
                // already existing audio source.
                scene.player.assetsManager.Register<AudioClip>(scene, audioData.Get<string>("key"), (clip) =>
                {
                    audioClip = clip;
                    if (audioSource != null)
                    {
                        audioSource.clip = clip;
                    }
                });
            }
            player.audioManager.onChange += OnTagStateChange;
        }

        /// <summary>
        /// Copies configuration plus the resolved font and clip, but not the audio source or
        /// temporary objects, so the copy builds its own.
        /// </summary>
        public override void Initialize(BaseAction action)
        {
            base.Initialize(action);
            TapAction ca = action as TapAction;

            if (ca != null)
            {
                animate = ca.animate;
                fontName = ca.fontName;
                text = ca.text;
                textSize = ca.textSize;
                textColor = ca.textColor;
                scale = ca.scale;
                audioTag = ca.audioTag;
                strokeSize = ca.strokeSize;
                strokeColor = ca.strokeColor;
                volume = ca.volume;
                font = ca.font;
                audioClip = ca.audioClip;
            }
        }

        public override void Start()
        {
            // Clearing handlers, sound state and labels first keeps a restart from stacking
            // duplicate handlers.
            StopPlaying();
            if (!eventAssigned)
            {
                foreach (Node node in targetNodes)
                {
                    if (node != null && node.meshComponent != null)
                    {
                        node.meshComponent.AddEvent(EventTriggerType.PointerDown, DownEvent);
                        node.meshComponent.AddEvent(EventTriggerType.PointerClick, TapEvent);
                    }
                }
                eventAssigned = true;
            }
        }

        /// <summary>
        /// Unlike StopPlaying, Stop leaves the sound and labels in place and fires the Stop
        /// relation.
        /// </summary>
        public override void Stop()
        {
            RemoveEvent();
            InvokeRelations("Stop");
        }

        public override void StopPlaying()
        {
            RemoveEvent();
            audioIsPlaying = false;
            tempGameObjects.ForEach(g =>
            {
                Tween.Stop(g);
                UnityEngine.Object.Destroy(g);
            });
            tempGameObjects.Clear();
        }

        void RemoveEvent()
        {
            Tween.Stop(this);
            if (targetNodes != null && eventAssigned)
            {
                foreach (Node node in targetNodes)
                {
                    if (node != null && node.meshComponent != null)
                    {
                        node.meshComponent.RemoveEvent(EventTriggerType.PointerClick, TapEvent);
                        node.meshComponent.RemoveEvent(EventTriggerType.PointerDown, DownEvent);
                    }
                }
                eventAssigned = false;
            }
        }

        void TapEvent(BaseEventData baseEventData)
        {
            PointerEventData eventData = baseEventData as PointerEventData;
            // pointerPress is the object that received the press; only objects carrying a Node are
            // handled.
            GameObject gameObject = eventData.pointerPress;
            Node node = gameObject.GetComponent<Node>();
            if (node != null && !eventData.dragging)
            {
                // Press-to-release movement must be under about 24.5 screen pixels (the square
                // root of 600), and drags are excluded.
                if ((eventData.pressPosition - eventData.position).sqrMagnitude < 600f)
                {
                    Tap(node, eventData.pointerCurrentRaycast.worldPosition);
                }
            }
        }

        void DownEvent(BaseEventData baseEventData)
        {
            PointerEventData eventData = baseEventData as PointerEventData;
            // Use marks the event consumed, so when several handlers see the same press, only the
            // first to find it unused fires MouseDown.
            if (!eventData.used)
            {
                eventData.Use();
                InvokeRelations("MouseDown");
            }
        }

        public void Tap(Node node, Vector3 position)
        {
            // While this action's bounce is running on the node, or the scene is paused, repeat
            // taps do nothing: no sound, no text.
            if (Tween.IsRunning(node, "tap-bounce-" + id) || scene.IsPaused)
            {
                return;
            }
            // Sound plays only when the clip is loaded and the audio manager's Get returns true
            // for this action's tag.
            if (audioClip != null && player.audioManager.Get(audioTag))
            {
                if (audioSource != null)
                {
                    audioSource.Stop();
                    audioSource.clip = audioClip;
                    audioSource.mute = false;
                    // Effective volume is the global sound-effect volume times this action's
                    // volume: 0.8 × 0.5 gives 0.4.
                    audioSource.volume = player.audioManager.SoundFXVolume * this.volume;
                    audioSource.Play();
                }
                else
                {
                    GameObject obj = new GameObject("audio");
                    tempGameObjects.Add(obj);
                    obj.transform.SetParent(scene.transform);
                    audioSource = obj.AddComponent<AudioSource>();
                    audioSource.clip = audioClip;
                    audioSource.mute = false;
                    audioSource.volume = player.audioManager.SoundFXVolume * this.volume;
                    audioSource.Play();
                }
                audioIsPlaying = true;
                // Stopping the earlier delay restarts the playing flag's timer when a tap
                // interrupts a sound.
                Tween.Stop(audioSource.gameObject);
                Tween.Delay(audioClip.length, () =>
                {
                    audioIsPlaying = false;
                }).RealTime.Target(audioSource.gameObject).Tags(scene.tweenSceneTag).Start();
            }
            if (!string.IsNullOrEmpty(text))
            {
                float sizeFactor = 1f;
                // In 3D scenes the font is doubled: a text_size of 10 gives fontSize 15 in 2D and
                // 30 in 3D.
                if (node.scene.type == Scene.Type.Scene3D)
                {
                    sizeFactor = 2f;
                }
                // The label starts half a unit above the hit point with up to one unit of random
                // horizontal jitter.
                Vector3 textPosition = position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0.5f);
                GameObject textObject = new GameObject("tap-text-" + node.name);
                textObject.layer = node.gameObject.layer;
                tempGameObjects.Add(textObject);
                textObject.transform.SetParent(scene.transform);
                textObject.transform.position = textPosition;
                textObject.transform.localScale = Vector3.one;
                TextMesh textMesh = textObject.AddComponent<TextMesh>();
                textMesh.text = text;
                textMesh.characterSize = 0.125f;
                textMesh.fontSize = (int)(textSize * 1.5f * sizeFactor);
                textMesh.alignment = TextAlignment.Center;
                textMesh.anchor = TextAnchor.MiddleCenter;
                textMesh.color = textColor;
                textMesh.fontStyle = FontStyle.Normal;
                textMesh.font = font;

                MeshRenderer meshRenderer = textObject.GetComponent<MeshRenderer>();
                // The font's material is applied only when the font was found.
                if (font != null)
                {
                    meshRenderer.sharedMaterial = font.material;
                }
                // 32767 is the highest sortingOrder, so the label draws over everything; the
                // outlines use 32766 to sit just beneath it.
                meshRenderer.sortingOrder = 32767;

                TextMesh[] strokeMeshes = null;
                if (strokeSize > 0)
                {
                    // Eight copies are offset around a circle in 45-degree steps, with radius
                    // stroke_size / 25 (5 gives 0.2 units). As children of the label, they move,
                    // scale and die with it.
                    strokeMeshes = new TextMesh[8];
                    float strokeSize = this.strokeSize / 25f;
                    float step = Mathf.PI * 2 / strokeMeshes.Length;
                    for (int i = 0; i < 8; i++)
                    {
                        GameObject outline = UnityEngine.Object.Instantiate(i == 0 ? textObject : strokeMeshes[i - 1].gameObject);
                        outline.name = "Outline";
                        outline.transform.SetParent(textObject.transform);
                        outline.transform.localPosition = new Vector3(Mathf.Cos(i * step), Mathf.Sin(i * step)) * strokeSize;
                        strokeMeshes[i] = outline.GetComponent<TextMesh>();
                        strokeMeshes[i].color = strokeColor;

                        meshRenderer = outline.GetComponent<MeshRenderer>();
                        meshRenderer.sortingOrder = 32766;
                    }
                }

                Vector2 viewportPoint = Vector2.zero;
                float cornerLeft = 1f;
                float cornerRight = 1f;
                float cornerRelY = 1f;
                if (node.scene.sceneCamera != null)
                {
                    viewportPoint = node.scene.sceneCamera.renderCamera.WorldToViewportPoint(position);
                    // Maps viewport 0..1 to -1..1 around the centre and cubes it with sign kept,
                    // so the effect is tiny near the centre: x = 0.9 gives 0.512, x = 0.1 gives
                    // -0.512.
                    viewportPoint.x = Mathf.Pow(Mathf.Abs(viewportPoint.x - 0.5f) * 2f, 3f) * Mathf.Sign(viewportPoint.x - 0.5f);
                    viewportPoint.y = Mathf.Pow(Mathf.Abs(viewportPoint.y - 0.5f) * 2f, 3f) * Mathf.Sign(viewportPoint.y - 0.5f);
                    // How far the point lies toward the left or right edge, each 0..1; without a
                    // camera both stay 1.
                    cornerLeft = Mathf.Abs(Mathf.Clamp(viewportPoint.x, -1f, 0f));
                    cornerRight = Mathf.Abs(Mathf.Clamp(viewportPoint.x, 0f, 1f));
                    cornerRelY = Mathf.Abs(Mathf.Clamp(viewportPoint.y, 0f, 1f));
                }

                // The random range shrinks on the side nearer an edge, and -3 × viewport x pulls
                // toward the centre. At x = 0.9 the offset is Range(-1.79, 0) - 1.54, so the label
                // drifts left.
                textPosition.x += UnityEngine.Random.Range(-3.5f * cornerRight, 3.5f * cornerLeft) - viewportPoint.x * 3f;
                // Only points above roughly 81.5% of viewport height reach 0.25, so their labels
                // fall; elsewhere they rise 2.25 to 4.25 units. With no camera, cornerRelY stays
                // 1, so labels fall.
                if (cornerRelY < 0.25f)
                {
                    textPosition.y += 5f + UnityEngine.Random.Range(-2.75f, -0.75f);
                }
                else
                {
                    textPosition.y -= 5f + UnityEngine.Random.Range(-2.75f, -0.75f);
                }

                // Over 0.75 s the label scales to 2 and moves to its target. It then fades from 1
                // to 0 over 1.25 s. Outlines fade twice as fast, vanishing halfway through. The
                // label is then unlisted and destroyed.
                Tween.Scale(textObject, 0.75f, 0f).To(2f, 2f).Tags(scene.tweenSceneTag).Start();
                Tween.Move(textObject, 0.75f, 0f).To(textPosition).Tags(scene.tweenSceneTag).Start();
                Tween.Delay(0.75f, () =>
                {
                    Tween.Value(1.25f, 0f).From(1f).To(0f).OnUpdate((f) =>
                    {
                        Color col = textColor;
                        col.a = f;
                        textMesh.color = col;

                        if (strokeMeshes != null)
                        {
                            col = strokeColor;
                            col.a = 1f - Mathf.Clamp01((1f - f) * 2);
                            for (int i = 0; i < strokeMeshes.Length; i++)
                            {
                                strokeMeshes[i].color = col;
                            }
                        }
                    }).Target(textObject).Tags(scene.tweenSceneTag).OnComplete(() =>
                    {
                        tempGameObjects.Remove(textObject);
                        UnityEngine.Object.Destroy(textObject);
                    }).Start();
                }).Target(textObject).Tags(scene.tweenSceneTag).Start();
            }
            if (animate && !Tween.IsRunning(node, "tap-bounce-" + id))
            {
                Tween.TweenScale savedTween = null;
                // Scale tweens already on the node are paused so the bounce does not fight them;
                // the last one found is resumed in OnFinal.
                Tween.Iterate(node, t =>
                {
                    if (t is Tween.TweenScale)
                    {
                        savedTween = (Tween.TweenScale)t;
                        savedTween.Pause();
                    }
                });
                Vector3 scale = node.transform.localScale;
                // Ping-pongs from the current scale to scale × factor and back over the inherited
                // time. OnFinal restores the exact original scale. The "tap-bounce-" + id tag is
                // what blocks taps at the start of Tap.
                Tween.Scale(node, time, 0f).To(scale.x * this.scale.x, scale.y * this.scale.y).PingPong.OnFinal(() =>
                {
                    node.transform.localScale = scale;
                    if (savedTween != null)
                    {
                        savedTween.Unpause();
                        savedTween = null;
                    }
                }).Tags("tap-bounce", "tap-bounce-" + id, scene.tweenSceneTag).OnComplete(() =>
                {
                    InvokeRelations("Complete");
                }).Start();

                // Start fires immediately, and Complete fires when the bounce tween completes.
                InvokeRelations("Start");
            }
            else
            {
                // Without a bounce, both relations fire at once.
                InvokeRelations("Start");
                InvokeRelations("Complete");
            }
        }

        public override void Pause()
        {
            base.Pause();
            // Pausing mutes rather than stops, so the clip keeps advancing and the playing flag's
            // timer stays valid.
            if (audioIsPlaying && audioSource != null)
            {
                audioSource.mute = true;
            }
        }

        public override void Unpause()
        {
            base.Unpause();
            // Unpause unmutes only if the tag is still enabled in the audio manager.
            if (audioIsPlaying && audioSource != null && player.audioManager.Get(audioTag))
            {
                audioSource.mute = false;
            }
        }

        void OnTagStateChange(string tag, bool value)
        {
            // Tag changes mute or unmute only this action's sound, and only while it plays.
            if (audioIsPlaying && audioTag == tag && audioSource != null)
            {
                audioSource.mute = !value;
            }
        }
    }
}
