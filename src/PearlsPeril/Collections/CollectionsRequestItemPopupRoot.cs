/*
 * Popup offering two ways to obtain a missing collection item: a timed delivery on the left, and
 * on the right either playing scenes or asking friends, chosen by whether the item is special.
 * Init stores the item and collection id, then RefreshView rebuilds the icon and both slots from
 * the collections model. The delivery and friend-request handlers record the request, dispatch the
 * controller's refresh signal and rebuild the slots so their state changes at once. Closing hides
 * the object and detaches the slot button handlers, so the next Init starts without stale actions.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Localization;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Alsanor.Coroutines;
using PearlsPeril.Shared;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.SceneBrowser;

namespace PearlsPeril.Collections
{
	public class CollectionsRequestItemPopupRoot : ABaseSceneRoot
	{
		private const string ICON_DELIVERY = "COL-delivery-icon";
		private const string ICON_CHEST = "highscore-chest-blue";
		private const string ICON_FRIENDS = "icon_iso_friends";

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private Button backgroundButton;

		[SerializeField]
		private Image itemIcon;

		[SerializeField]
		private CollectionsRequestItemSlotView slotViewLeft;

		[SerializeField]
		private CollectionsRequestItemSlotView slotViewRight;

		[Inject]
		public CollectionsController collectionsController;

		[Inject]
		public CollectionsItemController collectionsItemController;

		[Inject]
		public CollectionsModel collectionsModel;

		[Inject]
		public ILocalizationService localization;

		[Inject]
		public TrackingService trackingService;

		private CollectionItem collectionItem;

		private string collectionId;

		/// <summary>
		/// Hides the icon and blanks slot texts until Init fills them.
		/// </summary>
		protected override void Awake()
		{
			itemIcon.gameObject.SetActive(false);
			slotViewLeft.SetDescription(string.Empty);
			slotViewRight.SetDescription(string.Empty);
			slotViewLeft.SetButtonLabel(string.Empty);
			slotViewRight.SetButtonLabel(string.Empty);
			base.Awake();
		}

		private void Start()
		{
			closeButton.onClick.AddListener(ClosePopup);
			backgroundButton.onClick.AddListener(ClosePopup);
		}

		/// <summary>
		/// The item must be assigned before RefreshView, which reads its id and isSpecial.
		/// </summary>
		public void Init(CollectionItem item, string collectionIdToInit)
		{
			gameObject.SetActive(true);
			collectionItem = item;
			collectionId = collectionIdToInit;
			RefreshView();
			trackingService.Track("ui_usage__collections_get_item_open");
		}

		private void RefreshView()
		{
			SetIcon();
			InitLeftSlot();
			InitRightSlot();
		}

		private void SetIcon()
		{
			itemIcon.gameObject.SetActive(true);
			Sprite sprite = collectionsController.GetSprite(collectionItem.id);
			itemIcon.SetSprite(sprite);
		}

		/// <summary>
		/// Three states: with no delivery pending, the button is enabled and shows the delivery
		/// time; if this item is the pending one, a timer replaces the button; if another item is
		/// pending, the button stays disabled with a limit text. The action is HandleGetDelivered
		/// in every state.
		/// </summary>
		private void InitLeftSlot()
		{
			string description;
			bool isEnabled = false;
			bool showTimer = false;
			if (!collectionsModel.HasPendingDelivery)
			{
				description = GetLocalization("popup.collections.getitem.delivery.body", "time", collectionsModel.ItemDeliveryTimeInHours());
				isEnabled = true;
			}
			else if (collectionsModel.IsPendingItem(collectionItem.id))
			{
				description = GetLocalization("popup.collections.getitem.deliveryinprogress");
				showTimer = true;
			}
			else
			{
				description = GetLocalization("popup.collections.getitem.ask_item_limit_reached", "limit", 1);
			}

			InitSlotLayout(slotViewLeft, description, "popup.collections.getitem.delivery.button", isEnabled, ICON_DELIVERY, HandleGetDelivered, showTimer);
		}

		/// <summary>
		/// A regular item sends the player to the scene browser. A special item opens the friend
		/// request inbox, and the button is enabled only if the item was already asked for or more
		/// asks remain.
		/// </summary>
		private void InitRightSlot()
		{
			string description;
			string buttonLabel = "popup.collections.getitem.askfriends";
			bool isEnabled = false;
			string icon = !collectionItem.isSpecial ? ICON_CHEST : ICON_FRIENDS;
			UnityEngine.Events.UnityAction action;
			if (!collectionItem.isSpecial)
			{
				description = GetLocalization("popup.collections.getitem.play_scenes");
				buttonLabel = "popup.ios.bonus.darwin.tutorial3";
				isEnabled = true;
				action = HandlePlayScenes;
			}
			else
			{
				bool isPending = collectionsModel.IsPendingItem(collectionItem.id);
				bool canAskForMore = collectionsModel.CanAskForMoreItems;
				int limit = collectionsModel.NumberOfItemsLeftToAskFor;
				action = HandleAskFriendsForCollectionItem;
				if (isPending)
				{
					// For a pending item, the text depends on the remaining allowance. For
					// example, a limit of 2 shows the count-left text, but the button stays
					// disabled either way.
					description = canAskForMore ? GetLocalization("popup.collections.getitem.social_limit_reached", "count_items_left", limit) : GetLocalization("popup.collections.getitem.ask_item_limit_reached", "limit", 3);
				}
				else if (collectionsModel.IsItemAskedFor(collectionItem.id))
				{
					description = GetLocalization("popup.collections.getitem.no_delivery");
					isEnabled = true;
				}
				else if (canAskForMore)
				{
					description = GetLocalization("popup.collections.getitem.social_limit_reached", "count_items_left", limit);
					isEnabled = true;
				}
				else
				{
					description = GetLocalization("popup.collections.getitem.ask_item_limit_reached", "limit", 3);
				}
			}

			InitSlotLayout(slotViewRight, description, buttonLabel, isEnabled, icon, action);
		}

		/// <summary>
		/// Only the button label is localized here; descriptions arrive already localized.
		/// AddButtonAction replaces the slot's previous handler, so repeated refreshes don't stack
		/// actions.
		/// </summary>
		private void InitSlotLayout(CollectionsRequestItemSlotView slot, string description, string buttonLabel, bool isEnabled, string iconId, UnityEngine.Events.UnityAction action, bool showTimer = false)
		{
			buttonLabel = GetLocalization(buttonLabel);
			slot.SetDescription(description);
			slot.SetButtonLabel(buttonLabel);
			slot.EnableButton(isEnabled);
			slot.SetIcon(iconId);
			slot.ShowDeliveryTimer(showTimer);
			slot.AddButtonAction(action);
		}

		private void HandlePlayScenes()
		{
			sceneManager.LoadSceneAndAwaitInitialization<SceneBrowserRoot>(false, true);
		}

		private void HandleAskFriendsForCollectionItem()
		{
			// The inbox root only exists once its scene finishes initializing, so setup runs in
			// OnComplete; the tracking call below fires right away, before loading ends.
			sceneManager.LoadSceneAndAwaitInitialization<NotificationsInboxPopupRoot>(true, true).OnComplete += (Wooroutine<NotificationsInboxPopupRoot> rootWoo) =>
			{
				NotificationsInboxPopupRoot root = rootWoo.ReturnValue;
				root.Init(FacebookRequestService.RequestType.ask_collection_item, false, null, collectionItem.id);
				Sprite sprite = collectionsController.GetSprite(collectionItem.id);
				root.SetOverrideSendTabIcon(sprite);
				root.SendButton.onClick.AddListener(OnSendMfsRequest);
			};

			trackingService.Track("ui_usage__collections_ask_friends");
		}

		/// <summary>
		/// Scheduling a delivery changes the pending state, so the immediate RefreshView switches
		/// the left slot into its timer state.
		/// </summary>
		private void HandleGetDelivered()
		{
			collectionsItemController.ScheduleCollectionItemDelivery(collectionItem.id, collectionId);
			collectionsController.refreshSignal.Dispatch();
			RefreshView();
			trackingService.Track("ui_usage__collections_delivery");
		}

		/// <summary>
		/// Runs from the inbox send button and marks the item as requested, which moves the right
		/// slot to its asked-for text.
		/// </summary>
		private void OnSendMfsRequest()
		{
			collectionsItemController.StoreRequestedItem(collectionItem.id);
			collectionsController.refreshSignal.Dispatch();
			RefreshView();
		}

		/// <summary>
		/// The integer is turned into text and passed as the one named parameter of the localized
		/// string.
		/// </summary>
		private string GetLocalization(string key, string param, int value)
		{
			return localization.GetText(key, new LocaParam(param, value.ToString()));
		}

		private string GetLocalization(string key)
		{
			return localization.GetText(key);
		}

		/// <summary>
		/// The back button closes the popup only while it is enabled; OnDisable removes the
		/// listener again.
		/// </summary>
		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		/// <summary>
		/// Deactivating first triggers OnDisable, which detaches the back-button listener before
		/// the slot handlers are removed.
		/// </summary>
		private void ClosePopup()
		{
			gameObject.SetActive(false);
			slotViewRight.RemoveButtonAction();
			slotViewLeft.RemoveButtonAction();
			trackingService.Track("ui_usage__collections_get_item_close");
		}
	}
}
