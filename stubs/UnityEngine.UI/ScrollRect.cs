// Stand-in for Unity's UnityEngine.UI (ScrollRect): content bounds against the viewport, normalized positions, inertia and elastic/clamped movement run each LateUpdate.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Moves content inside a viewport. Bounds are the content's world corners in the viewport's local space,
	/// as in Unity; LateUpdate applies inertia and the movement type, then raises onValueChanged on a change.
	/// Dragging follows the pointer positions handed in through the drag handlers.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>
		/// Unity's ScrollRect also handles scroll-wheel and initialize-potential-drag events and
		/// drives scrollbars; this stub has none of these, so the wheel never moves the content.
		/// </summary>
		public enum MovementType { Unrestricted, Elastic, Clamped }

		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] private float m_Elasticity = 0.1f;
		[SerializeField] private bool m_Inertia = true;
		[SerializeField] private float m_DecelerationRate = 0.135f;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		private Vector2 m_Velocity;
		private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
		private Vector2 m_PrevPosition, m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax;

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
		public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
		public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		private RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

		public Vector2 normalizedPosition
		{
			get => new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1));
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		public float horizontalNormalizedPosition
		{
			get => GetNormalizedPosition(0);
			set => SetNormalizedPosition(value, 0);
		}

		private float GetNormalizedPosition(int axis)
		{
			UpdateBounds();
			float contentSize = m_ContentMax[axis] - m_ContentMin[axis], viewSize = m_ViewMax[axis] - m_ViewMin[axis];
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
				return m_ViewMin[axis] > m_ContentMin[axis] ? 1 : 0;
			return (m_ViewMin[axis] - m_ContentMin[axis]) / (contentSize - viewSize);
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			UpdateBounds();
			float hiddenLength = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
			float contentBoundsMinPosition = m_ViewMin[axis] - value * hiddenLength;
			Vector2 anchoredPosition = m_Content.anchoredPosition;
			float newPosition = anchoredPosition[axis] + contentBoundsMinPosition - m_ContentMin[axis];
			if (Mathf.Abs(anchoredPosition[axis] - newPosition) > 0.01f)
			{
				anchoredPosition[axis] = newPosition;
				m_Content.anchoredPosition = anchoredPosition;
				m_Velocity[axis] = 0;
				UpdateBounds();
			}
		}

		private bool m_Dragging;
		private Vector2 m_DragStartContent;

		/// <summary>A drag moves the content with the pointer; on release, inertia and the elastic return take over.</summary>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (m_Content == null || !IsActive()) return;
			m_Velocity = Vector2.zero;
			m_Dragging = true;
			// Unity converts the pointer into the viewport's local space with the raycaster's
			// camera and ignores buttons other than the left one; this stub uses the raw screen
			// position, so one pixel of pointer travel moves the content one anchored unit.
			m_DragStartContent = m_Content.anchoredPosition - eventData.position;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging) return;
			Vector2 previous = m_Content.anchoredPosition;
			// When elastic, Unity damps a drag past the content edges with a rubber-band factor;
			// here the content follows the pointer without that resistance.
			SetContentAnchoredPosition(m_DragStartContent + eventData.position);
			// Unity derives the release velocity in LateUpdate while dragging and smooths it over
			// frames; this stub takes the last drag event's change over the frame time,
			// unsmoothed.
			if (Time.unscaledDeltaTime > 0) m_Velocity = (m_Content.anchoredPosition - previous) / Time.unscaledDeltaTime;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			m_Dragging = false;
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			if (m_Dragging) { UpdateBounds(); return; }
			UpdateBounds();
			float deltaTime = Time.unscaledDeltaTime;
			Vector2 offset = CalculateOffset(Vector2.zero);
			if (deltaTime > 0 && (offset != Vector2.zero || m_Velocity != Vector2.zero))
			{
				Vector2 position = m_Content.anchoredPosition;
				for (int axis = 0; axis < 2; axis++)
				{
					if (m_MovementType == MovementType.Elastic && offset[axis] != 0)
					{
						float speed = m_Velocity[axis];
						position[axis] = SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, m_Elasticity, deltaTime);
						m_Velocity[axis] = Mathf.Abs(speed) < 1 ? 0 : speed;
					}
					else if (m_Inertia)
					{
						m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
						if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
						position[axis] += m_Velocity[axis] * deltaTime;
					}
					else m_Velocity[axis] = 0;
				}
				if (m_MovementType == MovementType.Clamped)
					position += CalculateOffset(position - m_Content.anchoredPosition);
				SetContentAnchoredPosition(position);
			}
			if (m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax || m_ContentMin != m_PrevContentMin
				|| m_ContentMax != m_PrevContentMax || m_Content.anchoredPosition != m_PrevPosition)
			{
				m_OnValueChanged.Invoke(normalizedPosition);
				UpdatePrevData();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateBounds();
			UpdatePrevData();
		}

		protected override void OnDisable()
		{
			m_Velocity = Vector2.zero;
			base.OnDisable();
		}

		private void UpdatePrevData()
		{
			m_PrevPosition = m_Content != null ? m_Content.anchoredPosition : Vector2.zero;
			m_PrevViewMin = m_ViewMin; m_PrevViewMax = m_ViewMax;
			m_PrevContentMin = m_ContentMin; m_PrevContentMax = m_ContentMax;
		}

		private void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
			if (position != m_Content.anchoredPosition)
			{
				m_Content.anchoredPosition = position;
				UpdateBounds();
			}
		}

		/// <summary>View rect and content corners in view space; content smaller than the view is grown around its pivot.</summary>
		private void UpdateBounds()
		{
			Rect view = viewRect.rect;
			m_ViewMin = view.min; m_ViewMax = view.max;
			if (m_Content == null) { m_ContentMin = m_ContentMax = Vector2.zero; return; }
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			foreach (var corner in corners)
			{
				Vector2 p = viewRect.InverseTransformPoint(corner);
				min = Vector2.Min(min, p); max = Vector2.Max(max, p);
			}
			Vector2 size = max - min, center = (min + max) * 0.5f, pivot = m_Content.pivot, excess = view.size - size;
			for (int axis = 0; axis < 2; axis++)
			{
				if (excess[axis] <= 0) continue;
				center[axis] -= excess[axis] * (pivot[axis] - 0.5f);
				size[axis] = view.size[axis];
			}
			m_ContentMin = center - size * 0.5f; m_ContentMax = center + size * 0.5f;
		}

		private Vector2 CalculateOffset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted) return offset;
			Vector2 min = m_ContentMin + delta, max = m_ContentMax + delta;
			if (m_Horizontal)
			{
				if (min.x > m_ViewMin.x) offset.x = m_ViewMin.x - min.x;
				else if (max.x < m_ViewMax.x) offset.x = m_ViewMax.x - max.x;
			}
			if (m_Vertical)
			{
				if (max.y < m_ViewMax.y) offset.y = m_ViewMax.y - max.y;
				else if (min.y > m_ViewMin.y) offset.y = m_ViewMin.y - min.y;
			}
			return offset;
		}

		/// <summary>Unity's critically damped spring (Mathf.SmoothDamp without a speed limit).</summary>
		private static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float deltaTime)
		{
			smoothTime = Mathf.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime, x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target;
			float temp = (velocity + omega * change) * deltaTime;
			velocity = (velocity - omega * temp) * exp;
			float output = target + (change + temp) * exp;
			if (target - current > 0f == output > target) { output = target; velocity = (output - target) / deltaTime; }
			return output;
		}
	}
}
