/*
 * Builds the daily deal shown in the shop and keeps it current, using a server prediction, the
 * daily deals config and the loaded store products. After isometric content has loaded,
 * UpdateDailyDeal requests a "daily_deals" prediction if the feature is on and the model is
 * outdated. SetPrediction stores the offer id, tracking params and timing in the shared
 * IDailyDealModel, starts a one-second timer coroutine and rebuilds the deal. When the timer runs
 * out, the model is marked outdated and OnUpdate fires, so the next UpdateDailyDeal requests a
 * fresh prediction. StartPurchase reserves the bonus on the backend before it hands the product to
 * the IAP controller.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using PearlsPeril.Island;
using PearlsPeril.Backend;
using PearlsPeril.Shop;
using PearlsPeril.GameStateServices;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Tracking;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using Alsanor.UguiExtensions.SpriteLibrary;
using Log = Alsanor.Services.ErrorAnalytics.Log;
using PearlsPeril.Config;

namespace PearlsPeril.DailyDeals
{
    public class DailyDealController : IDailyDealController, IPredictionStorage
    {
        const string BUNDLE_TITLE_KEY = "deals.bundle.name.{0}";
        const string BONUS_TITLE_KEY = "deals.bonus.name.{0}";

        [Inject]
        public IDailyDealModel dailyDealModel;
        [Inject]
        public IConfigService configService;
        [Inject]
        public IFeaturesService featuresService;
        [Inject]
        public IJsonParser jsonParser;
        [Inject]
        public IGameStateService gameStateService;
        [Inject]
        public IIAPController iapController;
        [Inject]
        public IIAPModel iapModel;
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public ISpriteLibraryService spriteLibraryService;
        [Inject]
        public IIsoLoaderService isoLoaderService;
        [Inject]
        public IGeneralBackendService backendService;
        [Inject]
        public IPPTime ppTime;
        [Inject]
        public IWooroutineRunner wooRoutines;
        [Inject]
        public RetrieveMagic8BallPrediction retrieveMagic8BallPrediction;
        /// <summary>
        /// OnUpdate fires when the model's DailyDeal has been rebuilt or the offer has expired.
        /// OnTick fires once per second while the offer timer runs, with the first tick as soon as
        /// the timer starts.
        /// </summary>
        public PPSignal OnUpdate { get; private set; } = new PPSignal();
        public PPSignal OnTick { get; private set; } = new PPSignal();
        /// <summary>
        /// A single WaitForSeconds instance is reused for every tick, so no new one is allocated
        /// each second.
        /// </summary>
        private readonly YieldInstruction waitingTime = new WaitForSeconds(1);
        /// <summary>
        /// Handle of the running timer, kept so SetPrediction can stop it before starting another
        /// one. It is set back to null when the timer ends on its own.
        /// </summary>
        private Coroutine timerRoutine;

        [PostInjection]
        public void Init()
        {
            // Builds a deal right away so readers of the model see a status before any prediction
            // arrives. With a fresh model this is Disabled or NotAvailable, because IsAvailable
            // starts false.
            dailyDealModel.DailyDeal = GetDailyDeal();
            // The deal is rebuilt every time store products load, because its price text and
            // product item come from iapModel.StoreProducts.
            iapController.OnProductsLoaded.AddListener(UpdateDailyDeal);
            isoLoaderService.FinishedLoadingIso.AddListener(OnIsosLoaded);
        }

        private void OnIsosLoaded()
        {
            // The handler removes itself, so only the first finished iso load starts the
            // prediction request.
            isoLoaderService.FinishedLoadingIso.RemoveListener(OnIsosLoaded);
            // The model is marked outdated only when the feature is enabled, which makes the
            // following UpdateDailyDeal request a prediction. When the feature is disabled,
            // UpdateDailyDeal just rebuilds a Disabled deal.
            dailyDealModel.IsOutdated = IsEnabled;
            UpdateDailyDeal();
        }

        public void SetPrediction(Magic8BallPrediction prediction)
        {
            // The offer window starts at midnight of the prediction's creation date, not at its
            // exact time. DailyDealModel.InitTime derives the end time from that.
            dailyDealModel.InitTime(prediction.CreatedAt.Date, ppTime.GetUtcNow());
            // Cleared so the UpdateDailyDeal call at the end rebuilds the deal instead of
            // requesting another prediction.
            dailyDealModel.IsOutdated = false;
            dailyDealModel.ShouldShowTabMarker = true;
            dailyDealModel.IsAvailable = prediction.IsAvailable;
            // An unavailable prediction is not parsed. The default DailyDealPrediction then leaves
            // OfferId at 0 and TrackingParams null.
            DailyDealPrediction dailyDealPrediction = dailyDealModel.IsAvailable 
                ? jsonParser.ToObject<DailyDealPrediction>(prediction.Value) 
                : new DailyDealPrediction();
            dailyDealModel.OfferId = dailyDealPrediction.offer_id;
            dailyDealModel.TrackingParams = dailyDealPrediction.tracking_params;
            // Any previous timer is stopped first, so at most one HandleTimerTick loop runs at a
            // time.
            if (timerRoutine != null)
            {
                wooRoutines.StopCoroutine(timerRoutine);
            }
            if (dailyDealModel.IsAvailable)
            {
                timerRoutine = wooRoutines.StartCoroutine(HandleTimerTick());
            }
            AddBreadcrumb(prediction.Value);
            UpdateDailyDeal();
        }

        private void AddBreadcrumb(string value)
        {
            var entry = $"[DailyDealController] set new prediction {value} at {ppTime.RealtimeSinceStartup}";
            ErrorAnalytics.AddBreadcrumb(entry);
        }

        /// <summary>
        /// Each pass dispatches OnTick, waits one second, then refreshes TimeLeft. The loop ends
        /// once TimeLeft is zero or negative. For example, 65 seconds left at the start gives about
        /// 65 ticks before the expiry steps run.
        /// </summary>
        private IEnumerator HandleTimerTick()
        {
            while (dailyDealModel.IsTicking)
            {
                OnTick.Dispatch();
                yield return waitingTime;
                dailyDealModel.UpdateTime(ppTime.GetUtcNow());
            }
            // On expiry the purchase time is reset, so IsSoldOut is false for the next offer.
            // Marking the model outdated makes the next UpdateDailyDeal fetch a new prediction.
            // This method only dispatches OnUpdate and does not call UpdateDailyDeal itself.
            dailyDealModel.LastPurchaseAt = DateTime.MinValue;
            dailyDealModel.IsOutdated = true;
            OnUpdate.Dispatch();
            timerRoutine = null;
        }

        /// <summary>
        /// Looks up the config by the model's current OfferId and finds the store product whose
        /// IdSuffix equals the config's bundle_id. It then reserves the bonus with the tracking
        /// params and yields until the reservation routine finishes. Only after that does it start
        /// the store purchase.
        /// </summary>
        public IEnumerator StartPurchase(TrackingSource trackingSource)
        {
            var config = GetConfig(dailyDealModel.OfferId);
            var reservation = new ResourceEntry()
            {
                type = config.bonus_type,
                subtype = config.bonus_subtype,
                amount = config.bonus_amount
            };
            string productId = GetConfiguredProduct(config.bundle_id).id;
            var reservations = new List<ResourceEntry>() { reservation };
            var trackingParams = dailyDealModel.TrackingParams;
            var reservationRoutine = backendService.MakeReservation(productId, reservations, trackingParams);
            yield return reservationRoutine;           
            iapController.PurchaseProduct(productId, trackingSource);
        }

        /// <summary>
        /// Storing the purchase time makes IsSoldOut true for the current offer, because IsSoldOut
        /// compares this value with the offer start. The deal itself is not rebuilt here.
        /// </summary>
        public void SetTimeOfPurchase()
        {
            dailyDealModel.LastPurchaseAt = ppTime.GetUtcNow();
        }

        /// <summary>
        /// The deal counts as enabled only when the DAILY_DEALS feature is on and the player's game
        /// data carries the "daily_deals" AB test.
        /// </summary>
        private bool IsEnabled => featuresService.IsFeatureEnabled(FeatureType.DAILY_DEALS) &&
            gameStateService.GameData.ab_tests.HasTest("daily_deals");

        public void UpdateDailyDeal()
        {
            // IsOutdated is cleared before the request. Further calls while the prediction is
            // pending, such as from OnProductsLoaded, then go to the else branch and rebuild the
            // current deal instead of requesting again.
            if (IsEnabled && dailyDealModel.IsOutdated)
            {
                dailyDealModel.IsOutdated = false;
                retrieveMagic8BallPrediction.Execute<IDailyDealController>("daily_deals");
            }
            else
            {
                dailyDealModel.DailyDeal = GetDailyDeal();
                OnUpdate.Dispatch();
            }
        }

        /// <summary>
        /// Status precedence is Disabled, then NotAvailable, then SoldOut. An Available deal is
        /// built from the config only when all three checks pass.
        /// </summary>
        private DailyDealData GetDailyDeal()
        {
            if (!IsEnabled)
                return CreateDeal(DailyDealStatus.Disabled);
            if (!dailyDealModel.IsAvailable)
                return CreateDeal(DailyDealStatus.NotAvailable);
            if (dailyDealModel.IsSoldOut)
                return CreateDeal(DailyDealStatus.SoldOut);
            return CreateAvailableDeal(dailyDealModel.OfferId);
        }

        /// <summary>
        /// Builds a deal from a given product and bonus without any config lookup. The chained
        /// DailyDealData constructor marks it Available with OfferId 0, an empty price, no mystery
        /// item and value 0.
        /// </summary>
        public DailyDealData RecreateDailyDeal(
            ConfiguredProduct configuredProduct, string bonusType, string bonusSubtype, int bonusAmount)
        {
            DailyDealItemData productItemData = GetProductItemData(configuredProduct);
            DailyDealItemData bonusItemData = GetBonusItemData(bonusType, bonusSubtype, bonusAmount);
            return new DailyDealData(productItemData, bonusItemData);
        }

        /// <summary>
        /// Config bundle ids are matched against IdSuffix. Returns null when no store product
        /// matches.
        /// </summary>
        private ConfiguredProduct GetConfiguredProduct(string productId)
            => iapModel.StoreProducts.FirstOrDefault(x => x.IdSuffix == productId);

        /// <summary>
        /// Returns null when no config entry has the given offer_id.
        /// </summary>
        private DailyDealsConfigEntry GetConfig(int offer_id)
            => configService.Get<DailyDealsConfig>().FirstOrDefault(x => x.offer_id == offer_id);

        private DailyDealData CreateDeal(DailyDealStatus status) => new DailyDealData(status);

        /// <summary>
        /// If either the config entry or the store product is missing, the result is a NotAvailable
        /// deal and a logged warning, never a partial deal.
        /// </summary>
        private DailyDealData CreateAvailableDeal(int offerId)
        {
            var config = GetConfig(offerId);
            if (!IsConfigValid(config, "daily deal config"))            
                return CreateDeal(DailyDealStatus.NotAvailable);            

            var configuredProduct = GetConfiguredProduct(config.bundle_id);
            if (!IsConfigValid(configuredProduct, "store product " + config.bundle_id))
                return CreateDeal(DailyDealStatus.NotAvailable);

            DailyDealItemData productItemData = GetProductItemData(configuredProduct);
            DailyDealItemData bonusItemData = GetBonusItemData(config.bonus_type, config.bonus_subtype, config.bonus_amount);
            // Any nonzero is_mystery adds the mystery item. Zero leaves Mystery null.
            DailyDealItemData mysteryItemData = GetMysteryItemData(config.is_mystery != 0);
            spriteLibraryService.Dispose(SpriteLibraryId.DailyDeals);
            return new DailyDealData(offerId, configuredProduct.storeProduct.priceText,
                productItemData, bonusItemData, mysteryItemData, config.value);
        }

        /// <summary>
        /// Takes any object so the same check serves both config entries and store products. The
        /// warning names the model's current OfferId.
        /// </summary>
        private bool IsConfigValid(object config, string configType)
        {
            bool isConfigValid = config != null;
            if (!isConfigValid)
                Log.Warning($"Missing {configType} for {dailyDealModel.OfferId}");
            return isConfigValid;
        }

        private DailyDealItemData GetProductItemData(ConfiguredProduct configuredProduct)
        {
            SpritePair spritePair = GetSpritePair(configuredProduct.IdSuffix);
            string name = localizationService.GetText(string.Format(BUNDLE_TITLE_KEY, configuredProduct.IdSuffix));
            // The worth shown is Amount minus discount. For example, Amount 1200 with discount 200
            // shows 1000, formatted by the localization service.
            int netWorth = configuredProduct.Amount - configuredProduct.discount;
            string netWorthString = localizationService.FormatNumber(netWorth);
            // The first bundle entry's type goes into the item's subtype slot, and the item type
            // stays null.
            string type = configuredProduct.bundle.Select(x => x.type).First();
            return new DailyDealItemData(null, type, spritePair, name, netWorthString);
        }

        /// <summary>
        /// Returns null for a deal without a mystery item. Otherwise it returns an item with no
        /// type, the "mystery_gift" sprite and a fixed amount of "1".
        /// </summary>
        private DailyDealItemData GetMysteryItemData(bool isMystery)
        {
            if (!isMystery)
                return null;

            SpritePair spritePair = GetSpritePair("mystery_gift");
            string name = localizationService.GetText("deals.bonus.name.mystery");
            return new DailyDealItemData(null, null, spritePair, name, "1");
        }

        private DailyDealItemData GetBonusItemData(string type, string subtype, int amount)
        {
            // Iso items take their sprite from the iso loader at index 0. Every other bonus is
            // looked up by subtype in the DailyDeals sprite library.
            SpritePair spritePair = type == "iso_item"
                ? isoLoaderService.GetSpritePair(subtype, 0) : GetSpritePair(subtype);
            string name = GetBonusTitle(type, subtype);
            string amountString = localizationService.FormatNumber(amount);
            return new DailyDealItemData(type, subtype, spritePair, name, amountString);
        }

        private SpritePair GetSpritePair(string id)
        {
            var library = spriteLibraryService.Get(SpriteLibraryId.DailyDeals);
            // Only the first sprite of the pair is filled.
            return new SpritePair { firstSprite = library.FindSprite(id) };
        }

        private string GetBonusTitle(string type, string subtype)
        {
            // Iso items use their own localized name. Other bonuses use a key built from the
            // subtype, for example subtype "gems" gives "deals.bonus.name.gems".
            if (type == "iso_item")
            {
                return localizationService.GetIsoItemName(subtype);
            }
            return localizationService.GetText(string.Format(BONUS_TITLE_KEY, subtype));
        }

        [Cleanup]
        public void Cleanup()
        {
            // Stops the timer when the controller is cleaned up and clears the handle.
            wooRoutines.StopCoroutine(timerRoutine);
            timerRoutine = null;
        }
    }

    /// <summary>
    /// Target type for the JSON in a prediction's Value. The field names match the JSON keys.
    /// </summary>
    public class DailyDealPrediction
    {
        public int offer_id;
        public Dictionary<string, object> tracking_params;
    }
}
