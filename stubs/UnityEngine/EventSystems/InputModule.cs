// Engine stand-in: the input module, which turns Input's touches into pointer events each frame (enter/exit, down, drag, up, click) the way Unity's standalone module does on a touch screen.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
		public abstract void Process();
		public virtual void DeactivateModule() { }
		public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
	}

	public class StandaloneInputModule : BaseInputModule
	{
		[System.NonSerialized] Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
		[System.NonSerialized] List<RaycastResult> hits = new List<RaycastResult>();

		protected StandaloneInputModule() { }

		public override bool IsPointerOverGameObject(int pointerId) { return pointers.TryGetValue(pointerId, out var d) && d.pointerEnter != null; }

		// Turning the EventSystem off drops every pointer: what was under it gets exit, a drag in progress gets no end.
		public override void DeactivateModule()
		{
			foreach (var data in pointers.Values.ToArray()) EnterAndExit(data, null);
			pointers.Clear();
			var es = eventSystem;
			if (es != null) es.SetSelectedGameObject(null, new BaseEventData(es));
		}

		public override void Process()
		{
			var es = eventSystem;
			if (es == null) return;
			foreach (var touch in Input.touches) ProcessTouch(touch, es);
		}

		void ProcessTouch(Touch touch, EventSystem es)
		{
			bool created = !pointers.TryGetValue(touch.fingerId, out var data);
			if (created)
			{
				data = new PointerEventData(es) { pointerId = touch.fingerId, position = touch.position };
				pointers[touch.fingerId] = data;
			}
			data.Reset();
			bool pressed = created || touch.phase == TouchPhase.Began;
			bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			data.delta = pressed ? Vector2.zero : touch.position - data.position;
			data.position = touch.position;
			data.button = PointerEventData.InputButton.Left;
			data.pointerCurrentRaycast = touch.phase == TouchPhase.Canceled ? new RaycastResult() : FirstHit(es, data);
			if (pressed) Press(data, es);
			if (released)
			{
				Release(data);
				pointers.Remove(touch.fingerId);
			}
			else
			{
				EnterAndExit(data, data.pointerCurrentRaycast.gameObject);
				Drag(data, es);
			}
		}

		RaycastResult FirstHit(EventSystem es, PointerEventData data)
		{
			es.RaycastAll(data, hits);
			var first = hits.FirstOrDefault(h => h.gameObject != null);
			hits.Clear();
			return first;
		}

		void Press(PointerEventData data, EventSystem es)
		{
			var over = data.pointerCurrentRaycast.gameObject;
			data.eligibleForClick = true;
			data.delta = Vector2.zero;
			data.dragging = false;
			data.useDragThreshold = true;
			data.pressPosition = data.position;
			data.pointerPressRaycast = data.pointerCurrentRaycast;
			// Pressing elsewhere than on the selected object deselects it.
			if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
			if (data.pointerEnter != over) EnterAndExit(data, over);

			// The pressed object is the first up the hierarchy that takes the down, else the first that takes a click.
			var pressedObject = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			float time = Time.unscaledTime;
			data.clickCount = pressedObject == data.lastPress && time - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
			data.clickTime = time;
			data.pointerPress = pressedObject;
			data.rawPointerPress = over;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
			if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
		}

		void Release(PointerEventData data)
		{
			var over = data.pointerCurrentRaycast.gameObject;
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			// A click only where the press began; a drag released elsewhere is a drop there.
			if (data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) && data.eligibleForClick)
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			else if (data.pointerDrag != null && data.dragging)
				ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
			data.eligibleForClick = false;
			data.pointerPress = null;
			data.rawPointerPress = null;
			if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			data.dragging = false;
			data.pointerDrag = null;
			// A lifted finger leaves what it was over.
			ExecuteEvents.ExecuteHierarchy(data.pointerEnter, data, ExecuteEvents.pointerExitHandler);
			data.pointerEnter = null;
		}

		void Drag(PointerEventData data, EventSystem es)
		{
			if (!data.IsPointerMoving() || data.pointerDrag == null) return;
			if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= es.pixelDragThreshold * es.pixelDragThreshold))
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (!data.dragging) return;
			// Once a drag starts on another object than the pressed one, the press is let go without a click.
			if (data.pointerPress != data.pointerDrag)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
				data.rawPointerPress = null;
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		// Exit for the objects the pointer left, enter for the ones it came over, up to their common parent.
		static void EnterAndExit(PointerEventData data, GameObject target)
		{
			if (target == null || data.pointerEnter == null)
			{
				foreach (var go in data.hovered.ToArray()) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
				data.hovered.Clear();
				if (target == null) { data.pointerEnter = null; return; }
			}
			if (data.pointerEnter == target) return;
			var common = CommonRoot(data.pointerEnter, target);
			for (var t = data.pointerEnter == null ? null : data.pointerEnter.transform; t != null && t.gameObject != common; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
				data.hovered.Remove(t.gameObject);
			}
			data.pointerEnter = target;
			for (var t = target.transform; t != null && t.gameObject != common; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
				data.hovered.Add(t.gameObject);
			}
		}

		static GameObject CommonRoot(GameObject a, GameObject b)
		{
			if (a == null || b == null) return null;
			for (var t = a.transform; t != null; t = t.parent)
				if (b.transform.IsChildOf(t)) return t.gameObject;
			return null;
		}
	}
}
