/*
 * Shows a collectable item's parts in a row of pooled images under a sliding cover. Parts fade in
 * as they are found, and once every part is found they are swapped for one draggable complete-item
 * image. UpdateWithItem starts UpdateWithItemRoutine, which waits until no other run is animating,
 * refreshes the part images, then closes and reopens the cover when the item or its completeness
 * has changed. Drag callbacks from the draggable item are forwarded as signals carrying
 * CurrentItem and a screen position, and taps switch the background between its two sprites.
 * MovePartToSlot flies temporary copies of a found part's sprites toward the matching slot image.
 */
using PearlsPeril.Shared;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Alsanor.Coroutines;
using Alsanor.Signals;
using DG;
using DG.Tweening;
using System.Linq;
using Shared.Audio;

namespace PearlsPeril.AdvScene {

	public class AdvItemSlot : ContextBehaviour {
		[SerializeField]
		private Image cover;
		[SerializeField]
		public Image completeItem;
		[SerializeField]
		private HorizontalLayoutGroup itemLayout;
		[SerializeField]
		private Image advItemPrefab;
		[SerializeField]
		private DraggableAdvCompleteItem draggableCompleteItem;
		[SerializeField]
		private Sprite[] bgSprites;
		private Image bgImage;
		/// <summary>
		/// Size of the image pool built in Awake; SetItems indexes the pool by part index, so an
		/// item's part count must stay within this.
		/// </summary>
		private const int MAX_ITEMS = 5;
		/// <summary>
		/// Completeness recorded at the end of the last routine run, compared against the new value
		/// to detect a change.
		/// </summary>
		private bool wasItemComplete;
		public AssetBundleAdvSceneCompleteItem CurrentItem{ 
			get;
			private set;
		}
		/// <summary>
		/// True while a routine runs; later runs wait each frame until it clears, so only one
		/// animates at a time.
		/// </summary>
		private bool isAnimating;
		private const float TWEEN_DURATION = 0.5f;

		public readonly PPSignal<AssetBundleAdvSceneCompleteItem,Vector2> CompleteItemDragEndSignal = new PPSignal<AssetBundleAdvSceneCompleteItem,Vector2> ();
		public readonly PPSignal<AssetBundleAdvSceneCompleteItem,Vector2> CompleteItemWasDraggedSignal = new PPSignal<AssetBundleAdvSceneCompleteItem,Vector2> ();
		public readonly PPSignal CompleteItemMovedBackSignal = new PPSignal ();

		private Image[] currentItemImages = new Image[5];
		private Vector2 currentpointerPosition;

		/// <summary>
		/// The prefab is hidden so it serves only as a template; each clone is parented with
		/// worldPositionStays false so it adopts the layout's local space, then starts hidden.
		/// </summary>
		private void Awake ()
		{
			advItemPrefab.gameObject.SetActive (false);
            for (int i = 0; i < MAX_ITEMS; i++)
            {
                Image itemSlotImage = Instantiate(advItemPrefab.gameObject).GetComponent<Image>();
                currentItemImages [i] = itemSlotImage;
				itemSlotImage.transform.SetParent (itemLayout.transform, false);
				itemSlotImage.gameObject.SetActive (false);
			}
			draggableCompleteItem.OnTapDown += HandlePointerDown;
			draggableCompleteItem.OnTapUp += HandlePointerUp;
			draggableCompleteItem.OnWasDragged += HandleWasDragged;
			draggableCompleteItem.OnDragEnd += HandleDragEnd;
			draggableCompleteItem.OnMovedBack += HandleMovedBack;
			bgImage = GetComponent<Image> ();
			// Starts on the index 0 (incomplete) background.
			SetBackgroundSprite (false);
		}

		/// <summary>
		/// Remembers where the press began so HandlePointerUp can tell a tap from a drag.
		/// </summary>
		private void HandlePointerDown (Vector2 pointerPosition)
		{
			currentpointerPosition = pointerPosition;
			SetBackgroundSprite (false);
		}

		private void HandlePointerUp (Vector2 pointerPosition)
		{
			// A release closer than 10 units to the press counts as a tap; for example, down at
			// (100,100) and up at (106,104) is about 7.2 apart, which restores the complete
			// background.
			int maxDistance = 10;
			if (Vector2.Distance (pointerPosition, currentpointerPosition) < maxDistance) {
				SetBackgroundSprite(true);
			}
		}

