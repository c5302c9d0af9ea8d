/*
 * Starts construction or an upgrade of an item. An upgradeable item starts only from the Default
 * state and only after the next level's price is paid; then the backend is told and the timer
 * starts. A non-upgradeable item starts its timer with no payment and no state check. For any
 * non-null item the selection is cleared, the sprite is refreshed and the info bubble is shown.
 */
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Shared;
using System;
using Alsanor.MinMVC;
using PearlsPeril.Tracking;

namespace PearlsPeril.Island.IsoItems
{
	public class StartIsoItemUpgrade
	{
		[Inject]
		public IContext context;

		[Inject]
		public IIsoItemManager isoItemManager;

		[Inject]
		public IIsoItemSpriteRegistry isoItemSpriteRegistry;

		[Inject]
		public IPanelInfoBubbleService panelInfoBubbleService;

		[Inject]
		public IPanelInfoBubbleFactory panelInfoBubbleFactory;

		[Inject]
		public IResourceManager resourceManager;

		[Inject]
		public IIsoItemUpgradeTimerService upgradeTimerService;

		public void Execute(IsoItem isoItem, bool didPurchase)
		{
			if (isoItem == null) return;

			this.context.Get<DeselectCurrentSelectedIsoItem>().Execute();

			if (isoItem.IsUpgradeable)
			{
				// Because of &&, Pay is attempted only for items in the Default state. If payment
				// fails, the view and bubble below still update.
				if (ShouldStartUpgradeTimer(isoItem) && PayResourceCosts(isoItem))
				{
					PersistUpgradeInBackend(isoItem, didPurchase);
					StartUpgradeTimerAndUpdateState(isoItem);
				}
			}
			else
			{
				StartUpgradeTimerAndUpdateState(isoItem);
			}
			UpdateIsoItemView(isoItem);
			ShowIsoItemPanelBubbleInfo(isoItem);
		}

		private void PersistUpgradeInBackend(IsoItem isoItem, bool didPurchase)
		{
			isoItemManager.StartUpgrade(isoItem, didPurchase);
		}

		private bool PayResourceCosts(IsoItem isoItem)
		{
			// Prices the level being started, Level + 1, so an item at Level -1 pays for level 0.
			var price = isoItem.Config.GetUpgradePrice(isoItem.Level + 1);
			var didPayUpgradeCosts = resourceManager.Pay(price, null, TrackingSource.FROM_UPGRADE);

			return didPayUpgradeCosts;
		}

		private static bool ShouldStartUpgradeTimer(IsoItem isoItem)
		{
			return isoItem.State == IsoItemState.Default;
		}

		private void UpdateIsoItemView(IsoItem isoItem)
		{
			this.isoItemSpriteRegistry.SwapIsoItemSprite(isoItem);
		}

		private void ShowIsoItemPanelBubbleInfo(IsoItem isoItem)
		{
			// Creates a bubble once per item and only when the factory allows it. ShowPanel is
			// still called when no bubble exists.
			if (!this.panelInfoBubbleService.HasPanel(isoItem) && this.panelInfoBubbleFactory.CanCreate(isoItem))
			{
				this.panelInfoBubbleService.AddPanel(isoItem, this.panelInfoBubbleFactory.Create(isoItem));
			}

			this.panelInfoBubbleService.ShowPanel(isoItem);
		}

		private void StartUpgradeTimerAndUpdateState(IsoItem isoItem)
		{
			context.Get<StopContract>().Execute(isoItem);
			// Level -1 marks construction and any other level an upgrade. complete_timer is read
			// as milliseconds, and the timer's completion callback hands the item to
			// IsoItemUpgradeTimerFinished.
			isoItem.State = isoItem.Level == -1 ? IsoItemState.UnderConstruction : IsoItemState.Upgrading;
			upgradeTimerService.Register(isoItem, TimeSpan.FromMilliseconds(isoItem.Config.complete_timer), null, () =>
			{
				context.Get<IsoItemUpgradeTimerFinished>().Execute(isoItem);
			});

			context.Get<ShowUpgradeSpeedUpPopup>().Execute(isoItem);
		}
	}
}
