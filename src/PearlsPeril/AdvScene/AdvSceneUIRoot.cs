/*
 * Runs the adventure-scene HUD: item slots, the hint button, the dialogue bubble and a zoomed-area
 * frame, with user actions passed outward through events and signals. Start hides the zoomed area
 * and dialogue, shows the hint button that hintsService selects, wires its click and leaves it
 * disabled. GameplayStarted then enables it, connects each slot's drag signals to this root's own
 * signals and activates the slots in turn. DoUpdateSlots gives each findable item the slot already
 * showing it or the next free one, and empties the slots left over.
 */
using PearlsPeril.HOScene;
using PearlsPeril.Shared;
using PearlsPeril.GameScenes;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using Alsanor.Signals;
using Alsanor.MinMVC;

namespace PearlsPeril.AdvScene 
{
	public class AdvSceneUIRoot : AGameSceneUIRoot 
	{
		[Inject]
		public IHintsService hintsService;

		public SkipButton skipButton;
		public RectTransform zoomedArea;
		public Button closeZoomedAreaButton;

		[SerializeField]
		AdvItemSlot[] slots = null;
		[SerializeField]
		RectTransform dialogue = null;
		[SerializeField]
		HOHintButton hintButton = null;
		[SerializeField]
		HOHintButton oldHintButton = null;
		[SerializeField]
		Animation closeZoomedAreaHint = null;
		[SerializeField]
		Transform slotsPanel = null;
		[SerializeField]
		Transform hintTransform = null;
		[SerializeField]
		CanvasGroup canvasGroup = null;

		/// <summary>
		/// Slot drags reach these relays only after GameplayStarted connects each slot.
		/// </summary>
		public readonly PPSignal<AssetBundleAdvSceneCompleteItem, Vector2> completeItemDragEndSignal = new PPSignal<AssetBundleAdvSceneCompleteItem, Vector2>();
		public readonly PPSignal<AssetBundleAdvSceneCompleteItem, Vector2> completeItemWasDraggedSignal = new PPSignal<AssetBundleAdvSceneCompleteItem, Vector2>();

		public event Action OnHideZoomedArea = delegate {};
		public event Action<Vector2, Vector2> OnZoomedAreaFrameChanged = delegate {};
		public event Action HintPressed = delegate {};
		
		/// <summary>
		/// Looked up with GetComponent on every access rather than cached.
		/// </summary>
		public AdvSceneHintDialogueController DialogueController {
			get {
				return dialogue.gameObject.GetComponent<AdvSceneHintDialogueController>();
			}
		}

		/// <summary>
		/// Reads the flag on each access, while Start wires OnClick only on the button chosen at
		/// that moment.
		/// </summary>
		HOHintButton HintButton {
			get {
				return hintsService.IsFeatureEnabled ? hintButton : oldHintButton;
			}
		}

		public CanvasGroup CanvasGroup {
			get {
				return this.canvasGroup;
			}
		}

		void Start() 
		{
			zoomedArea.gameObject.SetActive(false);
			dialogue.gameObject.SetActive(false);
			// Exactly one of the two buttons is active, the same one the HintButton property
			// returns.
			oldHintButton.gameObject.SetActive(!hintsService.IsFeatureEnabled);
			hintButton.gameObject.SetActive(hintsService.IsFeatureEnabled);

			HintButton.OnClick.AddListener(OnHintPressed);
			// Stays disabled until GameplayStarted.
			HintButton.SetEnabled(false);
			closeZoomedAreaButton.onClick.AddListener(delegate {
				OnHideZoomedArea();
			});
			ScaleUiIfNeeded();
		}

		protected override void HandleBackButton() {
			// A visible pause button opens the pause screen; once it is hidden, as
			// SetGameplayUiForChapterZero does, back loads the quit screen instead.
			if (pauseButton.gameObject.activeInHierarchy) {
				sceneManager.Get<HOScenePauseUIRoot>().Show();
			}
			else {
				sceneManager.LoadScene<PearlsPeril.Shared.QuitGameUIRoot>(true);
			}
		}

		public void SetGameplayUiForChapterZero()
		{
			skipButton.gameObject.SetActive(false);
			hintTransform.gameObject.SetActive(false);
			pauseButton.gameObject.SetActive(false);
			CanvasGroup.alpha = 1;
		}

		public void ShowSlotPanel(bool state){
			slotsPanel.gameObject.SetActive(state);
		}

		void ScaleUiIfNeeded()
		{
			//Scale up UI because we have too much spacer if ratio above 3:2
			var ratio = (float)Screen.width / (float)Screen.height;
			// Example: 1920x1080 gives 1.78, above 1.5, so slots shrink to 85% and the hint area
			// grows to 120%; 1024x768 gives 1.33 and keeps the default scale.
			if (ratio > 3.0f / 2.0f)
			{
				slotsPanel.transform.localScale = new Vector3(0.85f, 0.85f, 1);
				hintTransform.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			}
		}

		public void ShowZoomedAreaFrame() 
		{
			closeZoomedAreaHint.gameObject.SetActive(false);
			zoomedArea.gameObject.SetActive(true);
			// With a null camera the world position's x and y are used directly as screen
			// coordinates.
			Vector2 centerScreenPos = RectTransformUtility.WorldToScreenPoint(null, new Vector2(zoomedArea.transform.position.x, zoomedArea.transform.position.y));	
			Vector3[] worldCorners = new Vector3[4]; 	
			zoomedArea.GetWorldCorners(worldCorners);

			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2 is
			// the top-right corner, sent to listeners along with the center.
			Vector3 outerCornerPosition = worldCorners[2];
			outerCornerPosition = RectTransformUtility.WorldToScreenPoint(null, outerCornerPosition);

			OnZoomedAreaFrameChanged(centerScreenPos, outerCornerPosition);
		}