		private void HandleWasDragged (Vector2 screenPosition)
		{
			CompleteItemWasDraggedSignal.Dispatch (CurrentItem, screenPosition);
		}

		private void HandleDragEnd (Vector2 screenPosition)
		{
			CompleteItemDragEndSignal.Dispatch (CurrentItem, screenPosition);
		}

		private void HandleMovedBack ()
		{
			SetBackgroundSprite (true);
			CompleteItemMovedBackSignal.Dispatch ();
		}

		/// <summary>
		/// Index 1 is the complete look and index 0 the default, so bgSprites needs at least two
		/// entries.
		/// </summary>
		private void SetBackgroundSprite (bool isItemCompleted)
		{
			bgImage.SetSprite (bgSprites [isItemCompleted ? 1 : 0]);
		}

		/// <summary>
		/// Clearing CurrentItem makes previousItem null inside the routine, so a non-null item
		/// always differs and the cover closes and reopens; foundParts is null here, so
		/// completeness comes out false and SetItems dims every part to 0.25.
		/// </summary>
		public void Activate (float delay)
		{
			AssetBundleAdvSceneCompleteItem currentItem = CurrentItem;
			// set currentItem to null do force an update to active state
			CurrentItem = null;
			UpdateWithItem(currentItem, null, delay);
		}

		/// <summary>
		/// Coroutines cannot start on an object inactive in the hierarchy, so in that case only
		/// CurrentItem is stored and null is returned; images and cover are refreshed by a later
		/// call such as Activate.
		/// </summary>
		public Coroutine UpdateWithItem (AssetBundleAdvSceneCompleteItem completeItem, List<AssetBundleAdvObject> foundParts, float delay =0)
		{
			if(gameObject.activeInHierarchy)
				return StartCoroutine(UpdateWithItemRoutine(completeItem, foundParts, delay));
			else
				CurrentItem = completeItem;
			return null;
		}

		public IEnumerator UpdateWithItemRoutine (AssetBundleAdvSceneCompleteItem item, List<AssetBundleAdvObject> foundParts, float delay)
		{
			while (isAnimating) {
				yield return null;
			}
			isAnimating = true;
			AssetBundleAdvSceneCompleteItem previousItem = CurrentItem;
			CurrentItem = item;

			Tween tween = null;

			// Complete only with both a found-parts list and an item; a null list always counts as
			// incomplete.
			bool isItemComplete = foundParts != null && CurrentItem != null && CurrentItem.IsComplete (foundParts);
			if (CurrentItem == null) {
				draggableCompleteItem.IsItemDraggable = false;
				tween = MoveCover (CoverState.Closed);
			} else if (!isItemComplete || !wasItemComplete) {
				Tween setItems = SetItems (foundParts);
				if (setItems != null) {
					tween = setItems;
				}
			}

			// The delay starts after the tween was launched, so the two overlap rather than run
			// back to back.
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			}

			if (tween != null) {         
				yield return tween.WaitForCompletion ();
			}

			// The close, swap and reopen sequence runs only on a change of item or of
			// completeness. The complete image is set while the cover is closed, and a null item
			// leaves the cover closed.
			if (CurrentItem != previousItem || isItemComplete != wasItemComplete) {
				draggableCompleteItem.IsItemDraggable = false;
				yield return MoveCover (CoverState.Closed).WaitForCompletion ();
				if (isItemComplete) {
					SetCompleteItem (CurrentItem);
					Context.Get<AudioController> ().PlaySFX ("adv_item_complete.mp3", false,1f,1f);
				}
				if (CurrentItem != null) {
					yield return MoveCover (CoverState.Open).WaitForCompletion ();
				}
			}

			wasItemComplete = isItemComplete;
			isAnimating = false;
		}

