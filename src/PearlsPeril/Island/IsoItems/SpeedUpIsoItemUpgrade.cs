/*
 * Finishes an item's running construction or upgrade at once in exchange for a resource payment.
 * Both Execute overloads need an active upgrade timer and clear the current selection. One takes
 * its price and discount flag from the caller, and the other prices the remainder from the timer's
 * progress. After a successful payment the purchase is tracked, the state moves to its matching
 * complete state, and UpgradeIsoItem runs as an instant finish.
 */
using Alsanor.MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;

namespace PearlsPeril.Island.IsoItems
{
	public class SpeedUpIsoItemUpgrade
	{
		[Inject]
		public IIsoItemUpgradeTimerService upgradeTimerService;
		
		[Inject]
		public IContext context;

		[Inject]
		public IResourceManager resourceManager;

		[Inject]
		public TrackingService trackingService;

		public void Execute(IsoItem isoItem, Price discountPrice, bool isDiscounted)
		{
			if (!isoItem.HasActiveUpgradeTimer) return;

			DeselectCurrentSelected();
			UpgradeWithSpeedUp(isoItem, discountPrice, isDiscounted);
		}

		public void Execute(IsoItem isoItem)
		{
			if (!isoItem.HasActiveUpgradeTimer) return;

			DeselectCurrentSelected();

			var completionCost = GetUpgradeCompletionCost(isoItem);

			UpgradeWithSpeedUp(isoItem, completionCost, false);
		}

		private void DeselectCurrentSelected()
		{
			context.Get<DeselectCurrentSelectedIsoItem>().Execute();
		}

		private Price GetUpgradeCompletionCost(IsoItem isoItem)
		{
			var upgradeProgress = upgradeTimerService.GetUpgradeProgress(isoItem);

			return isoItem.Config.GetCompletionPrice(upgradeProgress);
		}

		private void UpgradeWithSpeedUp(IsoItem isoItem, Price price, bool isDiscounted)
		{
			// When Pay returns false, neither the state nor the timer is touched.
			var didPay = resourceManager.Pay(price, null, TrackingSource.FROM_SPEEDUP);
			if (didPay)
			{
				// Runs before the state change, while the item still holds its running state, level
				// and timer.
				SendSpeedupTrackingCall(isoItem, price, isDiscounted);
				UpdateIsoItemState(isoItem);
				context.Get<UpgradeIsoItem>().Execute(isoItem, isDiscounted, true);
			}
		}

		private static void UpdateIsoItemState(IsoItem isoItem)
		{
			// Any other state is left as it is.
			switch (isoItem.State)
			{
				case IsoItemState.UnderConstruction:
					isoItem.State = IsoItemState.ConstructionComplete;
					break;

				case IsoItemState.Upgrading:
					isoItem.State = IsoItemState.UpgradeComplete;
					break;
			}
		}

		private void SendSpeedupTrackingCall(IsoItem isoItem, Price price, bool isDiscounted)
		{
			var category = GetTrackingCategoryForItem(isoItem);
			// Only the first resource of the price is tracked.
			var resource = price.Resources[0];
			var name = resource.Name;
			var amount = resource.Amount;
			var timeRemaining = upgradeTimerService.GetTimeRemaining(isoItem).TotalSeconds.ToString();

			string discount = null;
			if (isDiscounted)
			{
				// The discount is the config's full complete_cost minus the amount paid, so 100
				// and 60 give "40".
				var fullAmount = isoItem.Config.complete_cost;
				discount = (fullAmount - amount).ToString();
			}

			trackingService.TrackPurchaseSpeedup(category, name, isoItem.Config.id, isoItem.Config.category, amount.ToString(), discount, timeRemaining);
		}

		/// <summary>
		/// Reads the level before the upgrade. An Upgrading item at level 2 reports "upgrade2", and
		/// one at level -1 or lower reports "construction". States other than the two running ones
		/// give an empty string.
		/// </summary>
		private static string GetTrackingCategoryForItem(IsoItem isoItem)
		{
			switch (isoItem.State)
			{
				case IsoItemState.UnderConstruction:
					return "construction";
				case IsoItemState.Upgrading:
					return isoItem.Level <= -1 ? "construction" : "upgrade" + isoItem.Level;
				default: 
					return string.Empty;
			}
		}
	}
}
