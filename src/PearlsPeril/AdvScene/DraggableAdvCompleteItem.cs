/*
 * Makes a UI item draggable by touch or mouse, turning Unity pointer callbacks into events. Each
 * handler does nothing while IsItemDraggable is false, except OnEndDrag, which always releases the
 * first-touch claim taken on pointer down. A drag starts a looping pulse tween, and ending it
 * stops the tween, hides the object and reports the drop point. MoveBack shows the object again
 * and tweens it back to its anchor before raising OnMovedBack.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using PearlsPeril.EventSystems;
using DG.Tweening;

namespace PearlsPeril.AdvScene
{
	public class DraggableAdvCompleteItem : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
	{

		public event Action<Vector2> OnTapDown = delegate {};
		public event Action<Vector2> OnTapUp = delegate {};
		public event Action OnDragBegin = delegate {};
		public event Action<Vector2> OnWasDragged = delegate {};
		public event Action<Vector2> OnDragEnd = delegate {};
		public event Action OnMovedBack = delegate {};

		bool isItemDraggable;
		public bool IsItemDraggable {
			get {
				return isItemDraggable;
			}
			// Snaps to the anchor on every set, true or false; before Start runs, rectTransform is
			// null and only the flag changes.
			set {
				if (rectTransform) {
					rectTransform.anchoredPosition = Vector2.zero;
				}
				isItemDraggable = value;
			} 
		}

		MultiTouchInputModule cachedInputModule;
		MultiTouchInputModule multiTouchSystem {
			get 
			{
				if (!cachedInputModule) {
					// The cast requires the current input module to be a MultiTouchInputModule;
					// the result is cached after the first lookup.
					cachedInputModule = (MultiTouchInputModule)EventSystem.current.currentInputModule;
				}
				return cachedInputModule;
			}
		}
		RectTransform rectTransform;

		[SerializeField]
		Canvas canvas = null;
		[SerializeField]
		Transform slotPanel = null;

		Vector2 accumulator;
		float verticalOffsetWhenDragged;
		bool dragStarted;

		void Start()
		{
			rectTransform = base.gameObject.GetComponent<RectTransform>();
			rectTransform.anchoredPosition = Vector2.zero;
			// Example: an item 200 units tall is drawn 50 units above the pointer while dragged.
			verticalOffsetWhenDragged = rectTransform.rect.size.y * 0.25f;
		}

		public void OnBeginDrag(PointerEventData eventData) 
		{ 
			if (!IsItemDraggable) {
				return;
			}

			dragStarted = true;
			accumulator = Vector2.zero;
			rectTransform.anchoredPosition = accumulator;
			// Moving the parent to the end of its siblings makes it draw above the other slots.
			rectTransform.parent.SetAsLastSibling();
			// Loops of -1 with Yoyo pulse the scale up to 1.15 and back every 0.35 seconds until
			// OnEndDrag kills the tween.
			rectTransform.DOScale(Vector3.one * 1.15f, 0.35f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
			OnDragBegin();
		}

		public void OnPointerDown (PointerEventData eventData)
		{
			if (!IsItemDraggable) {
				return;
			}

			multiTouchSystem.ToggleFirstTouch(true, this.gameObject);
			this.OnTapDown (eventData.position);
		}

		public void OnPointerUp (PointerEventData eventData)
		{
			if (!IsItemDraggable) {
				return;
			}

			this.OnTapUp (eventData.position);
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			if (!IsItemDraggable) {
				return;
			}

			Vector3 pos = Vector3.zero;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, eventData.position, null, out pos);

			rectTransform.position = new Vector3(pos.x, pos.y + verticalOffsetWhenDragged, rectTransform.position.z);

			// Reports the item's screen position, offset included, not the raw pointer.
			Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint (null, rectTransform.position);
			this.OnWasDragged(screenPoint);

		}
		
		/// <summary>
		/// Always releases the touch; it hides the item only when OnBeginDrag started a drag, even
		/// if draggability changed meanwhile.
		/// </summary>
		public void OnEndDrag(PointerEventData eventData)
		{
			multiTouchSystem.ToggleFirstTouch(false, null);

			if (!dragStarted) {
				return;
			}
			dragStarted = false;

			Vector2 endPosition = eventData.position;

			// DOKill(false) stops the pulse without completing it, so the scale is reset by hand.
			rectTransform.DOKill (false);
			rectTransform.localScale = Vector3.one;
			// Stays hidden until MoveBack; OnDragEnd gets the raw pointer position, without the
			// vertical offset.
			gameObject.SetActive(false);
			this.OnDragEnd(endPosition);
		}


		public void MoveBack() {
			gameObject.SetActive (true);
			
			rectTransform.DOAnchorPos (Vector2.zero, 0.25f, false).OnComplete (() => OnMovedBack());
		}
	}
}
