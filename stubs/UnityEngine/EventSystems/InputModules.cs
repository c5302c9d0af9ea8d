// Stand-in for the Unity engine: the input modules that turn pointers into events. No device is read.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		private EventSystem m_EventSystem;

		private BaseEventData m_BaseEventData;

		protected EventSystem eventSystem { get { return m_EventSystem; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystem = GetComponent<EventSystem>();
			m_EventSystem.UpdateModules();
		}

		protected override void OnDisable()
		{
			m_EventSystem.UpdateModules();
			base.OnDisable();
		}

		public abstract void Process();

		protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
		{
			if (g1 == null || g2 == null)
				return null;
			for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
				for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
					if (t1 == t2)
						return t1.gameObject;
			return null;
		}

		// Sends exit to the objects the pointer left and enter to the ones it reached, stopping
		// at the root that the old and the new target share.
		protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
		{
			if (newEnterTarget == null || currentPointerData.pointerEnter == null)
			{
				foreach (GameObject hovered in currentPointerData.hovered)
					ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
				currentPointerData.hovered.Clear();
				if (newEnterTarget == null)
				{
					currentPointerData.pointerEnter = null;
					return;
				}
			}
			if (currentPointerData.pointerEnter == newEnterTarget)
				return;
			GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
			if (currentPointerData.pointerEnter != null)
			{
				for (Transform t = currentPointerData.pointerEnter.transform; t != null && (commonRoot == null || t != commonRoot.transform); t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
					currentPointerData.hovered.Remove(t.gameObject);
				}
			}
			currentPointerData.pointerEnter = newEnterTarget;
			for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
				currentPointerData.hovered.Add(t.gameObject);
			}
		}

		protected virtual BaseEventData GetBaseEventData()
		{
			if (m_BaseEventData == null)
				m_BaseEventData = new BaseEventData(eventSystem);
			m_BaseEventData.Reset();
			return m_BaseEventData;
		}

		public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }

		public virtual void DeactivateModule() { }

		public virtual void ActivateModule() { }

		public virtual void UpdateModule() { }
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;
		public const int kMouseRightId = -2;
		public const int kMouseMiddleId = -3;
		public const int kFakeTouchesId = -4;

		protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

		protected bool GetPointerData(int id, out PointerEventData data, bool create)
		{
			if (!m_PointerData.TryGetValue(id, out data) && create)
			{
				data = new PointerEventData(eventSystem) { pointerId = id };
				m_PointerData.Add(id, data);
				return true;
			}
			return false;
		}

		protected void RemovePointerData(PointerEventData data) { m_PointerData.Remove(data.pointerId); }

		protected virtual void ProcessMove(PointerEventData pointerEvent)
		{
			HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
		}

		private static bool ShouldStartDrag(Vector2 pressPos, Vector2 currentPos, float threshold, bool useDragThreshold)
		{
			return !useDragThreshold || (pressPos - currentPos).sqrMagnitude >= threshold * threshold;
		}

		protected virtual void ProcessDrag(PointerEventData pointerEvent)
		{
			// Unity's ProcessDrag also returns early when the pointer has not moved since the last
			// frame or the cursor is locked. This stub checks only for a drag target, so a pointer
			// that is already dragging gets OnDrag on every Process call, even when it stands
			// still.
			if (pointerEvent.pointerDrag == null)
				return;
			if (!pointerEvent.dragging && ShouldStartDrag(pointerEvent.pressPosition, pointerEvent.position, eventSystem.pixelDragThreshold, pointerEvent.useDragThreshold))
			{
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
				pointerEvent.dragging = true;
			}
			if (pointerEvent.dragging)
			{
				if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
				{
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
					pointerEvent.eligibleForClick = false;
					pointerEvent.pointerPress = null;
					pointerEvent.rawPointerPress = null;
				}
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
			}
		}

		protected void ClearSelection()
		{
			BaseEventData baseEventData = GetBaseEventData();
			foreach (PointerEventData pointer in m_PointerData.Values)
				HandlePointerExitAndEnter(pointer, null);
			m_PointerData.Clear();
			eventSystem.SetSelectedGameObject(null, baseEventData);
		}

		protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
		{
			GameObject selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
			if (selectHandlerGO != eventSystem.currentSelectedGameObject)
				eventSystem.SetSelectedGameObject(null, pointerEvent);
		}
	}

	public class StandaloneInputModule : PointerInputModule
	{
		public override void DeactivateModule()
		{
			base.DeactivateModule();
			ClearSelection();
		}

		// The stand-in has no mouse or touch screen: Process sends the selected object its
		// update and moves and drags the pointers that the module already knows.
		public override void Process()
		{
			if (eventSystem.currentSelectedGameObject != null)
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
			foreach (PointerEventData pointer in new List<PointerEventData>(m_PointerData.Values))
			{
				ProcessMove(pointer);
				ProcessDrag(pointer);
			}
		}
	}
}
