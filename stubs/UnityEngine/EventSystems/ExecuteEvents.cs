// Stand-in for the Unity engine: ExecuteEvents, which delivers an event to the handlers on a game object.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Each named delegate wraps an Execute overload that casts the data to the type its handler
	/// expects and throws ArgumentException on a mismatch; Execute runs a delegate on every
	/// eligible handler of one object, and the hierarchy methods walk up the parents to the first
	/// object that has one.
	/// </summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			if (!(data is T))
				throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
			return data as T;
		}

		static void Execute(IPointerEnterHandler handler, BaseEventData eventData) { handler.OnPointerEnter(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IPointerExitHandler handler, BaseEventData eventData) { handler.OnPointerExit(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IPointerDownHandler handler, BaseEventData eventData) { handler.OnPointerDown(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IPointerUpHandler handler, BaseEventData eventData) { handler.OnPointerUp(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IPointerClickHandler handler, BaseEventData eventData) { handler.OnPointerClick(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IInitializePotentialDragHandler handler, BaseEventData eventData) { handler.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IBeginDragHandler handler, BaseEventData eventData) { handler.OnBeginDrag(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IDragHandler handler, BaseEventData eventData) { handler.OnDrag(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IEndDragHandler handler, BaseEventData eventData) { handler.OnEndDrag(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IDropHandler handler, BaseEventData eventData) { handler.OnDrop(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IScrollHandler handler, BaseEventData eventData) { handler.OnScroll(ValidateEventData<PointerEventData>(eventData)); }

		static void Execute(IUpdateSelectedHandler handler, BaseEventData eventData) { handler.OnUpdateSelected(eventData); }

		static void Execute(ISelectHandler handler, BaseEventData eventData) { handler.OnSelect(eventData); }

		static void Execute(IDeselectHandler handler, BaseEventData eventData) { handler.OnDeselect(eventData); }

		static void Execute(IMoveHandler handler, BaseEventData eventData) { handler.OnMove(ValidateEventData<AxisEventData>(eventData)); }

		static void Execute(ISubmitHandler handler, BaseEventData eventData) { handler.OnSubmit(eventData); }

		static void Execute(ICancelHandler handler, BaseEventData eventData) { handler.OnCancel(eventData); }

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = Execute;
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = Execute;
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = Execute;
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = Execute;
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = Execute;
		public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = Execute;
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = Execute;
		public static EventFunction<IDragHandler> dragHandler { get; } = Execute;
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = Execute;
		public static EventFunction<IDropHandler> dropHandler { get; } = Execute;
		public static EventFunction<IScrollHandler> scrollHandler { get; } = Execute;
		public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = Execute;
		public static EventFunction<ISelectHandler> selectHandler { get; } = Execute;
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = Execute;
		public static EventFunction<IMoveHandler> moveHandler { get; } = Execute;
		public static EventFunction<ISubmitHandler> submitHandler { get; } = Execute;
		public static EventFunction<ICancelHandler> cancelHandler { get; } = Execute;

		// The handlers are the enabled behaviours of the target that implement T; a disabled
		// or inactive component receives nothing, as in Unity.
		static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
		{
			var results = new List<T>();
			if (go == null || !go.activeInHierarchy)
				return results;
			foreach (Component c in go.GetComponents<Component>())
				if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
					results.Add(handler);
			return results;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = GetEventList<T>(target);
			// A handler that throws stops delivery and the exception reaches the caller, whereas
			// Unity catches and logs each handler's exception and goes on to the next.
			foreach (T handler in handlers)
				functor(handler, eventData);
			return handlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction))
					return t.gameObject;
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return GetEventList<T>(go).Count > 0;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject))
					return t.gameObject;
			return null;
		}
	}
}
