/*
 * Panel for selecting rewardable island items. It shows only items in the "rewardables" category
 * that have no timer, are not upgradeable and are not previews. Storing takes one of three paths:
 * if the inventory can hold the item, it is stored at once. If a slot can still be added, the
 * inventory scene opens with the item waiting to be stored. Otherwise an out-of-space popup
 * appears.
 */
namespace PearlsPeril.Island
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	
	
	using PearlsPeril.GameState;
	using PearlsPeril.Shared;
	using MinMVC;

	public class PanelSelectionRewardables : AResizeableSelectionPanel 
	{
		[SerializeField] protected Button buttonStore;

		private IsoItemManager IsoItemManager
		{
			get { return Context.Get<IsoItemManager>(); }
		}

		protected override bool ShouldShow(IsoItem item)
		{
			return !item.HasTimer()
				&& !item.IsUpgradeable()
				&& !item.IsPreview()
				&& item.Config.category == "rewardables";
		}

		public override void HandleItemSelected(bool state, IsoItem item)
		{
			base.HandleItemSelected(state, item);

			// The store button and the panel layout both follow whether the inventory is unlocked,
			// so a locked inventory hides the button and changes the layout.
			var storeButtonActive = IsoItemManager.Inventory.unlocked;

			buttonStore.gameObject.SetActive(storeButtonActive);
			SetPanelLayout(storeButtonActive);
		}

		protected override void Start()
		{
			base.Start();

			buttonStore.onClick.AddListener(Store);
		}

		protected void Store()
		{
			if(IsoItemManager.Inventory.CanStoreItems)
			{
				Store(item);
			}
			else if (IsoItemManager.CanAddSlot)
			{
				// Copied into a local because the callback runs only after the scene has loaded,
				// and the item is deselected just below.
				var storingItem = item;

				Alsanor.UnityFramework.SceneManager.LoadSceneAndAwaitInitialization<IslandInventoryRoot>(true, true).OnComplete += (Alsanor.Coroutines.Wooroutine<IslandInventoryRoot> root) =>
				{
					root.ReturnValue.PendingItemToStore = storingItem;
					root.ReturnValue.Init(false);
				};

				item.IsSelected = false;
			}
			else
			{
				Alsanor.UnityFramework.SceneManager.LoadScene<GenericNotificationPopupRoot>(true, (GenericNotificationPopupRoot root) =>
				{
					var loca = Context.Get<Localization.LocalizationService>();

					GenericNotificationPopupParameters param;

					// With every slot bought there is nothing left to unlock, so the popup only
					// gives a plain OK. Otherwise it says how many badges are needed for the next
					// slot.
					if (IsoItemManager.PurchasedAllSlots)
					{
						param = new GenericNotificationPopupParameters(
										title: loca.GetText("popup.outofspace.title"),
										description: loca.GetText("popup.outofspace.body"),
										buttonText: loca.GetText("button.ok"),
										mode: GenericNotificationPopupParameters.WindowMode.Popup);
					}
					else 
					{
						param = new GenericNotificationPopupParameters(
							title: loca.GetText("popup.outofspace.title"),
							description: loca.GetText(loca.GetText("popup.outofspace.body.ios", new Localization.LocaParam("number", IsoItemManager.BadgesLeftToUnlockNextSlot))),
							buttonText: loca.GetText("popup.storage.tutorial.popup.nextstep"),
							mode: GenericNotificationPopupParameters.WindowMode.Popup);
					}
					
					root.Show(param);
				}, true);
			}
		}

		private void Store(IsoItem item)
		{
			// The island UI is told about the item before the item stores itself.
			var storeSignal = Alsanor.UnityFramework.SceneManager.Get<IslandIsoUIRoot>().storeItemSignal;
			storeSignal.Dispatch(item);

			item.Store();
		}
	}
}
