// Engine stand-in: the UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text) and VertexHelper. They keep their values and take raycasts; nothing is drawn, so no mesh is built for them.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;
		static Texture2D s_WhiteTexture;
		public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); } }
		protected static Texture2D s_WhiteTexture2D { get { return s_WhiteTexture ?? (s_WhiteTexture = Texture2D.whiteTexture); } }

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return Canvas.Nearest(transform); } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
		public virtual Texture mainTexture { get { return s_WhiteTexture2D; } }

		// Layouts are rebuilt every frame and no mesh is drawn, so marking dirty has nothing to schedule.
		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }

		// The mesh of the graphic: by default its rectangle in its colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			var r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		/// <summary>
		/// The rectangle is returned unchanged. Unity snaps it to whole pixels when the canvas is
		/// pixel perfect and not in world space.
		/// </summary>
		public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

		// The raycast filters from here up to the canvas may refuse the point: a CanvasGroup that does not block raycasts
		// (unless a nearer group ignores its parents), a mask the point is outside of. A canvas that overrides sorting ends the walk.
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled) return false;
			bool ignoreParentGroups = false;
			for (var t = transform; t != null; t = t.parent)
			{
				bool last = false;
				foreach (var c in t.GetComponents<Component>())
				{
					if (c is Canvas canvasHere && canvasHere.isActiveAndEnabled && canvasHere.overrideSorting) last = true;
					if (!(c is ICanvasRaycastFilter filter) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
					if (c is CanvasGroup group)
					{
						if (ignoreParentGroups) continue;
						if (group.ignoreParentGroups) ignoreParentGroups = true;
					}
					if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
				}
				if (last) break;
			}
			return true;
		}
	}

	/// <summary>
	/// This class adds nothing to Graphic: there is no maskable property, no stencil masking and no
	/// RectMask2D clipping, all of which Unity's MaskableGraphic has.
	/// </summary>
	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Sprite m_Sprite;
		[NonSerialized] Sprite m_OverrideSprite;
		[SerializeField] float m_FillAmount = 1;

		protected Image() { }

		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
		// Sprite pixels per canvas unit.
		public float pixelsPerUnit
		{
			get
			{
				var c = canvas;
				return (overrideSprite != null ? overrideSprite.pixelsPerUnit : 100) / (c != null ? c.referencePixelsPerUnit : 100);
			}
		}
		public override Texture mainTexture
		{
			get
			{
				if (overrideSprite != null) return overrideSprite.texture;
				return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture2D;
			}
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0; } }
		public virtual float preferredWidth { get { return overrideSprite == null ? 0 : overrideSprite.rect.size.x / pixelsPerUnit; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float preferredHeight { get { return overrideSprite == null ? 0 : overrideSprite.rect.size.y / pixelsPerUnit; } }
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0, 0, 1, 1);

		protected RawImage() { }

		public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
		public Rect uvRect { get { return m_UVRect; } set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); } }
		public override Texture mainTexture
		{
			get
			{
				if (m_Texture != null) return m_Texture;
				return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture2D;
			}
		}
	}

	// Its preferred size comes from the stand-in's text layout (TextLayout), in canvas units.
	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Font m_Font;
		[SerializeField] string m_Text = "";
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] float m_LineSpacing = 1;
		[SerializeField] bool m_RichText = true;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
		[SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MinSize = 10;
		[SerializeField] int m_MaxSize = 40;

		protected Text() { }

		public virtual string text { get { return m_Text; } set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } }
		public Font font { get { return m_Font; } set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
		public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
		public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
		public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
		public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
		public override Texture mainTexture { get { return font != null && font.material != null && font.material.mainTexture != null ? font.material.mainTexture : base.mainTexture; } }

		// The text as laid out: rich text tags take no room.
		string Shown { get { return m_RichText ? Regex.Replace(m_Text, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : m_Text; } }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0; } }
		public virtual float preferredWidth
		{
			get { float w = 0; foreach (var line in TextLayout.Lines(Shown, m_FontSize, float.PositiveInfinity)) w = Mathf.Max(w, TextLayout.Width(line, m_FontSize)); return w; }
		}
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float preferredHeight
		{
			get
			{
				float width = m_HorizontalOverflow == HorizontalWrapMode.Wrap ? GetPixelAdjustedRect().width : float.PositiveInfinity;
				return TextLayout.Lines(Shown, m_FontSize, width).Count * TextLayout.LineHeight(m_FontSize, m_LineSpacing);
			}
		}
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	// The vertex streams of a UI mesh, and the filling of a Mesh from them.
	public class VertexHelper : IDisposable
	{
		readonly List<Vector3> positions = new List<Vector3>();
		readonly List<Color32> colors = new List<Color32>();
		readonly List<Vector2> uv0s = new List<Vector2>(), uv1s = new List<Vector2>();
		readonly List<Vector3> normals = new List<Vector3>();
		readonly List<Vector4> tangents = new List<Vector4>();
		readonly List<int> indices = new List<int>();

		public VertexHelper() { }

		public int currentVertCount { get { return positions.Count; } }
		public int currentIndexCount { get { return indices.Count; } }
		public void Clear() { positions.Clear(); colors.Clear(); uv0s.Clear(); uv1s.Clear(); normals.Clear(); tangents.Clear(); indices.Clear(); }
		public void Dispose() { Clear(); }

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
		{
			positions.Add(position); colors.Add(color); uv0s.Add(uv0); uv1s.Add(uv1); normals.Add(normal); tangents.Add(tangent);
		}
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { AddVert(position, color, uv0, Vector2.zero, Vector3.back, new Vector4(1, 0, 0, -1)); }
		public void AddVert(UIVertex v) { AddVert(v.position, v.color, v.uv0, v.uv1, v.normal, v.tangent); }
		public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = currentVertCount;
			for (int i = 0; i < 4; i++) AddVert(verts[i]);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}
		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex.position = positions[i]; vertex.color = colors[i]; vertex.uv0 = uv0s[i]; vertex.uv1 = uv1s[i]; vertex.normal = normals[i]; vertex.tangent = tangents[i];
		}
		public void SetUIVertex(UIVertex vertex, int i)
		{
			positions[i] = vertex.position; colors[i] = vertex.color; uv0s[i] = vertex.uv0; uv1s[i] = vertex.uv1; normals[i] = vertex.normal; tangents[i] = vertex.tangent;
		}

		public void FillMesh(Mesh mesh)
		{
			// There is no vertex count check here. Unity's FillMesh throws an ArgumentException
			// when the helper holds 65000 or more vertices.
			mesh.Clear();
			mesh.SetVertices(positions);
			mesh.SetColors(colors);
			mesh.SetUVs(0, uv0s);
			mesh.SetUVs(1, uv1s);
			mesh.normals = normals.ToArray();
			mesh.tangents = tangents.ToArray();
			mesh.SetTriangles(indices, 0);
			mesh.RecalculateBounds();
		}
	}
}
