// Engine stand-in: fonts and text layout. No glyphs are rasterised: each character is a quad of a fixed share of the font size, laid out with word wrap and alignment.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Material material { get; set; }
		public bool dynamic { get; set; } = true;
		/// <summary>
		/// Nothing in this stub raises this event. Unity raises it when the texture of a dynamic
		/// font is rebuilt.
		/// </summary>
		public static event Action<Font> textureRebuilt;
		public Font() { name = "Arial"; material = new Material(Shader.Find("UI/Default Font")); }
		public Font(string name) : this() { this.name = name; }
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0, uv1;
		public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255), normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) };
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool alignByGeometry;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize, resizeTextMaxSize;
		public bool updateBounds;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
		public bool generateOutOfBounds;
	}


	public sealed class TextGenerator
	{
		readonly List<UIVertex> vertices = new List<UIVertex>();
		public TextGenerator() { }
		public TextGenerator(int initialCapacity) { }
		public IList<UIVertex> verts { get { return vertices; } }
		public int vertexCount { get { return vertices.Count; } }
		public void Invalidate() { vertices.Clear(); }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			// Only the font size, line spacing, colour, anchor, pivot, extents and horizontal wrap
			// shape the quads. Rich-text tags are laid out as plain characters, best fit, font
			// style and scale factor are ignored, and lines below the extents are not truncated.
			// Unity's generator applies all of these settings.
			Invalidate();
			str = str ?? "";
			float width = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0 ? settings.generationExtents.x : float.PositiveInfinity;
			var lines = TextLayout.Lines(str, settings.fontSize, width);
			float lineHeight = TextLayout.LineHeight(settings.fontSize, settings.lineSpacing);
			var ext = settings.generationExtents;
			float left = -settings.pivot.x * ext.x, bottom = -settings.pivot.y * ext.y, top = bottom + ext.y;
			int anchor = (int)settings.textAnchor;
			int hAlign = anchor % 3, vAlign = anchor / 3;
			float blockHeight = lines.Count * lineHeight;
			float startY = vAlign == 0 ? top : vAlign == 1 ? (top + bottom) / 2 + blockHeight / 2 : bottom + blockHeight;
			Color32 color = settings.color;
			for (int li = 0; li < lines.Count; li++)
			{
				string line = lines[li];
				float lw = TextLayout.Width(line, settings.fontSize);
				float x = hAlign == 0 ? left : hAlign == 1 ? left + ext.x / 2 - lw / 2 : left + ext.x - lw;
				float yTop = startY - li * lineHeight;
				foreach (char ch in line)
				{
					float adv = TextLayout.Advance(ch, settings.fontSize);
					Quad(x, yTop, char.IsWhiteSpace(ch) ? 0 : adv, char.IsWhiteSpace(ch) ? 0 : settings.fontSize, color);
					x += adv;
				}
				// As the engine's generator of this era does, the line break (and the end of the text) gets an empty quad too.
				Quad(x, yTop, 0, 0, color);
			}
			return true;
		}
		void Quad(float x, float yTop, float w, float h, Color32 c)
		{
			AddVert(new Vector3(x, yTop), new Vector2(0, 1), c);
			AddVert(new Vector3(x + w, yTop), new Vector2(1, 1), c);
			AddVert(new Vector3(x + w, yTop - h), new Vector2(1, 0), c);
			AddVert(new Vector3(x, yTop - h), new Vector2(0, 0), c);
		}
		void AddVert(Vector3 p, Vector2 uv, Color32 c) { var v = UIVertex.simpleVert; v.position = p; v.uv0 = uv; v.color = c; vertices.Add(v); }
	}

	// The one layout rule of the stand-in, shared by TextGenerator and UI Text.
	public static class TextLayout
	{
		public const float LineFactor = 1.15f;
		public static float Advance(char c, int size) { return c == ' ' ? size * 0.3f : char.IsUpper(c) ? size * 0.62f : size * 0.5f; }
		public static float Width(string line, int size) { float w = 0; foreach (var c in line) w += Advance(c, size); return w; }
		public static float LineHeight(int size, float spacing) { return size * LineFactor * (spacing == 0 ? 1 : spacing); }

		// Splits on new lines, then wraps words so that no line is wider than maxWidth (a word longer than that stands alone).
		public static List<string> Lines(string text, int size, float maxWidth)
		{
			var result = new List<string>();
			if (string.IsNullOrEmpty(text)) return result;
			foreach (var para in text.Replace("\r", "").Split('\n'))
			{
				if (float.IsInfinity(maxWidth)) { result.Add(para); continue; }
				string line = "";
				foreach (var word in para.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && Width(candidate, size) > maxWidth) { result.Add(line); line = word; }
					else line = candidate;
				}
				result.Add(line);
			}
			return result;
		}
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1;
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
		public FontStyle fontStyle { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
