/*
 * Builds the offers shown when the player lacks a currency. It picks up to three visible products
 * from that currency's shop, preferring the smallest that cover the shortfall and filling with the
 * largest ones below it. Each chosen product becomes a view model with a localized title, an
 * amount, free-bonus text, an icon and a price. The view model also flags the minimum covering
 * product and the best value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using UnityEngine;

namespace PearlsPeril.Shop.Views
{
  public class ShopItemViewModelFactory
  {
    
    [Inject]
    public ILocalizationService localizationService;
    
    [Inject]
    public IIAPController paymentController;
    
    private const int OUT_OF_CURRENCY_OFFER_COUNT = 3;
    
    public CurrencyShopItemViewModel[] CreateOutOfCurrencyOfferViewModels(
      ConfiguredProduct[] allProducts,
      int currencyId,
      int amountMissing,
      SpriteLibrary images)
    {
      ConfiguredProduct minimumRequired;
      ConfiguredProduct bestValue;
      var offers = CreateOutOfCurrencyOffers(allProducts, currencyId, amountMissing, out minimumRequired, out bestValue);
      List<CurrencyShopItemViewModel> models = new List<CurrencyShopItemViewModel>();
      foreach (ConfiguredProduct product in offers)
      {
        CurrencyShopItemViewModel shopItemViewModel = CreateCurrencyShopItemViewModel(product, images);
        // Reference comparison against the products chosen by CreateOutOfCurrencyOffers; this
        // overrides the isBestValue set from the product inside CreateCurrencyShopItemViewModel.
        shopItemViewModel.isMinimumRequired = product == minimumRequired;
        shopItemViewModel.isBestValue = product == bestValue;
        models.Add(shopItemViewModel);
      }
      return models.ToArray();
    }
    public ConfiguredProduct[] CreateOutOfCurrencyOffers(ConfiguredProduct[] allProducts, int currencyId, int amountMissing, out ConfiguredProduct minimumRequired, out ConfiguredProduct bestValue)
    {
      minimumRequired = null;
      // Null or empty input yields an empty array, with both outputs null.
      if (allProducts == null || allProducts.Length == 0)
      {
        bestValue = null;
        return new ConfiguredProduct[0];
      }
      string currencyNameShop = CurrencyId.IdToName(currencyId);
      // Ascending amount order makes the first covering product the minimum and the last kept
      // offer the largest.
      var sortedProducts = allProducts.OrderBy(p => p.Amount);
      List<ConfiguredProduct> offers = new List<ConfiguredProduct>();
      List<ConfiguredProduct> productsBelowRequiredAmount = new List<ConfiguredProduct>();
      foreach (var product in sortedProducts)
      {
        // Products of other currency shops and hidden products are never offered.
        if (product.currency_shop != currencyNameShop || !product.visible)
        {
          continue;
        }
        if (product.Amount < amountMissing)
        {
          productsBelowRequiredAmount.Add(product);
          continue;
        }
        if (minimumRequired == null)
        {
          minimumRequired = product;
        }
        offers.Add(product);
        if (offers.Count == OUT_OF_CURRENCY_OFFER_COUNT)
          break;
      }
      if (offers.Count < OUT_OF_CURRENCY_OFFER_COUNT)
      {
        int remainingOfferCount = OUT_OF_CURRENCY_OFFER_COUNT - offers.Count;
        // Prepends the largest below-shortfall products, still in ascending order. For example,
        // amounts 100, 200, 500 and 1000 with 300 missing give [500,1000], then one filler 200, so
        // the result is [200,500,1000] with 500 as the minimum and 1000 as the best value.
        offers = productsBelowRequiredAmount.Skip(Math.Max(0, productsBelowRequiredAmount.Count - remainingOfferCount))
          .Concat(offers)
          .ToList();
      }
      // Null when no product matched; minimumRequired stays null if nothing covers the shortfall
      // even though fillers may be returned.
      bestValue = offers.LastOrDefault();
      return offers.ToArray();
    }
    public CurrencyShopItemViewModel CreateCurrencyShopItemViewModel(ConfiguredProduct product, SpriteLibrary images)
    {
      var culture = localizationService.GetCultureInfo();
      CurrencyShopItemViewModel model = new CurrencyShopItemViewModel();
      model.config = product;
      model.productTitle = localizationService.GetText(product.storeProduct.productId.Replace("com.", "net."));
      // The shown amount excludes the discount, which appears separately: an amount of 120 with a
      // discount of 20 shows 100 and "+20" followed by the lowercased localized free label.
      model.amountText = localizationService.FormatNumber(product.Amount - product.discount);
      model.freeText = (product.discount > 0) ? string.Format("+{0} {1}", product.discount, localizationService.GetText("popup.more_cash.free").ToLower(culture)) : null;
      model.productImage = GetImage(product, images);
      model.priceText = product.storeProduct.priceText;
      model.isBestValue = product.IsBestValue;
      return model;
    }
    
    public static Sprite GetImage(ConfiguredProduct product, SpriteLibrary images)
    {
      Sprite image = images[$"CURRENCY-icon-{product.currency_shop}-new-{product.size}"];
      return image;
    }
  }
}
