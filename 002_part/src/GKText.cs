/*
 * Builds a text mesh for this GameObject from either a bitmap font described by GKDataFont or a
 * Unity Font, in edit mode as well as play mode. Setting text or enabling the component raises
 * update flags and queues a commit. UpdateMesh then either lays out bitmap glyph quads itself or,
 * when ttfFont is set, hands layout to a cached TextGenerator in UpdateTTFMesh. Both paths scale
 * layout units by 0.01 into local space. Both can add a shadow copy and eight outline copies of
 * the glyphs, ordered so the main glyph is drawn after them. Results go into a Mesh on a
 * MeshFilter with materials on a MeshRenderer, and either component is added when missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class GKText : GKBase {
	[HideInInspector] public GKDataFont font;
	[HideInInspector] public TextAlignment align;

	/// <summary>
	/// Places the text block relative to the object's origin. The bitmap path turns it into
	/// origin_pos; the TTF path turns it into a generator anchor plus a width-based shift.
	/// </summary>
	[HideInInspector] public TextAnchor anchore = TextAnchor.MiddleCenter;
	/// <summary>
	/// Multiplier on the bitmap font's own line height; the TTF path passes it as lineSpacing.
	/// </summary>
	[HideInInspector] public float lineHeight = 1.0f;
	[HideInInspector] public float charSpacing = 1.0f;
	/// <summary>
	/// Wrap width in local units, where zero or less disables wrapping. The TTF path multiplies it
	/// by 100 to reach generator units, the inverse of the 0.01 scale.
	/// </summary>
	[HideInInspector] public float maxWidth;
	/// <summary>
	/// topColor goes on the upper two vertices of each glyph quad and bottomColor on the lower two,
	/// giving a vertical gradient.
	/// </summary>
	[HideInInspector] public Color topColor = Color.white;
	[HideInInspector] public Color bottomColor = Color.white;
	[HideInInspector] public bool shadow;
	/// <summary>
	/// Given in font units; it is scaled by 0.01 and its y is negated, so the default (1, 1) moves
	/// the shadow right and down.
	/// </summary>
	[HideInInspector] public Vector3 shadowBias = new Vector3(1, 1, 0);
	[HideInInspector] public bool outline;
	[HideInInspector] public float outlineWidth = 1.0f;
	[HideInInspector] public Color shadowColor = Color.black;
	[HideInInspector] public Color outlineColor = Color.black;
	[HideInInspector] public string _text;
	/// <summary>
	/// Only applied when ttfFont is dynamic, floored and capped at 1000.
	/// </summary>
	public float fontSize = 64;
	/// <summary>
	/// When non-null, UpdateMesh uses the TextGenerator path and ignores font.
	/// </summary>
	public Font ttfFont;
	TextGenerator _textCache;

	public TextGenerator cachedTextGenerator {
		get {
			// Created once, sized from the text length at first access, then reused for later
			// texts.
			return _textCache ?? (_textCache = (_text != null && _text.Length != 0 ? new TextGenerator(_text.Length) : new TextGenerator()));
		}
	}

	public string text {
		get {
			return this._text;
		}

		set {
			// Assigning an equal string does nothing. The Text flag is added and a commit queued
			// only when no flags are pending; otherwise the change rides on the commit that is
			// already pending.
			if (this._text != value) {
				this._text = value;
				if (this.updateflags == UpdateFlags.None) {
					this.updateflags |= UpdateFlags.Text;
					QueueCommit();
				}
			}
		}
	}

	protected void OnEnable() {
		// Invalidate forces the reused generator to rebuild instead of returning results cached
		// before the component was disabled.
		if (_textCache != null) {
			cachedTextGenerator.Invalidate();
		}
		this.updateflags |= UpdateFlags.Vertex;
		QueueCommit();
	}

	/// <summary>
	/// Every point counts as opaque, whatever the coordinates.
	/// </summary>
	public override bool PointOpaque(float c, float r) {
		return true;
	}

	/// <summary>
	/// Lays out a bitmap font in two passes: the first measures widths and decides line breaks, the
	/// second writes quads using those widths and breaks.
	/// </summary>
	public override void UpdateMesh() {
		if (ttfFont != null) {
			UpdateTTFMesh();
			return;
		}
		// Clearing instead of returning keeps stale glyphs from staying visible after the text is
		// emptied or the font removed.
		if (this.font == null || _text == null || _text.Length == 0) {
			if (this.mesh != null) {
				this.mesh.Clear();
			}
			return;
		}
		// Init ascii table for quick lookup if is ascii font
		if (this.font.isAscii) {
			if (this.font.ascii == null) {
				this.font.ascii = new GKDataCharInfo[256];
				foreach (GKDataCharInfo ci in this.font.chars) {
					this.font.ascii[ci.id] = ci;
				}
			}
		} else if (this.font.id2char == null) {
			this.font.id2char = new Hashtable();
			foreach (GKDataCharInfo ci in this.font.chars) {
				this.font.id2char[ci.id] = ci;
			}
		}
		// Converts font pixel units to local units, so an xAdvance of 20 becomes 0.2.
		var size = 0.01f;
		GKDataCharInfo[] char_infos = new GKDataCharInfo[_text.Length];
		var materials_count = 0;
		// Counts characters per font page; materials_count becomes the number of distinct pages
		// actually used.
		var char_count = new int[this.font.pages.Length];
		// lines_end marks the character at which a line ends. lines_w holds each line's width and
		// has one extra slot for the final line.
		var lines_end = new bool[this.text.Length];
		float[] widths = new float[_text.Length];
		float[] lines_w = new float[_text.Length + 1];
		var lines_count = 0;
		var glyph_count = 0;
		var total_w = 0.0f;
		float max_line_w = 0.0f;
		// Starts at one line's height; each break below adds another, so it ends as the total
		// block height.
		var lines_h = this.font.lineHeight * lineHeight * size;
		// Index of the latest space on the current line, its x position, and its advance. A wrap
		// breaks there; -1 means none, and a space at index 0 never qualifies.
		var last_space = -1;
		var last_space_x = 0.0f;
		var last_space_w = 0.0f;

		// Calculate the renderer size and create quads for each char
		for (var i = 0; i < _text.Length; ++i) {
			var id = (int)_text[i];
			var char_info = this.font.isAscii ? this.font.ascii[id] : (GKDataCharInfo)this.font.id2char[id];

			char_infos[i] = char_info;
			var char_w = 0.0f;

			if (char_info != null) {
				if (char_count[char_info.page]++ == 0) {
					materials_count++;
				}
				char_w = char_info.xAdvance * charSpacing * size;

				// Wrapping is decided only when the next space or the end of text is reached, and
				// the break goes at the earlier space. Example: "aa bb cc" with 0.2 per char and
				// maxWidth 0.9. At index 5 total_w is 1.0, so the line breaks at index 2 with
				// width 0.4, and 0.4 is carried for "bb".
				if (id == ' ') {
					last_space_w = char_w;
					if (maxWidth > 0 && total_w >= maxWidth && last_space > 0) {
						lines_h += this.font.lineHeight * lineHeight * size;
						if (max_line_w < last_space_x) { max_line_w = last_space_x; }
						lines_end[last_space] = true;
						lines_w[lines_count++] = last_space_x;
						last_space = -1;
						// Leaves only the width of the text after the break space, which starts
						// the new line.
						total_w = total_w - last_space_x - char_w;
					}
					last_space = i;
					last_space_x = total_w;
				} else {
					glyph_count++;
				}
			}

			// A newline always ends the line at its own index, with the width measured before it.
			if (_text[i] == '\n') {
				lines_h += this.font.lineHeight * lineHeight * size;
				if (max_line_w < total_w) { max_line_w = total_w; }
				lines_end[i] = true;
				last_space = -1;
				lines_w[lines_count++] = total_w; total_w = 0;
			}

			total_w += char_w;
			widths[i] = char_w;
		}
		// The same wrap rule as for spaces, applied once more so the last word can still push a
		// break at the final space.
		if (maxWidth > 0 && total_w >= maxWidth && last_space > 0) {
			lines_h += this.font.lineHeight * lineHeight * size;
			if (max_line_w < last_space_x) { max_line_w = last_space_x; }
			lines_end[last_space] = true;
			lines_w[lines_count++] = last_space_x;
			last_space = -1;
			total_w = total_w - last_space_x - last_space_w;
		}
		if (max_line_w < total_w) { max_line_w = total_w; }
		lines_w[lines_count++] = total_w;

		// No visiable chars
		if (glyph_count == 0) {
			if (this.mesh != null) {
				this.mesh.Clear();
			}
			return;
		}

		Material[] materials = new Material[materials_count];
		int[] material_idx = new int[font.pages.Length];

		// Compacts used pages into consecutive material slots, in page order. Reusing char_count
		// in place is sound because j never exceeds i.
		for (int i = 0, j = 0; i < font.pages.Length; ++i) {
			if (char_count[i] > 0) {
				materials[j] = font.pages[i].material;
				material_idx[i] = j;
				char_count[j] = char_count[i];
				j++;
			}
		}

		// Allocate vertex buffer
		Vector3[] v = new Vector3[glyph_count * 4 + (shadow ? (glyph_count * 4) : 0) + (outline ? (glyph_count * 4 * 8) : 0)];
		Vector2[] uv = new Vector2[v.Length];
		Color[] c = new Color[v.Length];
		int[][] t = new int[materials_count][];
		int[] tc = new int[materials_count];

		for (int i = 0; i < materials_count; ++i) {
			t[i] = new int[char_count[i] * (6 + (shadow ? 6 : 0) + (outline ? 6 * 8 : 0))];
		}

		// Align pivot, ensure (0, 0) is the top left corner
		Vector3 origin_pos = new Vector3(-max_line_w / 2, lines_h / 2);
		switch (anchore) {
			case TextAnchor.UpperLeft:
				origin_pos = Vector3.zero;
				break;
			case TextAnchor.UpperCenter:
				origin_pos.y = 0;
				break;
			case TextAnchor.UpperRight:
				origin_pos = new Vector3(-max_line_w, 0);
				break;
			case TextAnchor.MiddleLeft:
				origin_pos.x = 0;
				break;
			case TextAnchor.MiddleCenter:
				break;
			case TextAnchor.MiddleRight:
				origin_pos.x = -max_line_w;
				break;
			case TextAnchor.LowerLeft:
				origin_pos = new Vector3(0, lines_h);
				break;
			case TextAnchor.LowerCenter:
				origin_pos.y = lines_h;
				break;
			case TextAnchor.LowerRight:
				origin_pos = new Vector3(-max_line_w, lines_h);
				break;
		}

		float shadow_bias_x = 0;
		float shadow_bias_y = 0;
		// Straight outline neighbours move by outlineWidth*size. Each component of a diagonal move
		// is sqrt(w²/2), so the diagonal distance matches. Example: width 1 gives 0.01 straight
		// and about 0.00707 per axis diagonally.
		if (outline) {
			shadow_bias_x = Mathf.Sqrt(outlineWidth * size * outlineWidth * size / 2.0f);
			shadow_bias_y = outlineWidth * size;
		}

		// Generate quads
		Vector3 pos = origin_pos;
		int vi = 0;
		int li = 0;

		// Right alignment shifts each line by the gap to the widest line, and Center shifts it by
		// half that gap.
		switch (align) {
			case TextAlignment.Right:
				pos.x += max_line_w - lines_w[li];
				break;
			case TextAlignment.Center:
				pos.x += (max_line_w - lines_w[li]) / 2;
				break;
		}

		for (var i = 0; i < _text.Length; ++i) {
			// At a recorded break, x returns to the origin, y drops one line, and the next line's
			// alignment offset is applied.
			if (lines_end[i]) {
				pos.x = origin_pos.x;
				pos.y -= this.font.lineHeight * lineHeight * size;
				++li;
				switch (align) {
					case TextAlignment.Right:
						pos.x += max_line_w - lines_w[li];
						break;
					case TextAlignment.Center:
						pos.x += (max_line_w - lines_w[li]) / 2;
						break;
				}

				// A space that caused a wrap is not drawn, so the new line does not begin with it.
				if (_text[i] == ' ') {
					continue;
				}
				for (; i < _text.Length && _text[i] == ' '; ++i) ;
				if (i == _text.Length) {
					break;
				}
			}

			var char_info = char_infos[i];
			if (char_info == null) {
				continue;
			}
			// Spaces only advance x and get no quad, matching glyph_count, which excludes them.
			if (char_info.id == ' ') {
				pos.x += widths[i];
				continue;
			}

			// Maps the glyph's font page to its compacted material slot and that slot's write
			// position in its triangle list.
			var font_page = material_idx[char_info.page];
			var char_index = tc[font_page];
			int[] t2 = t[font_page];

			int vi2 = vi;

			// Vertex UVs
			uv[vi + 0] = char_info.uv0;
			uv[vi + 1] = char_info.uv1;
			uv[vi + 2] = char_info.uv2;
			uv[vi + 3] = char_info.uv3;

			// Vertex
			var trim_pos = pos + size * new Vector3(char_info.xOffset, char_info.yOffset);
			// Corners in order: top-left, top-right, bottom-left, bottom-right. yOffset is applied
			// as given, and height extends downward from it.
			var trim_pos_r = pos + size * new Vector3(char_info.width + char_info.xOffset, char_info.yOffset);
			var trim_pos_u = pos + size * new Vector3(char_info.xOffset, -char_info.height + char_info.yOffset);
			var trim_pos_ru = pos + size * new Vector3(char_info.width + char_info.xOffset, -char_info.height + char_info.yOffset);

			v[vi + 0] = trim_pos;
			v[vi + 1] = trim_pos_r;
			v[vi + 2] = trim_pos_u;
			v[vi + 3] = trim_pos_ru;

			// Vertex color
			c[vi + 0] = topColor;
			c[vi + 1] = topColor;
			c[vi + 2] = bottomColor;
			c[vi + 3] = bottomColor;
			vi += 4;

			// Shadow
			if (shadow) {
				Vector3 shadow_offset = shadowBias * size;
				shadow_offset.y = -shadow_offset.y;

				// Vertex UVs
				uv[vi + 0] = char_info.uv0;
				uv[vi + 1] = char_info.uv1;
				uv[vi + 2] = char_info.uv2;
				uv[vi + 3] = char_info.uv3;

				// Vertex
				v[vi + 0] = v[vi2 + 0] + shadow_offset;
				v[vi + 1] = v[vi2 + 1] + shadow_offset;
				v[vi + 2] = v[vi2 + 2] + shadow_offset;
				v[vi + 3] = v[vi2 + 3] + shadow_offset;

				// Vertex color
				c[vi + 0] = shadowColor;
				c[vi + 1] = shadowColor;
				c[vi + 2] = shadowColor;
				c[vi + 3] = shadowColor;

				t2[char_index++] = vi + 0;
				t2[char_index++] = vi + 1;
				t2[char_index++] = vi + 2;
				t2[char_index++] = vi + 1;
				t2[char_index++] = vi + 3;
				t2[char_index++] = vi + 2;
				vi += 4;
			}

			// Outline
			if (outline) {
				for (var u = -1; u <= 1; ++u) {
					for (var v2 = -1; v2 <= 1; ++v2) {
						if (u == 0 && v2 == 0) {
							continue;
						}

						// The loops visit the eight neighbours of the glyph, skipping the centre,
						// and pick the straight or diagonal offset computed above.
						Vector3 shadow_offset = (u == 0 || v2 == 0) ? new Vector3(u * shadow_bias_y, v2 * shadow_bias_y) : new Vector3(u * shadow_bias_x, v2 * shadow_bias_x);

						// Vertex UVs
						uv[vi + 0] = char_info.uv0;
						uv[vi + 1] = char_info.uv1;
						uv[vi + 2] = char_info.uv2;
						uv[vi + 3] = char_info.uv3;

						// Vertex
						v[vi + 0] = v[vi2 + 0] + shadow_offset;
						v[vi + 1] = v[vi2 + 1] + shadow_offset;
						v[vi + 2] = v[vi2 + 2] + shadow_offset;
						v[vi + 3] = v[vi2 + 3] + shadow_offset;

						// Vertex color
						c[vi + 0] = outlineColor;
						c[vi + 1] = outlineColor;
						c[vi + 2] = outlineColor;
						c[vi + 3] = outlineColor;

						t2[char_index++] = vi + 0;
						t2[char_index++] = vi + 1;
						t2[char_index++] = vi + 2;
						t2[char_index++] = vi + 1;
						t2[char_index++] = vi + 3;
						t2[char_index++] = vi + 2;
						vi += 4;
					}
				}
			}

			// Main glyph triangles are written after its shadow and outline triangles in the same
			// list, so they draw last and sit on top.
			t2[char_index++] = vi2 + 0;
			t2[char_index++] = vi2 + 1;
			t2[char_index++] = vi2 + 2;
			t2[char_index++] = vi2 + 1;
			t2[char_index++] = vi2 + 3;
			t2[char_index++] = vi2 + 2;
			tc[font_page] = char_index;

			pos.x += widths[i];
		}

		// The mesh is created once and attached through a MeshFilter, which is added when the
		// object has none.
		if (this.mesh == null) {
			this.mesh = new Mesh();
			var mf = base.gameObject.GetComponent<MeshFilter>();
			if (mf == null) { mf = base.gameObject.AddComponent<MeshFilter>(); }
			mf.mesh = this.mesh;
		}
		// Clearing first drops the old triangles, so assigning a smaller vertex array does not
		// leave indices pointing past its end.
		this.mesh.Clear();
		this.mesh.vertices = v;
		this.mesh.uv = uv;
		this.mesh.colors = c;
		this.colors = c;
		_colors = null;
		this.mesh.subMeshCount = materials_count + (this.shadow ? materials_count : 0) + (this.outline ? materials_count * 8 : 0);
		// Submesh i uses materials[i], both in compacted page order.
		for (var i = 0; i < materials_count; ++i) {
			this.mesh.SetTriangles(t[i], i);
		}
		if (this._renderer == null) {
			this._renderer = base.gameObject.GetComponent<MeshRenderer>();
		}
		if (this._renderer == null) {
			this._renderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		this._renderer.sharedMaterials = materials;
	}

	/// <summary>
	/// Returns the anchor as a normalised pivot, with (0, 0) at lower-left and (1, 1) at
	/// upper-right; any other value gives zero.
	/// </summary>
	public static Vector2 GetTextAnchorPivot(TextAnchor anchor) {
		switch (anchor) {
			case TextAnchor.LowerLeft:
				return new Vector2(0, 0);
			case TextAnchor.LowerCenter:
				return new Vector2(0.5f, 0);
			case TextAnchor.LowerRight:
				return new Vector2(1, 0);
			case TextAnchor.MiddleLeft:
				return new Vector2(0, 0.5f);
			case TextAnchor.MiddleCenter:
				return new Vector2(0.5f, 0.5f);
			case TextAnchor.MiddleRight:
				return new Vector2(1, 0.5f);
			case TextAnchor.UpperLeft:
				return new Vector2(0, 1);
			case TextAnchor.UpperCenter:
				return new Vector2(0.5f, 1);
			case TextAnchor.UpperRight:
				return new Vector2(1, 1);
			default:
				return Vector2.zero;
		}
	}

	/// <summary>
	/// Padding added to the generation extents so a zero maxWidth still yields a non-zero
	/// rectangle.
	/// </summary>
	static float kEpsilon = 0.0001f;
	/// <summary>
	/// Lays out text with Unity's TextGenerator and copies its quads into the mesh, in generator
	/// units scaled by 0.01.
	/// </summary>
	void UpdateTTFMesh() {
		var settings = new TextGenerationSettings();
		// Zero height together with vertical overflow lets text extend freely downward.
		var rectSize = new Vector2(maxWidth * 100, 0);
		settings.generationExtents = rectSize + Vector2.one * kEpsilon;
		if (ttfFont != null && ttfFont.dynamic) {
			settings.fontSize = Mathf.Min(Mathf.FloorToInt(fontSize), 1000);
			settings.resizeTextMinSize = Mathf.Min(Mathf.FloorToInt(fontSize), 1000);
			settings.resizeTextMaxSize = Mathf.Min(Mathf.FloorToInt(fontSize), 1000);
		}

		// Set pivot
		TextAnchor setPivot = anchore;
		float setOffsetRate = 0;

		if (align == TextAlignment.Left) {
			switch(anchore) {
				case TextAnchor.LowerCenter:
					setOffsetRate = -0.5f;
					setPivot = TextAnchor.LowerLeft;
					break;
				case TextAnchor.LowerRight:
					setOffsetRate = -1;
					setPivot = TextAnchor.LowerLeft;
					break;
				case TextAnchor.MiddleCenter:
					setOffsetRate = -0.5f;
					setPivot = TextAnchor.MiddleLeft;
					break;
				case TextAnchor.MiddleRight:
					setOffsetRate = -1;
					setPivot = TextAnchor.MiddleLeft;
					break;
				case TextAnchor.UpperCenter:
					setOffsetRate = -0.5f;
					setPivot = TextAnchor.UpperLeft;
					break;
				case TextAnchor.UpperRight:
					setOffsetRate = -1;
					setPivot = TextAnchor.UpperLeft;
					break;
			}
		} else if (align == TextAlignment.Center) {
			switch (anchore) {
				case TextAnchor.LowerLeft:
					setOffsetRate = 0.5f;
					setPivot = TextAnchor.LowerCenter;
					break;
				case TextAnchor.LowerRight:
					setOffsetRate = -0.5f;
					setPivot = TextAnchor.LowerCenter;
					break;
				case TextAnchor.MiddleLeft:
					setOffsetRate = 0.5f;
					setPivot = TextAnchor.MiddleCenter;
					break;
				case TextAnchor.MiddleRight:
					setOffsetRate = -0.5f;
					setPivot = TextAnchor.MiddleCenter;
					break;
				case TextAnchor.UpperLeft:
					setOffsetRate = 0.5f;
					setPivot = TextAnchor.UpperCenter;
					break;
				case TextAnchor.UpperRight:
					setOffsetRate = -0.5f;
					setPivot = TextAnchor.UpperCenter;
					break;
			}
		} else if (align == TextAlignment.Right) {
			switch (anchore) {
				case TextAnchor.LowerLeft:
					setOffsetRate = 1;
					setPivot = TextAnchor.LowerRight;
					break;
				case TextAnchor.LowerCenter:
					setOffsetRate = 0.5f;
					setPivot = TextAnchor.LowerRight;
					break;
				case TextAnchor.MiddleLeft:
					setOffsetRate = 1;
					setPivot = TextAnchor.MiddleRight;
					break;
				case TextAnchor.MiddleCenter:
					setOffsetRate = 0.5f;
					setPivot = TextAnchor.MiddleRight;
					break;
				case TextAnchor.UpperLeft:
					setOffsetRate = 1;
					setPivot = TextAnchor.UpperRight;
					break;
				case TextAnchor.UpperCenter:
					setOffsetRate = 0.5f;
					setPivot = TextAnchor.UpperRight;
					break;
			}
		}

		settings.textAnchor = setPivot;
		settings.color = topColor;
		settings.font = ttfFont;
		settings.richText = false;
		settings.lineSpacing = lineHeight;
		settings.updateBounds = false;
		// Wrapping is enabled only when maxWidth is positive.
		settings.horizontalOverflow = maxWidth <= 0 ? HorizontalWrapMode.Overflow : HorizontalWrapMode.Wrap;
		settings.verticalOverflow = VerticalWrapMode.Overflow;
		settings.generateOutOfBounds = true;
		settings.pivot = Vector3.zero;
		cachedTextGenerator.Populate(_text, settings);

		// Measures the horizontal span of the generated vertices to get the rendered width used
		// for the pivot shift.
		float minX = int.MaxValue;
		float maxX = int.MinValue;
		for (var i = 0; i < cachedTextGenerator.vertexCount; ++i) {
			float vx = cachedTextGenerator.verts[i].position.x;
			if (minX > vx) {
				minX = vx;
			} else if (maxX < vx) {
				maxX = vx;
			}
		}
		var renderWidth = maxX - minX;
		var trimOffsetX = new Vector3(renderWidth * setOffsetRate, 0);
		// With wrapping, centred or right-aligned lines are placed within the maxWidth*100
		// rectangle. The rectangle's half or full width is subtracted to bring them back to the
		// pivot.
		if (align != TextAlignment.Left && maxWidth > 0) {
			trimOffsetX.x -= maxWidth * (align == TextAlignment.Center ? 0.5f : 1) * 100;
		}

		var vertCount = cachedTextGenerator.vertexCount;
		IList<UIVertex> vertList = cachedTextGenerator.verts;
		// Vertex blocks are laid out in order: shadow, then the eight outline copies, then the
		// main text, each vertCount long.
		Vector3[] v = new Vector3[vertCount + (shadow ? vertCount : 0) + (outline ? vertCount * 8 : 0)];
		Vector2[] uv = new Vector2[v.Length];
		Color[] c = new Color[v.Length];
		// Six indices for each quad of four vertices.
		int[] triangles = new int[6 * v.Length / 4];

		var size = 0.01f;
		var vi = 0;
		int i2, u, v2;

		if (shadow) {
			Vector3 shadowOffset = shadowBias * size;
			shadowOffset.y = -shadowOffset.y;
			
			for (i2 = 0; i2 < vertCount; ++i2) {
				// The offset is added after the 0.01 scaling because shadowBias is already
				// converted to local units.
				v[vi + i2] = (vertList[i2].position + trimOffsetX) * size + shadowOffset;
				uv[vi + i2] = vertList[i2].uv0;
				c[vi + i2] = shadowColor;
			}
			vi += vertCount;
		}
		
		if (outline) {
			float shadow_bias_x = 0;
			float shadow_bias_y = 0;
			if (outline) {
				shadow_bias_x = Mathf.Sqrt(outlineWidth * size * outlineWidth * size / 2.0f);
				shadow_bias_y = outlineWidth * size;
			}

			for (u = -1; u <= 1; ++u) {
				for (v2 = -1; v2 <= 1; ++v2) {
					if (u == 0 && v2 == 0) {
						continue;
					}

					Vector3 shadowOffset = (u == 0 || v2 == 0) ? new Vector3(u * shadow_bias_y, v2 * shadow_bias_y) : new Vector3(u * shadow_bias_x, v2 * shadow_bias_x);

					for (i2 = 0; i2 < vertCount; ++i2) {
						v[vi + i2] = (vertList[i2].position + trimOffsetX) * size + shadowOffset;
						uv[vi + i2] = vertList[i2].uv0;
						c[vi + i2] = outlineColor;
					}
					vi += vertCount;
				}
			}
		}

		// Generator quads list their top vertices first, so the first two of every four get
		// topColor.
		for (i2 = 0; i2 < vertCount; ++i2) {
			v[vi + i2] = (vertList[i2].position + trimOffsetX) * size;
			uv[vi + i2] = vertList[i2].uv0;
			c[vi + i2] = (i2 % 4 < 2) ? topColor : bottomColor;
		}

		var start_idx = 0;
		int tc = 0, ui, vj, off;
		MeshFilter mf;
		// Triangles follow the same block order as the vertices, so shadow and outline are drawn
		// before the main text in one triangle list.
		if (shadow) {
			for (off = start_idx; off < start_idx + vertCount; off += 4) {
				triangles[tc++] = off;
				triangles[tc++] = off + 1;
				triangles[tc++] = off + 2;
				triangles[tc++] = off;
				triangles[tc++] = off + 2;
				triangles[tc++] = off + 3;
			}
			start_idx += vertCount;
		}
		if (outline) {
			for (ui = -1; ui <= 1; ++ui) {
				for (vj = -1; vj <= 1; vj++) {
					if (ui == 0 && vj == 0) {
						continue;
					}
					for (off = start_idx; off < start_idx + vertCount; off += 4) {
						triangles[tc++] = off;
						triangles[tc++] = off + 1;
						triangles[tc++] = off + 2;
						triangles[tc++] = off;
						triangles[tc++] = off + 2;
						triangles[tc++] = off + 3;
					}
					start_idx += vertCount;
				}
			}
		}
		for (off = start_idx; off < start_idx + vertCount; off += 4) {
			triangles[tc++] = off;
			triangles[tc++] = off + 1;
			triangles[tc++] = off + 2;
			triangles[tc++] = off;
			triangles[tc++] = off + 2;
			triangles[tc++] = off + 3;
		}

		// The mesh is reused if present; it is created and attached through a MeshFilter only when
		// missing.
		if (this.mesh == null) {
			this.mesh = new Mesh();
			mf = base.gameObject.GetComponent<MeshFilter>();
			if (mf == null) { mf = base.gameObject.AddComponent<MeshFilter>(); }
			mf.mesh = this.mesh;
		}
		this.mesh.Clear();
		this.mesh.vertices = v;
		this.mesh.uv = uv;
		this.mesh.colors = c;
		this.colors = c;
		_colors = null;
		this.mesh.triangles = triangles;
		if (this._renderer == null) {
			this._renderer = base.gameObject.GetComponent<MeshRenderer>();
		}
		if (this._renderer == null) {
			this._renderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		// This mesh has a single triangle list, so any longer material array, such as one left by
		// the bitmap path, is replaced with the font's one material.
		if (this._renderer.sharedMaterials != null && this._renderer.sharedMaterials.Length > 1) {
			this._renderer.sharedMaterials = new Material[] { ttfFont.material };
		} else {
			this._renderer.sharedMaterial = ttfFont.material;
		}
	}
}
