/*
 * Event data for two-pointer pinch and rotate gestures, plus ExecuteEvents adapters that dispatch
 * them to IPinchHandler and IRotateHandler.
 */
namespace UnityEngine.EventSystems
{
	public class PinchEventData : BaseEventData
	{
		public PointerEventData[] data = new PointerEventData[2];
		public float pinchDelta;

		public PinchEventData(EventSystem ES, float d = 0f)
			: base(ES)
		{
			pinchDelta = d;
		}

		public Vector2 position
		{
			// Midpoint of the two pointers; for example, (0,0) and (100,50) give (50,25).
			get { return Vector2.Lerp(data[0].position, data[1].position, 0.5f); }
		}
	}

	public class RotateEventData : BaseEventData
	{
		public PointerEventData[] data = new PointerEventData[2];
		public float rotateDelta;

		public RotateEventData(EventSystem ES, float d = 0f)
			: base(ES)
		{
			rotateDelta = d;
		}
	}

	public static class MultiTouchModuleEvents
	{
		private static void Execute(IPinchHandler handler, BaseEventData eventData)
		{
			// ValidateEventData casts the base data to PinchEventData and rejects data of another
			// type.
			handler.OnPinch(ExecuteEvents.ValidateEventData<PinchEventData>(eventData));
		}

		private static void Execute(IRotateHandler handler, BaseEventData eventData)
		{
			handler.OnRotate(ExecuteEvents.ValidateEventData<RotateEventData>(eventData));
		}

		public static ExecuteEvents.EventFunction<IPinchHandler> pinchHandler
		{
			// The method group resolves to the Execute overload taking IPinchHandler, matching the
			// delegate's type.
			get { return Execute; }
		}

		public static ExecuteEvents.EventFunction<IRotateHandler> rotateHandler
		{
			get { return Execute; }
		}
	}
}
