using PearlsPeril.Cursor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.EventSystems {
	/// <summary>
	/// Extends the standalone input module so that pointer movement also drives the custom cursor.
	/// The cursor is checked only on some frames.
	/// </summary>
	public class MouseCursorInputModule : StandaloneInputModule {

		/// <summary>
		/// Injected custom mouse cursor service
		/// </summary>
		[MinMVC.Inject]
		public ICustomMouseCursorService customMouseCursorService;

		/// <summary>
		/// Interval based on frame count - updating the cursor every frame instead is 
		/// unnecessary and can be wasteful
		/// </summary>
		const int CURSOR_UPDATE_FRAME_INTERVAL = 8;

		/// <summary>
		/// Optimizing optimizing - don't check every frame if we aren't over a new element
		/// </summary>
		private GameObject previouslyCheckedGo;

		/// <summary>
		/// Tick each pointer to see if the cursor should change
		/// </summary>
		protected override void ProcessMove(PointerEventData pointerEvent) {

			// Base move handling runs every frame. Only the cursor check below is throttled.
			base.ProcessMove(pointerEvent);

			// With an interval of 8, the cursor is checked on frames 0, 8, 16 and so on, so a
			// cursor change can lag by up to 7 frames.
			if (Time.frameCount % CURSOR_UPDATE_FRAME_INTERVAL == 0) {

				 ProcessMouseCursor(pointerEvent);
			}
		}

		/// <summary>
		/// Processes the mouse cursor - check to see if we're over a new element, fetch the cursor
		/// and then set it
		/// </summary>
		void ProcessMouseCursor(PointerEventData pointerEvent) {

			// Null when the pointer is over nothing; the cursor then keeps whatever was last set.
			GameObject go = pointerEvent.pointerCurrentRaycast.gameObject;
			
			// Make sure the cursor should change or we aren't over a new element
			if (go == null || previouslyCheckedGo != null && previouslyCheckedGo == go) {
				return;
			}

			SetDesiredMouseCursor(pointerEvent, go);
		}

		/// <summary>
		/// Checks the game object for the custom cursor type and sets it
		/// </summary>
		void SetDesiredMouseCursor(PointerEventData pointerEvent, GameObject go) {

			ICursorHandler cursorHandler = go.GetComponent<ICursorHandler>();
			if (cursorHandler != null) {
				
				customMouseCursorService.SetCursor(cursorHandler.GetDesiredCursor(pointerEvent));
				// The cache is cleared so the handler is asked again on every check, because its
				// answer depends on the pointer event.
				previouslyCheckedGo = null;
			}
			// Check to see if we're a clickable element - otherwise default
			else if (go.GetComponentInParent<IPointerClickHandler>() != null) {

				// The lookup above searches parents, so a child graphic of a clickable element
				// also gets the select cursor.
				customMouseCursorService.SetCursor(CustomCursorType.Select);
				previouslyCheckedGo = go;
			}
			else {

				customMouseCursorService.SetCursor(CustomCursorType.Default);
				previouslyCheckedGo = go;
			}
		}
	}
}
