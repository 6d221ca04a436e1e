// Stand-in for Unity's UnityEngine.UI (selectables): ColorBlock, Navigation, Selectable, Button, Toggle, ToggleGroup, InputField with Unity's state and toggle-group rules; transitions draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Carries four colours only; Unity's ColorBlock also has selectedColor, colorMultiplier and
	/// fadeDuration.
	/// </summary>
	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] private Color m_NormalColor;
		[SerializeField] private Color m_HighlightedColor;
		[SerializeField] private Color m_PressedColor;
		[SerializeField] private Color m_DisabledColor;

		public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
		public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
		public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
		public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			m_NormalColor = new Color32(255, 255, 255, 255),
			m_HighlightedColor = new Color32(245, 245, 245, 255),
			m_PressedColor = new Color32(200, 200, 200, 255),
			m_DisabledColor = new Color32(200, 200, 200, 128),
		};
	}

	/// <summary>
	/// Holds only the mode; Unity's Navigation also has wrapAround and the explicit selectOnUp,
	/// selectOnDown, selectOnLeft and selectOnRight targets.
	/// </summary>
	[Serializable]
	public struct Navigation
	{
		[Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		[SerializeField] private Mode m_Mode;

		public Mode mode { get => m_Mode; set => m_Mode = value; }
	}

	/// <summary>
	/// Tracks pointer-inside, pointer-down and selection like Unity and calls DoStateTransition whenever the
	/// resulting state may have changed. A CanvasGroup above it with interactable off disables it (up to one that ignores parent groups).
	/// </summary>
	[DisallowMultipleComponent]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
		ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		private static readonly List<Selectable> s_Selectables = new List<Selectable>();

		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;
		private bool isPointerInside, isPointerDown, hasSelection;

		/// <summary>The enabled selectables, in the order they were enabled.</summary>
		public static List<Selectable> allSelectables => s_Selectables;

		public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
		public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; OnSetProperty(); } }

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				var system = EventSystem.current;
				if (!value && system != null && system.currentSelectedGameObject == gameObject)
					system.SetSelectedGameObject(null);
				OnSetProperty();
			}
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (isPointerDown) return SelectionState.Pressed;
				if (hasSelection) return SelectionState.Selected;
				if (isPointerInside) return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled)
				{
					if (!group.interactable) return false;
					if (group.ignoreParentGroups) break;
				}
			}
			return true;
		}

		protected override void Awake()
		{
			base.Awake();
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_Selectables.Add(this);
			var system = EventSystem.current;
			if (system != null && system.currentSelectedGameObject == gameObject) hasSelection = true;
			isPointerDown = false;
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			s_Selectables.Remove(this);
			isPointerInside = isPointerDown = hasSelection = false;
			base.OnDisable();
		}

		/// <summary>Applies a state's colour tint, sprite swap or animation in Unity; nothing is drawn here.</summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant) { }

		private void OnSetProperty() => DoStateTransition(currentSelectionState, false);

		private void EvaluateAndTransitionToSelectionState()
		{
			if (!IsActive() || !IsInteractable()) return;
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>Automatic navigation: the selectable whose centre lies furthest along dir per squared distance.</summary>
		private Selectable FindSelectable(Vector3 dir)
		{
			// Unity turns dir by the transform's rotation, measures from the edge of this rect to
			// each candidate's rect centre and skips candidates whose navigation mode is None;
			// here plain world positions are compared.
			Vector3 pos = transform.position;
			float maxScore = float.NegativeInfinity;
			Selectable best = null;
			foreach (var sel in s_Selectables)
			{
				if (sel == this || !sel.IsInteractable()) continue;
				Vector3 v = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0) continue;
				float score = dot / v.sqrMagnitude;
				if (score > maxScore) { maxScore = score; best = sel; }
			}
			return best;
		}

		/// <summary>
		/// Only up and down exist here; Unity also has FindSelectableOnLeft and
		/// FindSelectableOnRight.
		/// </summary>
		public virtual Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);
		public virtual Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

		/// <summary>
		/// Any pointer button reacts here; Unity's pointer down, up and click handlers on
		/// Selectable, Button, Toggle and InputField return at once for any button but the left
		/// one.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			var system = EventSystem.current;
			if (IsInteractable() && system != null) system.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState();
		}
	}

	/// <summary>Invokes onClick on a pointer click or a submit, when active and interactable.</summary>
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		private void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData) => Press();

		/// <summary>
		/// Unity returns to the current state from a coroutine after colors.fadeDuration; here the
		/// pressed and current states follow each other at once.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
			if (!IsActive() || !IsInteractable()) return;
			DoStateTransition(SelectionState.Pressed, false);
			DoStateTransition(currentSelectionState, false);
		}
	}

	/// <summary>On/off control; isOn notifies onValueChanged only on a change and follows its ToggleGroup's rules.</summary>
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		/// <summary>
		/// Nothing shows or hides graphic here; Unity fades it in or out as isOn changes.
		/// </summary>
		public Graphic graphic;
		[SerializeField] private ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] private bool m_IsOn;

		public ToggleGroup group
		{
			get => m_Group;
			set => SetToggleGroup(value, true);
		}

		public bool isOn
		{
			get => m_IsOn;
			set => Set(value, true);
		}

		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		private void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		private void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
		public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
	}

	/// <summary>Keeps at most one registered toggle on; with allowSwitchOff false, keeps one on.</summary>
	[DisallowMultipleComponent]
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		protected List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

		protected override void Start()
		{
			EnsureValidState();
			base.Start();
		}

		protected override void OnEnable()
		{
			EnsureValidState();
			base.OnEnable();
		}

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			if (toggle == null || !m_Toggles.Contains(toggle))
				throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
			foreach (var other in m_Toggles.ToArray())
			{
				if (other == toggle) continue;
				if (sendCallback) other.isOn = false;
				else other.SetIsOnWithoutNotify(false);
			}
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

		private void EnsureValidState()
		{
			if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
			{
				m_Toggles[0].isOn = true;
				NotifyToggleOn(m_Toggles[0]);
			}
			var active = m_Toggles.Where(t => t.isOn).ToList();
			for (int i = 1; i < active.Count; i++) active[i].isOn = false;
		}

		public bool AnyTogglesOn() => m_Toggles.Find(t => t.isOn) != null;

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (var toggle in m_Toggles.ToArray())
			{
				if (sendCallback) toggle.isOn = false;
				else toggle.SetIsOnWithoutNotify(false);
			}
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}

	/// <summary>Legacy text field: holds its text; a click focuses it (no keyboard here).</summary>
	public class InputField : Selectable, IPointerClickHandler
	{
		[SerializeField] protected string m_Text = string.Empty;

		public string text { get => m_Text; set => m_Text = value ?? string.Empty; }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			var system = EventSystem.current;
			if (IsActive() && IsInteractable() && system != null) system.SetSelectedGameObject(gameObject, eventData);
		}
	}
}
