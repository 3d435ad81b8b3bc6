// Engine stand-in: the auto layout (layout elements, horizontal/vertical/grid layout groups, LayoutRebuilder). Layouts are really computed, as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}
	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutIgnorer { bool ignoreLayout { get; } }

	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left, m_Right, m_Top, m_Bottom;
		public RectOffset() { }
		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } set { m_Right = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}

	// A size of a rectangle for layout: among its enabled layout elements the value of the highest priority that sets it (>= 0) wins.
	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
		public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
		public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
		public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0); }
		public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0)); }
		public static float GetFlexibleWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleWidth, 0); }
		public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0); }
		public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0)); }
		public static float GetFlexibleHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleHeight, 0); }

		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
		{
			if (rect == null) return 0;
			float value = defaultValue;
			int priority = int.MinValue;
			foreach (var e in UIFrame.Enabled<ILayoutElement>(rect))
			{
				if (e.layoutPriority < priority) continue;
				float v = property(e);
				if (v < 0) continue;
				if (e.layoutPriority > priority) { value = v; priority = e.layoutPriority; }
				else if (v > value) value = v;
			}
			return value;
		}
	}

	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
		[SerializeField] int m_LayoutPriority = 1;
		protected LayoutElement() { }

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
		public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
		public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
	}

	// Places its active children (those not ignoring layout); it computes its own sizes from theirs first.
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
		[NonSerialized] List<RectTransform> m_RectChildren = new List<RectTransform>();
		[NonSerialized] Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
		protected RectTransform rectTransform { get { return transform as RectTransform; } }
		protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			foreach (Transform t in transform)
			{
				if (!(t is RectTransform rect) || !t.gameObject.activeInHierarchy) continue;
				if (!UIFrame.Enabled<ILayoutIgnorer>(t).Exists(i => i.ignoreLayout)) m_RectChildren.Add(rect);
			}
		}
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth { get { return GetTotalMinSize(0); } }
		public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
		public virtual float flexibleWidth { get { return GetTotalFlexibleSize(0); } }
		public virtual float minHeight { get { return GetTotalMinSize(1); } }
		public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }
		public virtual float flexibleHeight { get { return GetTotalFlexibleSize(1); } }
		public virtual int layoutPriority { get { return 0; } }

		protected float GetTotalMinSize(int axis) { return m_TotalMinSize[axis]; }
		protected float GetTotalPreferredSize(int axis) { return m_TotalPreferredSize[axis]; }
		protected float GetTotalFlexibleSize(int axis) { return m_TotalFlexibleSize[axis]; }
		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMinSize[axis] = totalMin; m_TotalPreferredSize[axis] = totalPreferred; m_TotalFlexibleSize[axis] = totalFlexible;
		}

		// 0 for left/upper, 0.5 for centre, 1 for right/lower alignment.
		protected float GetAlignmentOnAxis(int axis) { return axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f; }

		// Where a block of the given size starts inside the padding, by the child alignment (from the left or the top).
		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float required = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
			float surplus = rectTransform.rect.size[axis] - required;
			return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * GetAlignmentOnAxis(axis);
		}

		// Positions a child from the left (axis 0) or top (axis 1) edge, keeping or setting its size.
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect != null) rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}

		// Layouts are rebuilt every frame, so there is nothing to mark.
		protected void SetDirty() { }
	}

	/// <summary>
	/// Unlike Unity's layout group, this one has no settings for child control, child scale or
	/// reverse order: it always sets the children's sizes, uses their unscaled layout sizes and
	/// places them in child order.
	/// </summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;

		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
		public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }

		// The group controls its children's sizes, as it does unless told otherwise.
		void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
		{
			min = LayoutUtility.GetMinSize(child, axis);
			preferred = LayoutUtility.GetPreferredSize(child, axis);
			flexible = LayoutUtility.GetFlexibleSize(child, axis);
			if (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight) flexible = Mathf.Max(flexible, 1);
		}

		// Along the group's direction the children's sizes add up with spacing; across it the largest counts.
		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float padding = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
			float totalMin = padding, totalPreferred = padding, totalFlexible = 0;
			bool across = isVertical ^ (axis == 1);
			foreach (var child in rectChildren)
			{
				GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
				if (across)
				{
					totalMin = Mathf.Max(min + padding, totalMin);
					totalPreferred = Mathf.Max(preferred + padding, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				}
				else
				{
					totalMin += min + m_Spacing;
					totalPreferred += preferred + m_Spacing;
					totalFlexible += flexible;
				}
			}
			if (!across && rectChildren.Count > 0) { totalMin -= m_Spacing; totalPreferred -= m_Spacing; }
			SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
		}

		// Along the direction: the children share the room between their min and preferred sizes, then what is left by flexibility.
		// Across it: each fills the room up to its preferred size (or all of it if flexible), placed by the alignment.
		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			if (isVertical ^ (axis == 1))
			{
				float inner = size - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
				foreach (var child in rectChildren)
				{
					GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
					float required = Mathf.Clamp(inner, min, flexible > 0 ? size : preferred);
					SetChildAlongAxis(child, axis, GetStartOffset(axis, required), required);
				}
				return;
			}
			float totalMin = GetTotalMinSize(axis), totalPreferred = GetTotalPreferredSize(axis), totalFlexible = GetTotalFlexibleSize(axis);
			float pos = axis == 0 ? m_Padding.left : m_Padding.top;
			if (totalFlexible == 0 && totalPreferred < size) pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical));
			float minToPreferred = totalMin == totalPreferred ? 0 : Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));
			float perFlexible = size > totalPreferred && totalFlexible > 0 ? (size - totalPreferred) / totalFlexible : 0;
			foreach (var child in rectChildren)
			{
				GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
				float childSize = Mathf.Lerp(min, preferred, minToPreferred) + flexible * perFlexible;
				SetChildAlongAxis(child, axis, pos, childSize);
				pos += childSize + m_Spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected HorizontalLayoutGroup() { }
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected VerticalLayoutGroup() { }
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;
		protected GridLayoutGroup() { }

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

		int Count { get { return rectChildren.Count; } }
		static int CeilDiv(int a, int b) { return Mathf.CeilToInt(a / (float)b); }

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			int minColumns, preferredColumns;
			if (m_Constraint == Constraint.FixedColumnCount) minColumns = preferredColumns = m_ConstraintCount;
			else if (m_Constraint == Constraint.FixedRowCount) minColumns = preferredColumns = CeilDiv(Count, m_ConstraintCount);
			else { minColumns = 1; preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(Count)); }
			SetLayoutInputForAxis(m_Padding.horizontal + m_CellSize.x * minColumns, m_Padding.horizontal + m_CellSize.x * preferredColumns, -1, 0);
		}

		public override void CalculateLayoutInputVertical()
		{
			int rows;
			if (m_Constraint == Constraint.FixedColumnCount) rows = CeilDiv(Count, m_ConstraintCount);
			else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
			else rows = CeilDiv(Count, FittingCells(0));
			float space = m_Padding.vertical + m_CellSize.y * rows;
			SetLayoutInputForAxis(space, space, -1, 1);
		}

		// How many cells fit side by side on the axis inside the padding (at least one).
		int FittingCells(int axis)
		{
			if (m_CellSize[axis] <= 0) return int.MaxValue;
			float room = rectTransform.rect.size[axis] - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
			return Mathf.Max(1, Mathf.FloorToInt((room + 0.001f) / m_CellSize[axis]));
		}

		// The horizontal pass sizes the cells; the vertical pass places them row by row from the upper left corner, with no spacing (the grid's defaults, which nothing changes).
		public override void SetLayoutHorizontal()
		{
			foreach (var child in rectChildren)
			{
				child.anchorMin = new Vector2(0, 1);
				child.anchorMax = new Vector2(0, 1);
				child.sizeDelta = m_CellSize;
			}
		}

		public override void SetLayoutVertical()
		{
			int columns = 1, rows = 1;
			if (m_Constraint == Constraint.FixedColumnCount) { columns = m_ConstraintCount; if (Count > columns) rows = CeilDiv(Count, columns); }
			else if (m_Constraint == Constraint.FixedRowCount) { rows = m_ConstraintCount; if (Count > rows) columns = CeilDiv(Count, rows); }
			else { columns = FittingCells(0); rows = FittingCells(1); }
			int usedColumns = Mathf.Clamp(columns, 1, Count), usedRows = Mathf.Clamp(rows, 1, Mathf.CeilToInt(Count / (float)columns));
			float startX = GetStartOffset(0, usedColumns * m_CellSize.x);
			float startY = GetStartOffset(1, usedRows * m_CellSize.y);
			for (int i = 0; i < Count; i++)
			{
				SetChildAlongAxis(rectChildren[i], 0, startX + m_CellSize.x * (i % columns), m_CellSize.x);
				SetChildAlongAxis(rectChildren[i], 1, startY + m_CellSize.y * (i / columns), m_CellSize.y);
			}
		}
	}

	// Runs the layout passes: sizes computed children first, then set parents first, horizontally and then vertically.
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
			Control(layoutRoot, c => c.SetLayoutHorizontal());
			Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
			Control(layoutRoot, c => c.SetLayoutVertical());
		}

		static void Calculate(Transform t, Action<ILayoutElement> action)
		{
			var elements = UIFrame.Enabled<ILayoutElement>(t);
			// A layout group that is disabled counts as none here, so the whole subtree is
			// skipped; Unity checks only that a layout group component is present, enabled or not.
			if (elements.Count == 0 && UIFrame.Enabled<ILayoutGroup>(t).Count == 0) return;
			foreach (Transform child in t) if (child is RectTransform) Calculate(child, action);
			foreach (var e in elements) UIFrame.Run(() => action(e));
		}

		static void Control(Transform t, Action<ILayoutController> action)
		{
			var controllers = UIFrame.Enabled<ILayoutController>(t);
			if (controllers.Count == 0) return;
			// Controllers run in component order here, while Unity first runs an object's
			// self-controllers (such as a content size fitter) and only then the controllers that
			// lay out its children.
			foreach (var c in controllers) UIFrame.Run(() => action(c));
			foreach (Transform child in t) if (child is RectTransform) Control(child, action);
		}

		static int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }

		// The outermost rectangles that hold layout controllers: a controller's layout root is the highest parent in an unbroken chain of layout groups.
		internal static void RebuildAll(List<ILayoutController> controllers)
		{
			var roots = new List<RectTransform>();
			foreach (var c in controllers)
			{
				var t = ((Component)c).transform;
				while (t.parent is RectTransform p && UIFrame.Enabled<ILayoutGroup>(p).Count > 0) t = p;
				if (t is RectTransform rt && !roots.Contains(rt)) roots.Add(rt);
			}
			// Outer layouts first, as their sizes feed the inner ones.
			roots.Sort((a, b) => Depth(a).CompareTo(Depth(b)));
			foreach (var root in roots) ForceRebuildLayoutImmediate(root);
		}
	}
}
