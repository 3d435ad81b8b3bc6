// Engine stand-in: the UI controls (Selectable, Button, Toggle, ToggleGroup, Slider, InputField): their values, events and pointer handling; no transitions are drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;
		protected Selectable() { }

		/// <summary>
		/// Turning this off leaves the control selected; Unity's setter clears the event system's
		/// selection when it held this control.
		/// </summary>
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		// Interactable itself and in every CanvasGroup above it, up to one that ignores its parents.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}

		// A press selects the control.
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	/// <summary>
	/// Only a pointer click invokes onClick here; Unity's button also reacts to a submit event.
	/// </summary>
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		protected Button() { }

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	/// <summary>
	/// No checkmark graphic is shown or hidden with the value and there is no submit handling,
	/// unlike Unity's toggle, which fades its graphic and toggles on submit.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		protected Toggle() { }

		public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); } }
		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

		protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
		protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			var old = m_Group;
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			// Joining a group while on turns the group's other toggles off.
			if (newGroup != null && newGroup != old && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		// In a group that may not be all off, turning the last toggle off leaves it on (and still reports it).
		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	/// <summary>
	/// Unlike Unity's group, this one never turns a toggle on by itself when switching off is not
	/// allowed and none is on.
	/// </summary>
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		[NonSerialized] List<Toggle> m_Toggles = new List<Toggle>();
		protected ToggleGroup() { }

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		public void NotifyToggleOn(Toggle toggle)
		{
			if (toggle == null || !m_Toggles.Contains(toggle)) throw new ArgumentException("Toggle " + toggle + " is not part of ToggleGroup " + this);
			foreach (var t in m_Toggles.ToArray()) if (t != toggle) t.isOn = false;
		}
		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }
		public void SetAllTogglesOff()
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (var t in m_Toggles.ToArray()) t.isOn = false;
			m_AllowSwitchOff = old;
		}
	}

	/// <summary>
	/// Only code changes the value here; Unity's slider also follows pointer drags and moves, and
	/// has whole-number and direction settings and fill and handle rectangles that this one lacks.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
		protected Slider() { }

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public virtual float value { get { return m_Value; } set { Set(value); } }
		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue)); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		// The value stays between the bounds; a change is reported.
		protected virtual void Set(float input, bool sendCallback = true)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	// Typing reaches it through the host's `type` command; a press or drag on it stays on it, as on a real field.
	public class InputField : Selectable, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[SerializeField] Text m_TextComponent;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] string m_Text = "";
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		protected InputField() { }

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? "";
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
				if (m_Text == value) return;
				m_Text = value;
				UpdateLabel();
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
		void UpdateLabel() { if (m_TextComponent != null) m_TextComponent.text = m_Text; }

		/// <summary>
		/// These are empty here; in Unity a click starts editing and places the caret, and a drag
		/// selects text.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { }
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
