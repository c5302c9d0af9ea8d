/*
 * Runs a scripted first-play tutorial in one adventure scene: after the tap-to-start signal it
 * walks through a fixed list of steps, each pointing an arrow at one object, showing an optional
 * localized hint and waiting for the controller to report that object as triggered. Drag steps
 * instead animate a hand carrying a complete item from its UI slot onto a target object, replaying
 * until the drag succeeds. Steps restrict the controller to one clickable object id and clear it
 * afterwards. Awake injects the services Start needs; the component removes itself when the
 * tutorial does not apply.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.AdvScene
{
	public class AdvSceneTutorial : ContextBehaviour
	{
		private const string FIRST_ADV_SCENE_ID = "01-01-06";
		private const string BASE_LOCA_KEY = "tutorial.pearlnew";
		/// <summary>
		/// Passed to the hint dialogue as moveVerticallyBy, lifting the bubble 500 units above its
		/// default position for the steps that use it.
		/// </summary>
		private const float OFFSET_TOP_HINT = 500f;

		/// <summary>
		/// Distance GetColliderPosition moves the arrow tip away from the target collider's center,
		/// against the arrow direction.
		/// </summary>
		[SerializeField] private float offset;
		[SerializeField] private Sprite dragHandIdle;
		[SerializeField] private Sprite dragHandPick;

		private AdvSceneController controller;
		private readonly Vector2 dragHandPivot = new Vector2(.2f, .65f);
		/// <summary>
		/// Read in Awake, so later screen size changes do not move the hand
		/// start point.
		/// </summary>
		private Vector3 dragHandStartposition;

		private AdvSceneHintDialogueController hintController;
		private GameSceneLocalization localization;
		private TutorialOverlayRoot overlay;
		private AdvSceneUIRoot uiRoot;
		private GameObject dragHand;
		private GameObject draggedItem;
		private System.Collections.Generic.List<AssetBundleAdvObject> objects;

		[Inject]
		public ISceneService sceneService;

		[Inject]
		public Alsanor.UnityFramework.ISceneManager sceneManager;

		private void Awake()
		{
			dragHandStartposition = new Vector3(Screen.width * .75f, Screen.height * .25f, 0);
			Context.Inject(this);
		}

		void Start()
		{
			// The tutorial runs only when the loaded scene id equals FIRST_ADV_SCENE_ID and the
			// first adventure scene is not yet completed; otherwise Destroy(this) removes just
			// this component, not the GameObject.
			var isFirstScene = GetComponent<AdvSceneGameRoot>().sceneIdToLoad == FIRST_ADV_SCENE_ID;
			var hasPlayedFirstAdvScene = sceneService.HasCompletedFirstAdvScene;

			if (!hasPlayedFirstAdvScene && isFirstScene)
			{
				StartCoroutine(TutorialRoutine());
			}
			else
			{
				Destroy(this);
			}
		}

		private IEnumerator TutorialRoutine()
		{
			// The overlay load starts before the wait for tap-to-start and runs meanwhile;
			// yielding tutRoot afterwards waits for whatever loading remains.
			Wooroutine<TutorialOverlayRoot> tutRoot = sceneManager.LoadScene<TutorialOverlayRoot>(true);
			
			yield return AwaitSignal.WaitFor(sceneManager.Get<AdvSceneGameRoot>().tapToStartPressedSignal);

			yield return tutRoot;

			this.controller = GetComponent<AdvSceneController>();
			this.uiRoot = sceneManager.Get<AdvSceneUIRoot>();
			this.hintController = uiRoot.DialogueController;
			this.objects = controller.GetObjects();
			TutorialOverlayRoot result = tutRoot.ReturnValue;
			this.overlay = result;
			// A camera with higher depth renders later, so this puts the overlay camera's output
			// after cameras of lower depth.
			overlay.GetComponentInChildren<Canvas>().worldCamera.depth = 2;

			localization = controller.HintController.Localization;

			// Each yield waits for one step to end before the next starts, so this list is the
			// order the player must act in. Keys are built by concatenation: BASE_LOCA_KEY + 1
			// gives "tutorial.pearlnew1".
			yield return ShowHint("camera1", BASE_LOCA_KEY + 1, ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowObject("camera2", ArrowManager.ArrowOrientation.LeftToRight);
			yield return ShowHint("juicecomp2", BASE_LOCA_KEY + 2, ArrowManager.ArrowOrientation.TopToBottom, offset: OFFSET_TOP_HINT);
			yield return ShowObject("juicecomp1", ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowObject("table", ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowHandAnimation("juicecomp", "juicer");
			yield return ShowObject("cocktail2", ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowHint("machete1", BASE_LOCA_KEY + 3, ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowObject("machete2", ArrowManager.ArrowOrientation.RightToLeft);
			yield return ShowHandAnimation("machete", "coconuts");
			yield return ShowObject("cocktail3", ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowHint("cocktail1", BASE_LOCA_KEY + 4, ArrowManager.ArrowOrientation.TopToBottom, offset: OFFSET_TOP_HINT);
			yield return ShowObject("agnes", ArrowManager.ArrowOrientation.LeftToRight);
			yield return ShowHandAnimation("cocktail", "emptydrink");
			yield return ShowObject("camera3", ArrowManager.ArrowOrientation.TopToBottom);
			yield return ShowHandAnimation("camera", "tripod");

			yield return null;
		}

		private Coroutine ShowHint(string itemName, string locaKey, ArrowManager.ArrowOrientation orientation, float offset = 0f)
		{
			// A null or empty key skips the bubble. The hint is shown without auto-hide and stays
			// until ShowObjectRoutine hides it once the target is triggered.
			if (!locaKey.IsNullOrEmpty())
			{
				var hint = localization.items[locaKey];
				hintController.Show(hint, false, null, offset);
			}

			return ShowObject(itemName, orientation);
		}

		private Coroutine ShowObject(string itemName, ArrowManager.ArrowOrientation orientation)
		{
			return StartCoroutine(ShowObjectRoutine(itemName, orientation));
		}

		private IEnumerator ShowObjectRoutine(string itemName, ArrowManager.ArrowOrientation orientation)
		{
			// Limits the step to one clickable id with dragging disabled; both are reset, and hint
			// and arrow hidden, only after objectTriggeredSignal fires.
			controller.ObjectIdToClick = itemName;
			controller.IsDragInteractionDisabled = true;
			overlay.ShowArrow(GetColliderPosition(itemName, orientation), orientation, controller.CameraForRaycasts());
			yield return AwaitSignal.WaitFor(controller.objectTriggeredSignal);
			controller.ObjectIdToClick = null;
			hintController.Hide();
			overlay.HideArrow();
			controller.IsDragInteractionDisabled = false;
		}

		private Coroutine ShowHandAnimation(string fromName, string toName)
		{
			// Here the drop target, not the dragged item, becomes the clickable id. First throws
			// if no entry carries the name, so every name used in TutorialRoutine must exist in
			// the scene data.
			controller.ObjectIdToClick = toName;

			AssetBundleAdvObject toItem = objects.First(obj => obj.itemName == toName);

			AssetBundleAdvSceneCompleteItem fromItem = controller.GetCompleteItems().First(obj => obj.itemName == fromName);

			return StartCoroutine(ShowHandAnimationRoutine(fromItem, toItem));
		}

		private Vector3 GetColliderPosition(string itemName, ArrowManager.ArrowOrientation orientation)
		{
			PolygonCollider2D collider2D = objects
			.Where(obj => obj.itemName == itemName)
			.Select(obj => obj.hitCollider).First();

			Vector3 pos = collider2D.bounds.center;

			// The tip is shifted back along the arrow's direction: TopToBottom with center y 3 and
			// offset 1 gives y 4, just above the target. Other orientations leave the center
			// unchanged.
			switch (orientation)
			{
				case ArrowManager.ArrowOrientation.BottomToTop:
					pos = pos.NewVectorWithY(pos.y - offset);
					break;
				case ArrowManager.ArrowOrientation.RightToLeft:
					pos = pos.NewVectorWithX(pos.x + offset);
					break;
				case ArrowManager.ArrowOrientation.LeftToRight:
					pos = pos.NewVectorWithX(pos.x - offset);
					break;
				case ArrowManager.ArrowOrientation.TopToBottom:
					pos = pos.NewVectorWithY(pos.y + offset);
					break;
				default:
					break;
			}

			return pos;
		}

		private IEnumerator ShowHandAnimationRoutine(AssetBundleAdvSceneCompleteItem completeItem, AssetBundleAdvObject toItem)
		{
			var slot = uiRoot.SlotDisplayingItem(completeItem);
			var success = false;
			// success changes only through this once-listener, so the loop replays the hand after
			// every drag end, failed ones included, with a 2 second pause between replays.
			controller.objectTriggeredSignal.AddListenerOnce(() => { success = true; });

			while (!success)
			{
				ShowDragHand(slot, toItem);
				yield return slot.CompleteItemDragEndSignal.Await();
				yield return new WaitForSeconds(2f);
			}

			controller.ObjectIdToClick = null;

			Destroy(draggedItem);
			Destroy(dragHand);
		}

		private void ShowDragHand(AdvItemSlot slot, AssetBundleAdvObject advObject)
		{
			// With no collider there is nothing to point at, so both signals are dispatched
			// directly; the trigger dispatch sets success in ShowHandAnimationRoutine's listener.
			if (advObject.hitCollider == null)
			{
				slot.CompleteItemDragEndSignal.Dispatch(slot.CurrentItem, slot.completeItem.transform.position);
				controller.objectTriggeredSignal.Dispatch();
				return;
			}

			// The target is converted to a screen point because the hand and ghost item are moved
			// to it as children of the UI canvas.
			Vector3 itemScreenPosition = controller.CameraForRaycasts().WorldToScreenPoint(advObject.hitCollider.gameObject.transform.position);
			Vector3 slotPosition = slot.completeItem.transform.position;
			var canvas = uiRoot.GetComponentInChildren<Canvas>();
			Sprite sprite = slot.CurrentItem.completeSprite;
			// The ghost copy is made once and reused by later replays; raycastTarget false keeps
			// it from catching pointer input meant for the real slot.
			if (draggedItem == null)
			{
				draggedItem = Instantiate(slot.completeItem.gameObject);
				draggedItem.SetActive(true);
				draggedItem.transform.SetParent(canvas.transform, false);
				var itemImageComponent = draggedItem.GetComponent<Image>();
				itemImageComponent.raycastTarget = false;
				itemImageComponent.SetSprite(sprite);
			}

			dragHand = new GameObject("Hand");
			dragHand.AddComponent<Image>();
			dragHand.GetComponent<Image>().SetSprite(dragHandIdle);
			dragHand.GetComponent<Image>().raycastTarget = false;
			dragHand.transform.GetRectTransform().pivot = dragHandPivot;
			dragHand.transform.SetParent(canvas.transform);
			dragHand.transform.localScale = Vector3.one;
			dragHand.transform.position = dragHandStartposition;
			Image dragHandImageComponent = dragHand.GetComponent<Image>();
			dragHandImageComponent.SetAlpha(0f);
			dragHandImageComponent.SetNativeSize();
			dragHand.gameObject.SetActive(true);

			Transform draggedItemTransform = draggedItem.transform;
			Vector3 originalScale = draggedItem.transform.localScale;
			Vector3 bigScale = draggedItem.transform.localScale;
			// Each axis shrinks by 0.1, so a scale of 1 pulses to 0.9 and back.
			bigScale.Set(bigScale.x - .1f, bigScale.y - .1f, bigScale.z - .1f);

			Image dragItemImageComponent = draggedItem.GetComponent<Image>();
			dragItemImageComponent.SetAlpha(0f);

			// Timeline per loop: hand fade-in ends at 1.25 s, hand reaches the slot at 3.25, first
			// pulse ends 3.75, pause to 4.0; the item moves from 4.0 to 6.0 while the hand move
			// inserted at 4 runs alongside; second pulse ends 6.5, hand fades out by 7.5.
			// SetLoops(-1) repeats this without end.
			var tweenSequence = DOTween.Sequence();

			tweenSequence.AppendCallback(() =>
			{
				draggedItemTransform.position = slot.completeItem.transform.position;
			});
			tweenSequence.AppendInterval(.25f);
			tweenSequence.Append(dragHandImageComponent.DOFade(1f, 1f));
			tweenSequence.AppendCallback(() =>
			{
				dragHandImageComponent.SetSprite(dragHandIdle);
			});

			tweenSequence.Append(dragHand.transform.DOMove(slotPosition, 2f));

			tweenSequence.AppendCallback(() =>
			{
				dragHandImageComponent.SetSprite(dragHandPick);
			});

			tweenSequence.AppendCallback(() =>
			{
				dragItemImageComponent.SetAlpha(1f);
			});

			tweenSequence.Append(draggedItemTransform.DOScale(bigScale, .25f));
			tweenSequence.Append(draggedItemTransform.DOScale(originalScale, .25f));

			tweenSequence.AppendInterval(.25f);

			tweenSequence.Append(draggedItemTransform.DOMove(itemScreenPosition, 2f));
			tweenSequence.Insert(4f, dragHand.transform.DOMove(itemScreenPosition, 2f));

			tweenSequence.Append(draggedItemTransform.DOScale(bigScale, .25f));
			tweenSequence.Append(draggedItemTransform.DOScale(originalScale, .25f));

			tweenSequence.AppendCallback(() =>
			{
				dragItemImageComponent.SetAlpha(0f);
			});

			tweenSequence.Append(dragHandImageComponent.DOFade(0f, 1f));

			tweenSequence.SetLoops(-1);

			tweenSequence.Play();

			slot.CompleteItemWasDraggedSignal.AddListenerOnce((c, v) =>
			{
				// Kill(true) completes the sequence before killing it, so both images are reset to
				// transparent afterwards.
				tweenSequence.Kill(true);
				dragItemImageComponent.SetAlpha(0f);
				dragHandImageComponent.SetAlpha(0f);
			});
		}
	}
}