		/// <summary>
		/// Hides the complete image and shows one pool image per part. A found part fades to full
		/// only if it was still at 0.25, so parts already shown do not fade again, while unfound
		/// parts are set to 0.25. Returns the last fade started, or null if none.
		/// </summary>
		private Tween SetItems (List<AssetBundleAdvObject> foundParts)
		{
			Tween tween = null;
			completeItem.gameObject.SetActive (false);
			SetBackgroundSprite (false);
			int i;
			for (i= 0; i < CurrentItem.parts.Count; i++) {
				AssetBundleAdvObject itemObject = CurrentItem.parts [i];
                Image itemSlotImage = currentItemImages [i];
				itemSlotImage.SetSprite (itemObject.partSprite);
				itemSlotImage.gameObject.SetActive (true);
				if (foundParts != null && foundParts.Contains (itemObject)) {
					if (itemSlotImage.color.a == 0.25f) {
						tween = itemSlotImage.DOFade (1f, 0.5f);
					}
				} else {
					itemSlotImage.SetAlpha (0.25f);
				}
			}
			// i now equals the part count, so every pool image past the item's parts is hidden.
			for(int j=i; j < currentItemImages.Length; j++) {
				currentItemImages [j].gameObject.SetActive (false);
			}
			return tween;
		}

		/// <summary>
		/// Enables dragging and hides all pooled part images so only the single complete sprite
		/// remains.
		/// </summary>
		private void SetCompleteItem (AssetBundleAdvSceneCompleteItem item)
		{
			draggableCompleteItem.IsItemDraggable = true;

			for (int i = 0; i < MAX_ITEMS; i++) {
				Image itemSlotImage = currentItemImages [i];
				itemSlotImage.gameObject.SetActive (false);
			}
			completeItem.SetSprite (item.completeSprite);
			completeItem.gameObject.SetActive (true);
			SetBackgroundSprite (true);

		}

		private Tween MoveCover(CoverState targetState)
		{
			float toPos = CoverPosY(targetState);
			// When the cover is already within 0.0001 of the target the duration is 0, yet a tween
			// is still returned so callers can always wait on it.
			return cover.transform.DOLocalMoveY (toPos, Mathf.Abs (toPos - cover.transform.localPosition.y) < 0.0001 ? 0 : TWEEN_DURATION);
		}

		private enum CoverState
		{
			Closed, Open
		}

		/// <summary>
		/// Closed maps to 0 and Open to minus the cover height; with a height of 120, Open is -120,
		/// sliding the cover fully down.
		/// </summary>
		private float CoverPosY (CoverState targetState)
		{
			return (targetState == CoverState.Open ? 1 : 0) * cover.rectTransform.rect.height * -1;
		}

		/// <summary>
		/// startPos needs an entry for each sprite in part.itemSprites; the first entry is the
		/// root, and each copy keeps its offset from it. The target is the layout child, inactive
		/// ones included, whose sprite name equals part.itemName, falling back to this slot's
		/// position. Each copy moves and fades over 0.5 s and is destroyed when the move completes.
		/// </summary>
		public void MovePartToSlot (AssetBundleAdvObject part, List<Vector3> startPos)
		{
			Vector3 foundRootPos = startPos [0];
			for (int i = 0; i < part.itemSprites.Count; i++) {
				GameObject imageObject = CreateChild(transform.parent.gameObject);
				Image image = imageObject.GetComponent<Image> ();
				image.SetSprite(part.itemSprites[i].sprite);
				image.SetNativeSize ();
				image.rectTransform.position = startPos [i];
				var offsetPos = startPos [i] - foundRootPos;
				bool predicate (Image img)
				{
					return img.sprite != null && img.sprite.name == part.itemName;
				}
				Image positionImage = itemLayout.GetComponentsInChildren<Image> (true).FirstOrDefault (predicate);
				Vector3 targetPosition = positionImage != null ? positionImage.transform.position : transform.position;
				imageObject.transform.DOMove (targetPosition + offsetPos, 0.5f).OnComplete (() => Destroy (imageObject));
				image.DOFade (0, 0.5f).SetEase (Ease.InExpo);
			}
		}

		public void MoveCompleteItemBackToSlot ()
		{
			draggableCompleteItem.MoveBack ();
		}

		private GameObject CreateChild(GameObject parent)
		{
			GameObject go = new GameObject("Pussy", typeof(Image));
			go.transform.SetParent(parent.transform);
			// Copying the parent's layer keeps the copy visible to the same cameras.
			go.layer = parent.layer;

			return go;
		}
	}
}
