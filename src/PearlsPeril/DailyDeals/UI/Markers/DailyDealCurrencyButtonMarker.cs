/*
 * Shows the daily-deal marker on a currency button only when base availability holds and the
 * button's product type matches the deal's subtype.
 */
using PearlsPeril.DailyDeals;
using UnityEngine;

namespace PearlsPeril.DailyDeals.UI.Markers
{
	public class DailyDealCurrencyButtonMarker : DailyDealMarker
	{
		[SerializeField] private string productType;

		protected override bool IsAvailable()
		{
			DailyDealItemData currentProduct = dailyDealModel.DailyDeal.Product;
			bool isExpired = currentProduct == null || dailyDealModel.IsOutdated;
			// With no product or an outdated deal, the subtype falls back to coins, so only a
			// coins button stays eligible.
			string itemSubtype = isExpired ? "coins" : currentProduct.ItemSubtype;
			return base.IsAvailable() && productType == itemSubtype;
		}
	}
}
