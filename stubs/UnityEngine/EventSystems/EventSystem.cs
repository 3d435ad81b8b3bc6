// Engine stand-in: UIBehaviour, EventSystem (current system, selection, RaycastAll in Unity's order) and BaseRaycaster.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected UIBehaviour() { UI.UIFrame.Ensure(); }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		internal static void ResetAll() { systems.Clear(); }

		// The first enabled EventSystem; a disabled one is not current, so code that turns it off keeps its own reference.
		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
			set { if (systems.Remove(value)) systems.Insert(0, value); }
		}

		[SerializeField] int m_DragThreshold = 10;
		[System.NonSerialized] GameObject m_CurrentSelected;
		[System.NonSerialized] bool m_SelectionGuard;

		protected EventSystem() { }

		public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
		public BaseInputModule currentInputModule
		{
			get { foreach (var m in GetComponents<BaseInputModule>()) if (m.enabled) return m; return null; }
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
			if (selected == m_CurrentSelected) return;
			m_SelectionGuard = true;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		// Every enabled raycaster adds its hits; the nearest on screen comes first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var raycaster in BaseRaycaster.all.ToArray())
				if (raycaster != null && raycaster.IsActive()) raycaster.Raycast(eventData, raycastResults);
			var modules = new Dictionary<BaseRaycaster, Priority>();
			foreach (var r in raycastResults)
				if (r.module != null && !modules.ContainsKey(r.module)) modules[r.module] = new Priority { camera = r.module.eventCamera, sort = r.module.sortOrderPriority, render = r.module.renderOrderPriority };
			raycastResults.Sort((a, b) => CompareHits(a, b, modules));
		}

		struct Priority { public Camera camera; public int sort, render; }

		// Unity's order: a camera of greater depth first, then the raycasters' sort and render priority (overlay canvases),
		// then sorting layer and order, then the depth of a graphic in its canvas (graphics of one raycaster), then distance, then the order found.
		static int CompareHits(RaycastResult a, RaycastResult b, Dictionary<BaseRaycaster, Priority> modules)
		{
			if (a.module != b.module && a.module != null && b.module != null)
			{
				Priority pa = modules[a.module], pb = modules[b.module];
				if (pa.camera != null && pb.camera != null && pa.camera.depth != pb.camera.depth) return pb.camera.depth.CompareTo(pa.camera.depth);
				if (pa.sort != pb.sort) return pb.sort.CompareTo(pa.sort);
				if (pa.render != pb.render) return pb.render.CompareTo(pa.render);
			}
			if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
			if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
			if (a.depth != b.depth && a.module == b.module) return b.depth.CompareTo(a.depth);
			if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
			return a.index.CompareTo(b.index);
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			var module = currentInputModule;
			return module != null && module.IsPointerOverGameObject(pointerId);
		}

		internal void Process()
		{
			var module = currentInputModule;
			if (module != null) module.Process();
		}

		protected override void OnEnable() { base.OnEnable(); systems.Add(this); }
		protected override void OnDisable()
		{
			var module = currentInputModule;
			if (module != null) module.DeactivateModule();
			systems.Remove(this);
			base.OnDisable();
		}
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		public virtual int sortOrderPriority { get { return int.MinValue; } }
		public virtual int renderOrderPriority { get { return int.MinValue; } }
		protected override void OnEnable() { base.OnEnable(); if (!all.Contains(this)) all.Add(this); }
		protected override void OnDisable() { all.Remove(this); base.OnDisable(); }
	}
}
