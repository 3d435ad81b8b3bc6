// The start's UI commands: click and type go through the EventSystem's handlers, as a finger on a control would; pause and resume are the OS's.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	public static class Commands
	{
		// Pointer down, up and click on the object (or the first parent that takes them), at its centre on the screen.
		public static void Click(GameObject target)
		{
			var es = EventSystem.current;
			if (es == null) throw new InvalidOperationException("click " + target.name + ": input is off (no enabled EventSystem)");
			var canvas = target.GetComponentInParent<Canvas>();
			var raycaster = canvas != null ? canvas.GetComponentInParent<GraphicRaycaster>() : null;
			var cam = raycaster != null ? raycaster.eventCamera : Camera.main;
			Vector3 centre = target.transform.position;
			if (target.transform is RectTransform rect)
			{
				var corners = new Vector3[4];
				rect.GetWorldCorners(corners);
				centre = (corners[0] + corners[2]) / 2;
			}
			Vector2 position = cam != null ? (Vector2)cam.WorldToScreenPoint(centre) : (Vector2)centre;
			var hit = new RaycastResult { gameObject = target, module = raycaster, screenPosition = position, worldPosition = centre };
			var data = new PointerEventData(es)
			{
				pointerId = 0, button = PointerEventData.InputButton.Left, position = position, pressPosition = position,
				pointerCurrentRaycast = hit, pointerPressRaycast = hit, eligibleForClick = true, useDragThreshold = true, clickCount = 1, clickTime = Time.unscaledTime
			};
			var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			data.pointerPress = pressed;
			data.rawPointerPress = target;
			ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
			if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
				ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
		}

		// The app leaves for the background (true) or comes back, as when the OS opens a URL.
		public static void Pause(bool paused)
		{
			EngineLoop.SendToAll("OnApplicationPause", paused);
		}

		// Types the text into the InputField on the object, character by character, then submits it.
		public static void Type(GameObject target, string text)
		{
			var field = target.GetComponent<InputField>();
			if (field == null) throw new ArgumentException("type: " + target.name + " has no InputField");
			field.text = "";
			foreach (var c in text) field.text += c;
			field.onEndEdit.Invoke(field.text);
		}
	}
}
