// Stand-in for the Unity engine: ScrollRect, which moves its content by drags, scrolling, inertia and normalized positions.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		public enum MovementType
		{
			Unrestricted,
			Elastic,
			Clamped
		}

		[Serializable]
		[RequireComponent(typeof(RectTransform))]
	public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField]
		private RectTransform m_Content;

		[SerializeField]
		private bool m_Horizontal = true;

		[SerializeField]
		private bool m_Vertical = true;

		[SerializeField]
		private MovementType m_MovementType = MovementType.Elastic;

		[SerializeField]
		private float m_Elasticity = 0.1f;

		[SerializeField]
		private bool m_Inertia = true;

		[SerializeField]
		private float m_DecelerationRate = 0.135f;

		[SerializeField]
		private float m_ScrollSensitivity = 1f;

		[SerializeField]
		private RectTransform m_Viewport;

		[SerializeField]
		private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		private Vector2 m_PointerStartPosition;
		private Vector2 m_ContentStartPosition;
		private Vector2 m_Velocity;
		private bool m_Dragging;
		private Vector2 m_PrevPosition;
		private Rect m_PrevContentBounds;
		private Rect m_PrevViewBounds;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }

		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }

		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }

		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }

		public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }

		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		private Rect viewBounds { get { return viewRect.rect; } }

		// The content's rect in the view's own space.
		private Rect contentBounds
		{
			get
			{
				if (m_Content == null)
					return new Rect();
				var corners = new Vector3[4];
				m_Content.GetWorldCorners(corners);
				Vector3 min = viewRect.InverseTransformPoint(corners[0]), max = min;
				for (int i = 1; i < 4; i++)
				{
					Vector3 p = viewRect.InverseTransformPoint(corners[i]);
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
				return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
			}
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set
			{
				SetNormalizedPosition(value.x, 0);
				SetNormalizedPosition(value.y, 1);
			}
		}

		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }

		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		private float GetNormalizedPosition(int axis)
		{
			Rect c = contentBounds, v = viewBounds;
			float contentMin = axis == 0 ? c.xMin : c.yMin, viewMin = axis == 0 ? v.xMin : v.yMin;
			float hidden = axis == 0 ? c.width - v.width : c.height - v.height;
			if (hidden <= 0f)
				return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / hidden;
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			Rect c = contentBounds, v = viewBounds;
			float hidden = axis == 0 ? c.width - v.width : c.height - v.height;
			float contentMin = axis == 0 ? c.xMin : c.yMin, viewMin = axis == 0 ? v.xMin : v.yMin;
			float newMin = viewMin - value * hidden;
			float delta = newMin - contentMin;
			if (Mathf.Abs(delta) > 0.01f)
			{
				MoveContentInView(axis == 0 ? new Vector2(delta, 0f) : new Vector2(0f, delta));
				m_Velocity = axis == 0 ? new Vector2(0f, m_Velocity.y) : new Vector2(m_Velocity.x, 0f);
			}
		}

		// Moves the content by a distance measured in the view's space.
		private void MoveContentInView(Vector2 delta)
		{
			Vector3 world = viewRect.TransformPoint(delta) - viewRect.TransformPoint(Vector3.zero);
			Transform parent = m_Content.parent;
			Vector3 local = parent != null ? parent.InverseTransformPoint(world) - parent.InverseTransformPoint(Vector3.zero) : world;
			m_Content.localPosition += new Vector3(local.x, local.y, 0f);
		}

		/// <summary>
		/// contentPosition and SetContentAnchoredPosition read and write localPosition, while Unity
		/// uses the content's anchoredPosition; the two differ by where the anchors place the
		/// content in its parent, so values here match Unity's only when that difference is zero.
		/// </summary>
		private Vector2 contentPosition { get { return m_Content.localPosition; } }

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal)
				position.x = contentPosition.x;
			if (!m_Vertical)
				position.y = contentPosition.y;
			if (position != contentPosition)
				m_Content.localPosition = new Vector3(position.x, position.y, m_Content.localPosition.z);
		}

		// How far the content must move to cover the view again, on the axes that scroll; a
		// content smaller than the view sits where its pivot puts it.
		private Vector2 CalculateOffset(Vector2 delta)
		{
			var offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted)
				return offset;
			Rect c = contentBounds, v = viewBounds;
			if (m_Horizontal)
				offset.x = AxisOffset(c.xMin + delta.x, c.width, v.xMin, v.width, m_Content.pivot.x);
			if (m_Vertical)
				offset.y = AxisOffset(c.yMin + delta.y, c.height, v.yMin, v.height, m_Content.pivot.y);
			return offset;
		}

		private static float AxisOffset(float contentMin, float contentSize, float viewMin, float viewSize, float pivot)
		{
			if (contentSize < viewSize)
				return viewMin + (viewSize - contentSize) * pivot - contentMin;
			if (contentMin > viewMin)
				return viewMin - contentMin;
			if (contentMin + contentSize < viewMin + viewSize)
				return viewMin + viewSize - (contentMin + contentSize);
			return 0f;
		}

		public virtual void StopMovement() { m_Velocity = Vector2.zero; }

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null)
				return;
			Vector2 delta = data.scrollDelta;
			delta.y *= -1;
			if (m_Vertical && !m_Horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
					delta.y = delta.x;
				delta.x = 0;
			}
			if (m_Horizontal && !m_Vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
					delta.x = delta.y;
				delta.y = 0;
			}
			Vector2 position = contentPosition + delta * m_ScrollSensitivity;
			if (m_MovementType == MovementType.Clamped)
				position += CalculateOffset(position - contentPosition);
			SetContentAnchoredPosition(position);
		}

		/// <summary>
		/// Divides the screen position by the view's lossyScale, ignoring camera, rotation and the
		/// view's place on screen, while Unity maps it into the view with
		/// ScreenPointToLocalPointInRectangle and the press camera; drags use only differences of
		/// these points, so a fixed shift cancels out.
		/// </summary>
		private Vector2 PointerInView(PointerEventData eventData)
		{
			Vector3 scale = viewRect.lossyScale;
			return new Vector2(eventData.position.x / scale.x, eventData.position.y / scale.y);
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
				return;
			m_PointerStartPosition = PointerInView(eventData);
			m_ContentStartPosition = contentPosition;
			m_Dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			m_Dragging = false;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
				return;
			Vector2 position = m_ContentStartPosition + (PointerInView(eventData) - m_PointerStartPosition);
			Vector2 offset = CalculateOffset(position - contentPosition);
			position += offset;
			if (m_MovementType == MovementType.Elastic)
			{
				if (offset.x != 0)
					position.x -= RubberDelta(offset.x, viewBounds.width);
				if (offset.y != 0)
					position.y -= RubberDelta(offset.y, viewBounds.height);
			}
			SetContentAnchoredPosition(position);
		}

		private static float RubberDelta(float overStretching, float viewSize)
		{
			return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
		}

		// After the drags of the frame: the content glides on with its velocity, slows down,
		// springs back when elastic, and the listeners hear of any move.
		protected virtual void LateUpdate()
		{
			if (m_Content == null)
				return;
			float deltaTime = Time.unscaledDeltaTime;
			Vector2 offset = CalculateOffset(Vector2.zero);
			// Unity skips the glide when deltaTime is 0; here it still runs, and an elastic axis
			// then loses its speed.
			if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
			{
				Vector2 position = contentPosition;
				float vx = m_Velocity.x, vy = m_Velocity.y;
				position.x += Glide(offset.x, ref vx, deltaTime);
				position.y += Glide(offset.y, ref vy, deltaTime);
				m_Velocity = new Vector2(vx, vy);
				if (m_MovementType == MovementType.Clamped)
					position += CalculateOffset(position - contentPosition);
				SetContentAnchoredPosition(position);
			}
			if (m_Dragging && m_Inertia && deltaTime > 0f)
			{
				Vector2 newVelocity = (contentPosition - m_PrevPosition) / deltaTime;
				m_Velocity += (newVelocity - m_Velocity) * Mathf.Min(1f, deltaTime * 10f);
			}
			if (contentPosition != m_PrevPosition || contentBounds != m_PrevContentBounds || viewBounds != m_PrevViewBounds)
			{
				m_OnValueChanged.Invoke(normalizedPosition);
				UpdatePrevData();
			}
		}

		private float Glide(float offset, ref float speed, float deltaTime)
		{
			// The elastic spring-back closes the fraction deltaTime/elasticity of the gap each
			// frame, while Unity uses Mathf.SmoothDamp: with offset 50, deltaTime 0.02 and
			// elasticity 0.1 the step is 10 and the speed 500; the speed is set to 0 once less
			// than 0.5 would remain.
			if (m_MovementType == MovementType.Elastic && offset != 0f)
			{
				float step = offset * Mathf.Min(1f, deltaTime / Mathf.Max(m_Elasticity, 0.0001f));
				speed = deltaTime > 0f && Mathf.Abs(offset - step) >= 0.5f ? step / deltaTime : 0f;
				return step;
			}
			if (!m_Inertia)
			{
				speed = 0f;
				return 0f;
			}
			speed *= Mathf.Pow(m_DecelerationRate, deltaTime);
			if (Mathf.Abs(speed) < 1f)
				speed = 0f;
			return speed * deltaTime;
		}

		private void UpdatePrevData()
		{
			m_PrevPosition = contentPosition;
			m_PrevViewBounds = viewBounds;
			m_PrevContentBounds = contentBounds;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Content != null)
				UpdatePrevData();
		}

		protected override void OnDisable()
		{
			m_Dragging = false;
			m_Velocity = Vector2.zero;
			base.OnDisable();
		}
	}
}