		public void GameplayStarted () {
			HintButton.SetEnabled(true);
			float startTime = 0.0f;
			foreach (var slot in this.slots) {
				slot.CompleteItemWasDraggedSignal.AddListener(this.completeItemWasDraggedSignal.Dispatch);
				slot.CompleteItemDragEndSignal.AddListener (this.completeItemDragEndSignal.Dispatch);
				// Post-increment staggers activation in array order: delays of 0, 0.3, 0.6 seconds
				// and so on.
				slot.Activate (startTime++ * 0.3f);
			}
		}

		public void HideZoomedAreaFrame() 
		{
			zoomedArea.gameObject.SetActive(false);
		}

		public void MovePartToSlot(AssetBundleAdvObject part, Camera camera)
		{
			// A slot must be showing the item that owns this part; Array.Find otherwise yields
			// null.
			AdvItemSlot matchedSlot = Array.Find(slots, (AdvItemSlot s) => s.CurrentItem != null && s.CurrentItem.parts.Contains(part));
			Canvas canvas = GetComponentInChildren<Canvas>();

			// One canvas position per item sprite, each converted from its world position through
			// the given camera.
			matchedSlot.MovePartToSlot(part, part.itemSprites.ConvertAll(p => UIExtensions.WorldToCanvasWorldSpace(canvas, p.transform.position, camera)));
		}

		public void MoveCompleteItemBackToSlot(AssetBundleAdvSceneCompleteItem completeItem)
		{
			AdvItemSlot matchedSlot = Array.Find(slots, (AdvItemSlot s) => s.CurrentItem == completeItem);
			matchedSlot.MoveCompleteItemBackToSlot();
		}

		public void UpdateSlots (List<AssetBundleAdvSceneCompleteItem> findableItems, List<AssetBundleAdvObject> foundParts) {
			// Drops the returned coroutines, for callers that need not wait on the slots.
			DoUpdateSlots (findableItems, foundParts);
		}

		public List<Coroutine> DoUpdateSlots(List<AssetBundleAdvSceneCompleteItem> findableItems, List<AssetBundleAdvObject> foundParts) 
		{
			// A copy, so slots can be struck off as they get an item; whatever remains is emptied
			// below.
			List<AdvItemSlot> remainingSlots = slots.ToList();
			List<Coroutine> returnList = new List<Coroutine> ();
			foreach (var item in findableItems) 
			{
				AdvItemSlot slotDisplayingItem = SlotDisplayingItem (item);
				if (slotDisplayingItem == null) {
					// Example: slot 0 shows A and B is new, so A keeps slot 0 and B takes the
					// first slot that is empty or holds a completed item that is no longer
					// findable; if none qualifies, NextFreeSlot throws.
					slotDisplayingItem = NextFreeSlot (findableItems, foundParts);
				}
				returnList.Add (slotDisplayingItem.UpdateWithItem (item, foundParts, 0));
				remainingSlots.Remove (slotDisplayingItem);
			}

			foreach (var slot in remainingSlots) {
				// A null item clears the slot.
				returnList.Add (slot.UpdateWithItem (null, null, 0));
			}

			return returnList;
		}

		public AdvItemSlot SlotDisplayingItem(AssetBundleAdvSceneCompleteItem completeItem) {
			foreach (var slot in slots) {
				// Compares references, so passing null returns the first empty slot.
				if (slot.CurrentItem == completeItem) {
					return slot;
				}
			}
			return null;
		}

		AdvItemSlot NextFreeSlot(List<AssetBundleAdvSceneCompleteItem> findableItems, List<AssetBundleAdvObject> foundParts) 
		{
			foreach (var slot in slots) 
			{	
				if (slot.CurrentItem == null || (slot.CurrentItem.IsComplete(foundParts) && !findableItems.Contains(slot.CurrentItem))) {
					return slot;
				}
			}
			throw new UnityException("Could not find free slot in adventure scene");
		}

		void OnHintPressed() {
			HintPressed();
		}

		public void UpdateHintCooldown(float progress, int timeRemaining) {
			HintButton.SetCooldownProgress(progress, timeRemaining);
		}

		public void SpawnZoomedAreaCloseHint() {
			closeZoomedAreaHint.gameObject.SetActive (true);
			// Rewind before Play restarts the hint from its first frame even if it is still
			// playing.
			closeZoomedAreaHint.Rewind ();
			closeZoomedAreaHint.Play ();
		}

		public void UpdateDialogue(string text) {
			// Shows text that hides automatically again, with no override sprite and no vertical
			// shift.
			UpdateDialogue(text, true, null, 0);
		}

		public void UpdateDialogue(string text, bool hideAutomaticallyAgain, Sprite overrideSprite, float moveVerticallyBy) {
			// A null text hides the dialogue instead of showing it.
			if (text == null) {
				DialogueController.Hide ();
				return;
			}

			DialogueController.Show (text, hideAutomaticallyAgain, overrideSprite, moveVerticallyBy);
		}
	}
}
