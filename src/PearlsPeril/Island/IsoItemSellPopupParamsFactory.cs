/*
 * Builds the parameters for an iso item's sell popup from localized texts. An unsellable item gets
 * a notice with an OK button and null as the second button text. A sellable item gets cancel on
 * the left in white and sell on the right in green, with a message chosen by whether the item's
 * cash value is positive.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
	public class IsoItemSellPopupParamsFactory
	{
		[Alsanor.MinMVC.Inject]
		public ILocalizationService localizationService;

		public IsoItemSellPopupParamsFactory() { }

		public GenericNotificationPopupParameters GetPopupParameters(IsoItemConfig isoItemConfig)
		{
			if (!isoItemConfig.IsSellable)
			{
				return new GenericNotificationPopupParameters(
					localizationService.GetText("popup.sell_items.title2"),
					localizationService.GetText("popup.sell_items.nosell"),
					localizationService.GetText("button.ok"),
					null,
					GenericNotificationPopupParameters.WindowMode.Popup
				);
			}

			// A cash value of zero or less uses the generic message, so cash 0 picks
			// "popup.sell_items.generic" and cash 5 picks "popup.sell_items.cash".
			var msgKeyIdx = (isoItemConfig.cash <= 0) ? "popup.sell_items.generic" : "popup.sell_items.cash";

			var result = new GenericNotificationPopupParameters(
				localizationService.GetText("popup.sell_items.title"),
				localizationService.GetText(msgKeyIdx),
				localizationService.GetText("popup.sell_items.cancel"),
				localizationService.GetText("popup.sell_items.sell"),
				GenericNotificationPopupParameters.WindowMode.Popup
			);
			result.leftButtonColor = GenericNotificationPopupParameters.ButtonColor.White;
			result.rightButtonColor = GenericNotificationPopupParameters.ButtonColor.Green;

			return result;
		}
	}
}
