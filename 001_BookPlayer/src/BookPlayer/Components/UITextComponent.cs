/*
 * Renders a scrollable block of text on a mesh, with an optional nine-slice rounded background,
 * and switches it between a collapsed and an expanded layout. Initialize reads sizes, padding,
 * font and localized content from a Hashtable. CreateMesh turns these into a two-submesh mesh
 * (background, then glyphs) and recomputes the scroll range; later rebuilds reuse the stored
 * settings. Drags and the per-frame inertia in Update feed SetProgress, which shifts the glyph
 * vertices through SetScrollPosition and moves the scroll buttons, while UpdateClipping and
 * UpdateClippingFade send a screen-space clip rect and per-edge fade values to the font material.
 * The isActive flag blocks drags, unforced progress changes and Update while the expand/collapse
 * fade runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookPlayer.Components
{
    /// <summary>
    /// Handles drag events for vertical scrolling and implements the text-track interface that
    /// FontTextureChanged and GetFont belong to.
    /// </summary>
    public class UITextComponent : MeshComponent, UI.ITextTrack, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// onCollapse and onExpand fire halfway through an IsExpanded change, after the mesh is
        /// rebuilt for the new mode; onCompleteAnimation fires when the fade-in finishes.
        /// </summary>
        public event Action onCollapse;
        public event Action onExpand;
        public event Action onCompleteAnimation;

        /// <summary>
        /// Both buttons receive the same progress value and UpdateScrollVisibility shows or hides
        /// them together.
        /// </summary>
        public ScrollButtonComponent scrollButton;
        public ScrollButtonComponent expandedScrollButton;

        /// <summary>
        /// Scroll position: 0 shows the top of the text and 1 the end of the range. It can leave
        /// 0..1 while overscrolling, and Update eases it back.
        /// </summary>
        public float progress { get; private set; }
        /// <summary>
        /// False while the expand/collapse fade runs; drags, unforced SetProgress calls and Update
        /// do nothing then.
        /// </summary>
        public bool isActive { get; private set; }

        Font font;
        TextAnchor textAnchor;

        float expandSpeed;

        bool roundedCorners;

        /// <summary>
        /// -1 means "use the default size of the current mode". CreateMesh overwrites it with the
        /// size it used, so the size buttons step from the size on screen.
        /// </summary>
        int customFontSize;
        bool hasShadow;

        int fontSize;
        int fontSizeMin;
        int fontSizeMax;
        int fontSizeStep;

        bool hasBackground;
        Color32 backgroundColor;

        Vector2 size;
        Vector2 extents;
        Vector2 deltaPosition;

        /// <summary>
        /// Padding from data multiplied by 14; y and w shrink the width, x and z the height.
        /// </summary>
        Vector4 padding;

        /// <summary>
        /// Mesh vertex positions before any scroll shift, captured at the end of CreateMesh;
        /// SetScrollPosition always offsets from these, so shifts never accumulate.
        /// </summary>
        Vector3[] initialVertices;

        int expandFontSize;
        int expandFontSizeMin;
        int expandFontSizeMax;
        int expandFontSizeStep;

        bool hasExpandBackground;
        Vector4 expandPadding;
        Vector2 expandPosition;
        Vector2 expandSize;
        Vector2 expandExtents;
        Vector2 expandDeltaPosition;
        Vector3 savedPosition;
        Vector3 savedScale;

        bool isExpanded;

        string text = string.Empty;

        TextGenerator mTextCache;
        readonly UIVertex[] m_TempVerts = new UIVertex[4];

        /// <summary>
        /// clipRect is the visible text area in mesh units; textRect holds the current bounds of
        /// the glyph vertices after scrolling.
        /// </summary>
        Rect clipRect = Rect.zero;
        Rect textRect = Rect.zero;

        /// <summary>
        /// Per-edge fade values for the font material; the current values ease toward the target in
        /// Update.
        /// </summary>
        Vector4 clipFadeTarget;
        Vector4 clipFadeCurrent;

        /// <summary>
        /// Scroll range in mesh units: progress 0 maps to minValue and 1 to maxValue. When the two
        /// are equal the text fits, and scrolling and the scroll buttons are disabled.
        /// </summary>
        float minValue;
        float maxValue = 10;

        bool scrolling;

        /// <summary>
        /// State captured when a drag starts: the pointer in the parent's space and the progress at
        /// press. prevProgress holds the previous frame's progress for inertia.
        /// </summary>
        Vector3 pressPosition;
        float pressProgress;
        float prevProgress;

        /// <summary>
        /// Progress change per frame, used as fling inertia after a drag ends.
        /// </summary>
        float speed = 0;

        public Font GetFont()
        {
            return font;
        }

        public void FontTextureChanged()
        {
            // Unity's bool check on a component is false once it is destroyed; then it only
            // unregisters from the tracker.
            if (!this)
            {
                UI.FontUpdateTracker.UntrackText(this);
                return;
            }

            // Drops the cached glyph layout so the rebuild uses the refreshed font texture.
            cachedTextGenerator.Invalidate();
            CreateMesh(null);
        }

        /// <summary>
        /// Setting it fades out, swaps the mode at the midpoint, rebuilds the mesh and fades back
        /// in. The getter reports the new mode only after the fade-out completes.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // The setter ignores an unchanged value and any change made while a fade is still
                // running (isActive false), so repeated toggles during the animation are dropped.
                if (isExpanded != value && isActive)
                {
                    isActive = false;

                    // Stops any tween tagged "fade" on this target, the tag both fades below use.
                    Tween.Stop(this, "fade");

                    // First half: fades the node out over half of expandSpeed. The mode switch
                    // happens only when this fade completes.
                    Tween.Value(expandSpeed / 2, 0).From(node.Opacity).To(0).OnUpdate((f) =>
                    {
                        node.Opacity = f;
                    })
                    .OnComplete(() =>
                    {
                        isActive = false;

                        isExpanded = value;

                        foreach (Node n in node.children)
                        {
                            // Children flagged ui_text_expanded show only in expanded mode and the
                            // others only when collapsed. For a flagged child while expanded,
                            // !true ^ true is true; for an unflagged one, true ^ true is false.
                            n.Visible = !n.data.Get("ui_text_expanded", false) ^ isExpanded;
                            if (n.Visible)
                            {
                                n.Opacity = 1;
                            }
                        }

                        // Discards any user font size so the new mode starts at its own default
                        // size.
                        customFontSize = -1;
                        CreateMesh(null);

                        // Forced because isActive is still false and the unforced path would skip.
                        // This reapplies the current progress to the new scroll range.
                        SetProgress(progress, true);

                        if (!isExpanded && onCollapse != null)
                        {
                            onCollapse.Invoke();
                        }

                        if (isExpanded && onExpand != null)
                        {
                            onExpand.Invoke();
                        }

                        // Second half: fades back in; input is re-enabled only in its final
                        // callback.
                        Tween.Value(expandSpeed / 2, 0).From(0).To(1).OnUpdate((f) =>
                        {
                            node.Opacity = f;
                        })
                        .OnFinal(() =>
                        {
                            // Clears any leftover drag or inertia so the new layout does not keep
                            // scrolling.
                            scrolling = false;
                            speed = 0;

                            isActive = true;

                            if (onCompleteAnimation != null)
                            {
                                onCompleteAnimation.Invoke();
                            }
                        })
                        .Target(this).Tags("fade")
                        .Start();
                    })
                    .Target(this).Tags("fade")
                    .OnFinal(() =>
                    {
                        // The outer tween's final callback also turns isActive back on.
                        isActive = true;
                    })
                    .Start();
                }
            }
        }

        public void IncreaseTextSize()
        {
            // Steps from the current custom size within the current mode's limits. For example,
            // with font_size 20 and the default limits (min 20, max 50, step 2), repeated calls
            // give 22, 24 … 50 and then stop. While customFontSize is still -1, the step starts
            // from -1 and the clamp lands on the minimum. The mesh is rebuilt only when the
            // clamped size actually changed.
            var value = customFontSize;
            if (IsExpanded)
            {
                customFontSize = Mathf.Clamp(customFontSize + expandFontSizeStep, expandFontSizeMin, expandFontSizeMax);
            }
            else
            {
                customFontSize = Mathf.Clamp(customFontSize + fontSizeStep, fontSizeMin, fontSizeMax);
            }
            if (customFontSize != value)
            {
                CreateMesh(null);
            }
        }

        public void DecreaseTextSize()
        {
            // Mirror of IncreaseTextSize; from 20 with a minimum of 20 the size stays at 20 and
            // nothing is rebuilt.
            var value = customFontSize;
            if (IsExpanded)
            {
                customFontSize = Mathf.Clamp(customFontSize - expandFontSizeStep, expandFontSizeMin, expandFontSizeMax);
            }
            else
            {
                customFontSize = Mathf.Clamp(customFontSize - fontSizeStep, fontSizeMin, fontSizeMax);
            }
            if (value != customFontSize)
            {
                CreateMesh(null);
            }
        }

        /// <summary>
        /// Created on first use and reused for every rebuild.
        /// </summary>
        TextGenerator cachedTextGenerator
        {
            get { return mTextCache ?? (mTextCache = new TextGenerator()); }
        }

        public override void Initialize(Hashtable data)
        {
            // Sentinel: no user font size chosen yet.
            customFontSize = -1;

            backgroundColor = data.GetColor32("background_color", Color.white, defaultOpacity);
            size = data.Get<Vector2>("size");
            // Example: padding (1,2,1,2) becomes (14,28,14,28).
            padding = data.Get<Vector4>("padding", new Vector4(0, 0, 0, 0)) * 14f;
            hasShadow = data.Get<bool>("shadow");

            var contentObject = data["content"];
            // Content is either a plain string or a table of strings keyed by locale. The table
            // falls back to its "default" entry when the player's locale is missing.
            if (contentObject is string)
            {
                text = (string)contentObject;
            }
            else if (contentObject is Hashtable)
            {
                var c = (Hashtable)contentObject;
                if (c.ContainsKey(node.player.locale))
                {
                    text = c.Get<string>(node.player.locale);
                }
                else
                {
                    text = c.Get<string>("default");
                }
            }

            // The limits default to min = font_size, max 50 and step 2, so by default the text can
            // only grow. A font_size of 60 with no max becomes 50 after the clamp.
            fontSize = data.GetInt("font_size", 0);
            fontSizeMin = data.GetInt("font_size_min", fontSize);
            fontSizeMax = data.GetInt("font_size_max", 50);
            fontSizeStep = data.GetInt("font_size_step", 2);

            fontSize = Mathf.Clamp(fontSize, fontSizeMin, fontSizeMax);

            // Expanded-mode size settings fall back to the collapsed ones when absent.
            expandFontSize = data.GetInt("expand_font_size", fontSize);
            expandFontSizeMin = data.GetInt("expand_font_size_min", fontSizeMin);
            expandFontSizeMax = data.GetInt("expand_font_size_max", fontSizeMax);
            expandFontSizeStep = data.GetInt("expand_font_size_step", fontSizeStep);

            expandFontSize = Mathf.Clamp(expandFontSize, expandFontSizeMin, expandFontSizeMax);

            expandPadding = data.Get<Vector4>("expand_padding", new Vector4(0, 0, 0, 0)) * 14f;
            expandPosition = data.Get<Vector2>("expand_position");
            expandSize = data.Get<Vector2>("expand_size");
            expandSpeed = data.GetFloat("expand_speed", 0);

            roundedCorners = data.Get("rounded_corners", false);

            hasBackground = data.Get("has_background", false);
            hasExpandBackground = data.Get("has_expanded_background", false);

            // Only horizontal alignment is configurable; the text is always anchored at the top,
            // and unknown values become left.
            switch (data.Get<string>("text_align"))
            {
                case "Left":
                    textAnchor = TextAnchor.UpperLeft;
                    break;
                case "Center":
                    textAnchor = TextAnchor.UpperCenter;
                    break;
                case "Right":
                    textAnchor = TextAnchor.UpperRight;
                    break;
                default:
                    textAnchor = TextAnchor.UpperLeft;
                    break;
            }

            // Text area inside the padding: size (400,200) with padding (14,28,14,28) gives
            // extents (344,172).
            extents = size;
            extents.x -= (padding.y + padding.w);
            extents.y -= (padding.x + padding.z);

            expandExtents = expandSize;
            expandExtents.x -= (expandPadding.y + expandPadding.w);
            expandExtents.y -= (expandPadding.x + expandPadding.z);

            // Shifts the text centre to account for uneven padding. Padding (0,14,0,0) gives
            // deltaPosition.x = (0 - 14) / 2 = -7, moving the text left by half the extra inset.
            deltaPosition = new Vector2((padding.w - padding.y) / 2, (padding.z - padding.x) / 2);
            expandDeltaPosition = new Vector2((expandPadding.w - expandPadding.y) / 2, (expandPadding.z - expandPadding.x) / 2);

            // The font is matched by name, ignoring case. With no match, font stays null;
            // CreateMesh then skips the font-size settings and the font texture.
            var fontFamily = data.Get<string>("font").ToLower();
            font = Array.Find(node.player.fonts, f => f.name.ToLower() == fontFamily);

            isExpanded = false;

            base.Initialize(data);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stops fade tweens still targeting this component.
            Tween.Stop(this, "fade");
        }

        /// <summary>
        /// Maps the listed two-letter codes to a longer code; "en" and any other input come back
        /// unchanged.
        /// </summary>
        public string AddUpperCase(string text)
        {
            switch (text)
            {
                case "pt":
                    return "pt_Pt";
                case "de":
                    return "de_DE";
                case "en":
                    return text;
                case "es":
                    return "es_ES";
                case "fr":
                    return "fr_FR";
                case "it":
                    return "it_IT";
                default:
                    return text;
            }
        }

        /// <summary>
        /// Rebuilds the collider and returns the component to the collapsed, unscrolled state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Any previous collider is destroyed before a new BoxCollider is added.
            if (meshCollider != null)
            {
                Destroy(meshCollider);
            }

            // Sizes are converted by 0.041 into mesh units: size (400,200) gives a 16.4 × 8.2 box
            // with a 0.01 depth.
            meshCollider = gameObject.AddComponent<BoxCollider>();
            ((BoxCollider)meshCollider).center = Vector2.zero;
            ((BoxCollider)meshCollider).size = new Vector3(size.x * 0.041f, size.y * 0.041f, 0.01f);
            ColliderReferenceCount = 1;

            UpdateScrollVisibility();

            // 1000 on every edge, the same value UpdateClippingFade picks for an edge the text
            // does not overflow.
            clipFadeCurrent = new Vector4(1000, 1000, 1000, 1000);
            clipFadeTarget = clipFadeCurrent;

            customFontSize = -1;

            isActive = true;

            // isActive is set first so the setter can run. If the component was expanded this
            // starts the collapse fade; otherwise it is a no-op.
            IsExpanded = false;
            speed = 0;
            scrolling = false;
            // Resets the scroll directly, bypassing SetProgress and its 0.001 change threshold.
            progress = 0;
            SetScrollPosition(0);
        }

        public override void UpdateVisibility(bool visible, float opacity)
        {
            base.UpdateVisibility(visible, opacity);

            // Rebuilt on becoming visible so the text picks up the current zoom and colour.
            if (visible)
            {
                CreateMesh(null);
            }
        }

        /// <summary>
        /// Builds the glyph quads from TextGenerator into submesh 1 and nine background quads into
        /// submesh 0. It then recomputes the scroll range and reapplies progress, button visibility
        /// and clipping. The data argument is not read.
        /// </summary>
        protected override void CreateMesh(Hashtable data)
        {
            if (mesh == null)
            {
                mesh = new Mesh();
            }

            var e = IsExpanded ? expandExtents : extents;

            // Text is generated at a scale tied to camera zoom, and positions are divided back by
            // it. The font size requested grows with zoom while the layout size stays fixed. At
            // zoom 1, scale is 2.05 and font size 20 is requested as RoundToInt(41) = 41.
            var scale = 1f;
            if (node.scene.sceneCamera != null)
            {
                scale /= node.scene.sceneCamera.Zoom;
            }

            scale *= 2.05f;

            var settings = new TextGenerationSettings();
            settings.generationExtents = e * scale;

            // Sizes apply only to dynamic fonts; min and max equal the size, so no best-fit
            // resizing occurs.
            if (font != null && font.dynamic)
            {
                var f = IsExpanded ? expandFontSize : fontSize;
                if (customFontSize > 0)
                {
                    f = customFontSize;
                }

                var fs = Mathf.RoundToInt(f * scale);
                settings.fontSize = fs;
                settings.resizeTextMinSize = fs;
                settings.resizeTextMaxSize = fs;

                // Remembers the size actually used so size stepping continues from it.
                customFontSize = f;
            }

            settings.textAnchor = textAnchor;
            settings.alignByGeometry = true;
            settings.scaleFactor = 1;
            settings.color = color;
            settings.font = font;
            settings.pivot = new Vector2(0.5f, 0.5f);
            settings.richText = false;
            settings.lineSpacing = 1.2f;
            settings.fontStyle = FontStyle.Normal;
            settings.resizeTextForBestFit = false;
            settings.updateBounds = false;
            // Lines wrap within the extents and may overflow vertically; the overflow becomes the
            // scroll range.
            settings.horizontalOverflow = HorizontalWrapMode.Wrap;
            settings.verticalOverflow = VerticalWrapMode.Overflow;

            cachedTextGenerator.Populate(text, settings);

            var verts = cachedTextGenerator.verts;

            var rawVertexCount = verts.Count;

            var vh = new VertexHelper();

            var minBound = (float)int.MaxValue;
            var maxBound = -(float)int.MaxValue;
            var add = IsExpanded ? expandDeltaPosition : deltaPosition;

            // Every four generated vertices form one glyph quad. Positions are divided by scale,
            // offset by the padding shift and converted by 0.041 into mesh units. The loop stops
            // four vertices short of the generated count.
            for (var i = 0; i < rawVertexCount - 4; ++i)
            {
                var index = i & 3; // index = i % 4;
                m_TempVerts[index] = verts[i];

                var v = (m_TempVerts[index].position / scale + (Vector3)add) * 0.041f;
                m_TempVerts[index].position = v;

                // Tracks the vertical extent of the text with a 0.001 margin on each side; it
                // feeds the scroll range below.
                if (maxBound < v.y)
                {
                    maxBound = v.y + 0.001f;
                }

                if (minBound > v.y)
                {
                    minBound = v.y - 0.001f;
                }

                if (index == 3)
                {
                    vh.AddUIVertexQuad(m_TempVerts);
                }
            }

            // Glyph vertices end here; the background vertices start at this index.
            var currentVertCount = vh.currentVertCount;

            var t = new List<int>();

            // The background uses the configured colour with the text colour's alpha, so both fade
            // together.
            var c = (Color)backgroundColor;
            c.a = color.a;

            // The background is a 3 × 3 nine-slice around the area grown by 71 per axis. Corner
            // quads are 137 units square and use uv 0..0.5 or 0.5..1; edge and centre quads
            // stretch the uv 0.5 line. Positions are halved because the quads span -s/2 to s/2:
            // size 400 gives s.x 471 and outer edges at ±9.6555.
            var s = IsExpanded ? expandSize : size;
            s.x += 71f;
            s.y += 71f;
            var round = 137f;

            vh.AddVert(new UIVertex() { position = new Vector3(-s.x, -s.y) * 0.041f / 2, uv0 = new Vector2(0f, 0f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, -s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0f, 0.5f), color = (Color32)c });
            // Two triangles per quad, (1,0,2) and (2,0,3), relative to the quad's first vertex.
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, -s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, -s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, -s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x, -s.y) * 0.041f / 2, uv0 = new Vector2(1f, 0f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x, -s.y + round) * 0.041f / 2, uv0 = new Vector2(1f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(-s.x, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x, s.y - round) * 0.041f / 2, uv0 = new Vector2(0f, 0.5f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, -s.y + round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x, -s.y + round) * 0.041f / 2, uv0 = new Vector2(1f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x, s.y - round) * 0.041f / 2, uv0 = new Vector2(1f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(-s.x, s.y - round) * 0.041f / 2, uv0 = new Vector2(0f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x, s.y) * 0.041f / 2, uv0 = new Vector2(0f, 1f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(-s.x + round, s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, s.y - round) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x, s.y - round) * 0.041f / 2, uv0 = new Vector2(1f, 0.5f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x, s.y) * 0.041f / 2, uv0 = new Vector2(1f, 1f), color = (Color32)c });
            vh.AddVert(new UIVertex() { position = new Vector3(s.x - round, s.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1f), color = (Color32)c });
            t.Add(currentVertCount + 1); t.Add(currentVertCount + 0); t.Add(currentVertCount + 2); t.Add(currentVertCount + 2); t.Add(currentVertCount + 0); t.Add(currentVertCount + 3);
            currentVertCount += 4;

            // Without a background the triangles are dropped, but the 36 background vertices stay
            // in the mesh; SetScrollPosition relies on them being last.
            if (!(IsExpanded ? hasExpandBackground : hasBackground))
            {
                t.Clear();
            }

            // FillMesh writes only the glyph triangles, because the background vertices were added
            // without triangles.
            vh.FillMesh(mesh);

            // Glyph triangles move to submesh 1 (font material) and the background triangles go to
            // submesh 0 (default material).
            mesh.subMeshCount = 2;

            var i1 = mesh.GetTriangles(0);
            mesh.SetTriangles(t, 0);
            mesh.SetTriangles(i1, 1);

            if (IsExpanded)
            {
                // The expanded layout is placed by its centre. expandPosition (100,50) with
                // expandSize (400,300) gives (300,200) × 0.041 = (12.3, 8.2), and y is negated to
                // -8.2 so a larger layout y moves down.
                var position = (Vector3)((expandPosition + expandSize / 2f) * 0.041f);
                position.y = -position.y;

                var vertices = mesh.vertices;
                for (int l = 0; l < vertices.Length; l++)
                {
                    vertices[l] += position;
                }
                mesh.vertices = vertices;

                // In expanded mode the collider follows the expanded rectangle.
                if (meshCollider != null)
                {
                    ((BoxCollider)meshCollider).center = new Vector2(position.x, position.y);
                    ((BoxCollider)meshCollider).size = new Vector3(expandSize.x * 0.041f, expandSize.y * 0.041f, 0.01f);
                }
            }
            else
            {
                // The collapsed collider uses the grown background size s, not the plain size used
                // in Reset.
                if (meshCollider != null)
                {
                    ((BoxCollider)meshCollider).center = Vector2.zero;
                    ((BoxCollider)meshCollider).size = new Vector3(s.x * 0.041f, s.y * 0.041f, 0.01f);
                }
            }

            // Materials are built once. Index 0 draws the background and is textured only when
            // rounded corners are on; index 1 draws glyphs with the font's atlas.
            if (materials == null)
            {
                var assetName = ("ui_text_background") + (hasShadow ? "_shadow" : string.Empty);

                materials = new Material[]
                {
                    new Material (Shader.Find ("BookPlayer/Default")) {
                        mainTexture = roundedCorners ?  Resources.Load<Texture2D> ("Textures/" + assetName) : null
                    },
                    new Material (Shader.Find ("BookPlayer/Font")) {
                        mainTexture = font != null ? font.material.mainTexture : null
                    }
                };
            }

            // Captured after the expanded offset, so scrolling keeps that placement.
            initialVertices = mesh.vertices;

            minValue = 0;
            // The scroll range is the text height beyond the visible height. Text 30 units tall
            // with extents.y 172 (7.052 units) gives maxValue 22.948. Text that fits gives 0,
            // which hides the scroll buttons.
            maxValue = Mathf.Max(maxBound - minBound - e.y * 0.041f, 0);
            if (maxValue < 0.001f)
            {
                maxValue = 0;
            }

            // Forced so a rebuild during the fade still repositions the text.
            SetProgress(progress, true);

            UpdateScrollVisibility();
            UpdateClipping();
        }

        /// <summary>
        /// Left empty; the collider is created in Reset instead.
        /// </summary>
        protected override void CreateCollider()
        {

        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The cached layout is invalidated so this rebuild regenerates every glyph.
            cachedTextGenerator.Invalidate();

            // Registers for font texture notifications, undone by UntrackText in OnDisable.
            UI.FontUpdateTracker.TrackText(this);

            CreateMesh(null);

            // A no-op unless the component was left expanded while active.
            IsExpanded = false;

            // Child visibility is also set here directly, since the setter above changes nothing
            // when already collapsed.
            foreach (Node n in node.children)
            {
                n.Visible = !n.data.Get("ui_text_expanded", false) ^ isExpanded;
                if (n.Visible)
                {
                    n.Opacity = 1;
                }
            }

            savedPosition = transform.position;

            UpdateClipping();

            if (materials != null && materials[0] != null)
            {
                // Jumps the fade straight to its target instead of easing.
                clipFadeCurrent = clipFadeTarget;
                materials[1].SetVector("_ClipFade", clipFadeCurrent);
                materials[1].SetFloat("_Angle", -transform.eulerAngles.z);
            }
        }

        protected override void OnDisable()
        {
            UI.FontUpdateTracker.UntrackText(this);
            base.OnDisable();
        }

        /// <summary>
        /// Computes the visible text area in mesh units, maps two opposite corners to viewport
        /// space and passes them to the font material as -1..1 coordinates.
        /// </summary>
        void UpdateClipping()
        {
            if (node == null || node.scene == null || node.scene.sceneCamera == null)
            {
                return;
            }

            var size = (Vector3)(IsExpanded ? expandExtents : extents);
            var delta = (Vector3)(IsExpanded ? expandDeltaPosition : deltaPosition);

            // Expanded text is offset by the same centre position that CreateMesh adds to the
            // vertices, here before the 0.041 conversion.
            if (IsExpanded)
            {
                var position = (Vector3)(expandPosition + expandSize / 2f);
                position.y = -position.y;
                delta += position;
            }

            clipRect.min = (-size / 2f + delta) * 0.041f;
            clipRect.max = (size / 2f + delta) * 0.041f;

            // Corners are offset using lossyScale.x only, without rotation; the negated z rotation
            // goes to the material separately as _Angle.
            var v1 = node.scene.sceneCamera.renderCamera.WorldToViewportPoint(node.transform.position + (Vector3)clipRect.min * node.transform.lossyScale.x);
            var v2 = node.scene.sceneCamera.renderCamera.WorldToViewportPoint(node.transform.position + (Vector3)clipRect.max * node.transform.lossyScale.x);

            // Viewport 0..1 is mapped to -1..1; viewport x 0.25 becomes -0.5.
            var clipRectShader = new Vector4(v1.x * 2 - 1, v1.y * 2 - 1, v2.x * 2 - 1, v2.y * 2 - 1);

            materials[1].SetVector("_TextClipRect", clipRectShader);
            materials[1].SetFloat("_Angle", -node.transform.eulerAngles.z);

            // The cloned material set receives the same values.
            if (materialsClone != null)
            {
                materialsClone[1].SetVector("_TextClipRect", clipRectShader);
                materialsClone[1].SetFloat("_Angle", -node.transform.eulerAngles.z);
            }

            UpdateClippingFade();
        }

        /// <summary>
        /// For each edge the target is 1000 when the clip edge lies at or beyond the text bounds
        /// (within 0.05, or 1 on the right edge), and 15 when text extends past it. Update eases
        /// the material toward these targets.
        /// </summary>
        void UpdateClippingFade()
        {
            clipFadeTarget = new Vector4(
                clipRect.xMin <= textRect.xMin + 0.05f ? 1000 : 15,
                clipRect.yMin <= textRect.yMin + 0.05f ? 1000 : 15,
                clipRect.xMax >= textRect.xMax - 1f ? 1000 : 15,
                clipRect.yMax >= textRect.yMax - 0.05f ? 1000 : 15
            );
        }

        /// <summary>
        /// Moves every glyph vertex up by f from its unscrolled position and records the resulting
        /// text bounds for the fade. The background vertices stay in place, so the background does
        /// not scroll.
        /// </summary>
        void SetScrollPosition(float f)
        {
            var minX = (float)int.MaxValue;
            var minY = (float)int.MaxValue;
            var maxX = -(float)int.MaxValue;
            var maxY = -(float)int.MaxValue;

            var vertices = mesh.vertices;
            // The last 36 vertices are the nine background quads, 9 × 4.
            for (int i = 0; i < vertices.Length - (6 * 6); i++)
            {
                var v = initialVertices[i];
                v.y += f;
                vertices[i] = v;

                if (minX > v.x)
                {
                    minX = v.x;
                }
                if (minY > v.y)
                {
                    minY = v.y;
                }

                if (maxX < v.x)
                {
                    maxX = v.x;
                }
                if (maxY < v.y)
                {
                    maxY = v.y;
                }
            }

            mesh.vertices = vertices;
            mesh.RecalculateBounds();

            textRect.xMin = minX;
            textRect.yMin = minY;
            textRect.xMax = maxX;
            textRect.yMax = maxY;

            UpdateClippingFade();
        }

        /// <summary>
        /// Each scroll button's parent is shown only when there is a scroll range; its panel is
        /// forced visible and opaque.
        /// </summary>
        public void UpdateScrollVisibility()
        {
            if (scrollButton != null)
            {
                scrollButton.transform.parent.gameObject.SetActive(minValue != maxValue);
                if (scrollButton.scrollPanel != null)
                {
                    scrollButton.scrollPanel.node.Visible = true;
                    scrollButton.scrollPanel.node.Opacity = 1;
                }
            }

            if (expandedScrollButton != null)
            {
                expandedScrollButton.transform.parent.gameObject.SetActive(minValue != maxValue);
                if (expandedScrollButton.scrollPanel != null)
                {
                    expandedScrollButton.scrollPanel.node.Visible = true;
                    expandedScrollButton.scrollPanel.node.Opacity = 1;
                }
            }
        }

        public void SetProgress(float value, bool force = false)
        {
            // Applies when forced, or when active and the change exceeds 0.001. Past either end,
            // the scroll position moves a third as far, as a rubber-band effect: progress -0.3
            // scrolls as -0.1 and 1.3 as 1.1. The stored progress keeps the raw value.
            if (force || (isActive && Mathf.Abs(progress - value) > 0.001f))
            {
                progress = value;

                if (value < 0)
                {
                    value = value / 3;
                }
                else if (value > 1)
                {
                    value = (value - 1) / 3 + 1;
                }

                // With maxValue 22.948 and value 0.5, the text shifts up by 11.474 units.
                var position = (maxValue - minValue) * value + minValue;

                SetScrollPosition(position);

                // The buttons receive the compressed value.
                if (scrollButton != null)
                {
                    scrollButton.SetProgress(value);
                }
                if (expandedScrollButton != null)
                {
                    expandedScrollButton.SetProgress(value);
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A drag starts only when there is a scroll range and no fade is running. This also
            // keeps OnDrag from dividing by a zero range.
            if (minValue != maxValue && isActive)
            {
                pressPosition = transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
                pressProgress = progress;
                prevProgress = progress;
                scrolling = true;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (scrolling && node.scene.sceneCamera != null && isActive)
            {
                var e = transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
                var delta = e - pressPosition;

                // Projects the drag onto the node's up axis after undoing the z rotation. At 0°
                // only delta.y counts; at 90° the angle is -π/2 and value = -delta.x.
                var euler = -transform.eulerAngles.z * Mathf.Deg2Rad;
                var value = delta.x * Mathf.Sin(euler) + delta.y * Mathf.Cos(euler);

                // Converts mesh units to progress: dragging 11.474 units over a 22.948 range adds
                // 0.5.
                var progress = value / (maxValue - minValue);

                SetProgress(pressProgress + progress, false);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            scrolling = false;
        }

        /// <summary>
        /// Each frame this refreshes clipping, rebuilds on a scale change, runs inertia and
        /// overscroll easing, and eases the clip fade.
        /// </summary>
        void Update()
        {
            if (!isActive)
            {
                return;
            }

            UpdateClipping();

            // The position key combines this object's position, the camera's position and the zoom
            // in z, so panning or zooming counts as movement.
            var p = transform.position + node.scene.sceneCamera.transform.position;
            p.z += node.scene.sceneCamera.Zoom;
            var s = transform.lossyScale;

            if (p != savedPosition || s != savedScale)
            {
                // A scale change rebuilds the mesh; pure movement only updates clipping.
                if (s != savedScale)
                {
                    CreateMesh(null);
                }
                else
                {
                    UpdateClipping();
                }

                savedPosition = p;
                savedScale = s;
            }

            if (scrolling)
            {
                // While dragging, speed follows the per-frame progress change, smoothed by half
                // each frame.
                speed = Mathf.Lerp(speed, (progress - prevProgress), 0.5f);
                prevProgress = progress;
            }
            else
            {
                // After release, speed decays by 5% each frame.
                speed = speed * 0.95f;

                var value = progress + speed;

                // Overscroll is pulled back by a fraction 10 × deltaTime of the excess, capped at
                // all of it. Progress 1.2 at deltaTime 0.02 moves to 1.2 - 0.2 × 0.2 = 1.16. Speed
                // is damped further while out of range.
                if (value < 0)
                {
                    value += (-value) * Mathf.Clamp01(Time.deltaTime * 10);
                    speed *= 0.9f;
                }
                else if (value > 1)
                {
                    value -= (value - 1) * Mathf.Clamp01(Time.deltaTime * 10);
                    speed *= 0.9f;
                }

                if (value != progress)
                {
                    // Unforced, so changes under 0.001 are ignored.
                    SetProgress(value, false);
                }
                // Snaps tiny speeds to zero so the inertia stops.
                if (Mathf.Abs(speed) < 0.001f)
                {
                    speed = 0;
                }
            }

            if (clipFadeTarget != clipFadeCurrent)
            {
                // Fade values ease toward the target by 25 × deltaTime per frame, capped at 1.
                clipFadeCurrent = Vector4.Lerp(clipFadeCurrent, clipFadeTarget, Mathf.Clamp01(Time.deltaTime * 25));
                materials[1].SetVector("_ClipFade", clipFadeCurrent);
            }
        }
    }
}
