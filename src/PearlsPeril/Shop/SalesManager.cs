/*
 * Chooses which time-limited offer to show and records what the player has seen or bought. A sale
 * from the sales config takes priority; otherwise the welcome offer is shown when it is visible,
 * not expired, and either seen before or the user qualifies. Player data keeps one entry per
 * offer, keyed by sale id or product id, whose value is the offer's end date. A present key means
 * the offer was seen, and DateTime.MinValue means a bought welcome offer. Init must run before
 * TimeLimitedOffer, because that property reads salesConfig.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Shop
{
    public class SalesManager
    {
        [Inject]
        public IIAPModel iapModel;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public EnergyManager energyManager;

        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public SessionService sessionService;

        [Inject]
        public IPPTime ppTime;

        public readonly PPSignal hasSeenTimeLimitedOfferSignal = new PPSignal();

        private PearlsPeril.Config.SalesConfig salesConfig;

        private PlayerData PlayerData
        {
            get { return playerPrefsService.Data.playerData; }
        }

        /// <summary>
        /// Links only the sale active at this moment to its product. That link decides whether an
        /// offer is keyed and dated by its sale or by its own id and time_limit.
        /// </summary>
        public void Init(PearlsPeril.Config.SalesConfig salesConfig)
        {
            this.salesConfig = salesConfig;

            PearlsPeril.Config.SalesConfigEntry salesConfigEntry = salesConfig.GetActiveSaleConfig(ppTime.UtcNowEpoch);
            if (salesConfigEntry != null)
            {
                ConfiguredProduct configuredProduct = iapModel.GetConfiguredProduct(salesConfigEntry.bundle_id);
                if (configuredProduct != null)
                {
                    configuredProduct.salesConfig = salesConfigEntry;
                }
            }
        }

        public ConfiguredProduct TimeLimitedOffer
        {
            get
            {
                if (!sessionService.salesDisabled)
                {
                    // A sale qualifies when it is active now, its min_chapter does not exceed the
                    // chapters played, and it is not marked purchased. The first match wins.
                    PearlsPeril.Config.SalesConfigEntry configEntry = this.salesConfig.Find((PearlsPeril.Config.SalesConfigEntry e) => e.IsActive(ppTime.UtcNowEpoch) && e.min_chapter <= sceneService.GameDataChaptersCount && !e.isPurchased);
                    if(configEntry != null)
                    {
                        ConfiguredProduct configuredProduct = iapModel.GetConfiguredProduct(configEntry.bundle_id);
                        if(configuredProduct != null)
                        {
                            return configuredProduct;
                        }
                    }
                }

                ConfiguredProduct welcomeOffer = iapModel.GetWelcomeOfferProduct();

                bool isTLOVisible = welcomeOffer != null && welcomeOffer.visible;
                bool isActive = IsTLOActive(welcomeOffer);
                // A qualifying user sees the welcome offer even before it was ever marked as seen.
                bool hasSeen = HasSeenTLO(welcomeOffer) || UserMeetsRequirementForWelcomeOffer;

                if (isTLOVisible && isActive && hasSeen)
                {
                    return welcomeOffer;
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the stored end date, or a computed one when none is stored. A bought welcome offer
        /// stores MinValue and so is never active again.
        /// </summary>
        private bool IsTLOActive(ConfiguredProduct tlo)
        {
            if(tlo == null)
            {
                return false;
            }

            DateTime endDate = PlayerData.timeLimitedOffers.GetValueOrDefault(GetTLOId(tlo), GetEndDateForTLO(tlo));           
            return endDate > ppTime.UtcNow && endDate > DateTime.MinValue;
        }

        public bool HasSeenWelcomeOffer()
        {
            return HasSeenTLO(iapModel.GetWelcomeOfferProduct());
        }

        public bool HasSeenTLO(ConfiguredProduct tlo)
        {
            if(tlo == null)
            {
                return false;
            }

            return PlayerData.timeLimitedOffers.ContainsKey(GetTLOId(tlo));
        }

        /// <summary>
        /// A bought sale has its entry removed and is flagged isPurchased, which excludes it from
        /// TimeLimitedOffer. A bought welcome offer keeps its entry set to MinValue, so it still
        /// counts as seen but is inactive. Only the sale case dispatches the signal.
        /// </summary>
        public void MarkTLOBought(ConfiguredProduct tlo)
        {
            string id = GetTLOId(tlo);
            bool hasSalesConfig = tlo.salesConfig != null;

            playerPrefsService.Save(data => {
                var offers = data.playerData.timeLimitedOffers;
                if (hasSalesConfig)
                {
                    offers.Remove(id);
                }
                else
                {
                    offers[id] = DateTime.MinValue;
                }
            });

            if (hasSalesConfig)
            {
                tlo.salesConfig.isPurchased = true;
                this.hasSeenTimeLimitedOfferSignal.Dispatch();
            }
        }

        /// <summary>
        /// The end date is stored only on the first view, so the countdown is fixed then. For
        /// example, a time_limit of 48 gives the current time plus 48 hours.
        /// </summary>
        public void MarkTLOAsSeen(ConfiguredProduct tlo)
        {
            string id = GetTLOId(tlo);
            if(!PlayerData.timeLimitedOffers.ContainsKey(id))
            {
                playerPrefsService.Save(data => {
                    data.playerData.timeLimitedOffers[id] = GetEndDateForTLO(tlo);
                });
                this.hasSeenTimeLimitedOfferSignal.Dispatch();
            }
        }

        /// <summary>
        /// A sale ends at its configured end timestamp. Other offers use their stored date, or the
        /// current time plus time_limit hours.
        /// </summary>
        public DateTime GetEndDateForTLO(ConfiguredProduct tlo)
        {
            if(tlo.salesConfig != null)
            {
                return tlo.salesConfig.end.FromUnixTimeStamp();
            }
            return PlayerData.timeLimitedOffers.GetValueOrDefault(tlo.id, ppTime.UtcNow.AddHours(tlo.time_limit));
        }

        private string GetTLOId(ConfiguredProduct tlo)
        {
            return tlo.salesConfig == null ? tlo.id : tlo.salesConfig.sale_id;
        }

        /// <summary>
        /// Only non-buyers who have played scene (2, 1) qualify, and only while they are low on
        /// cash, coins or energy.
        /// </summary>
        private bool UserMeetsRequirementForWelcomeOffer
        {
            get
            {
                return !gameStateService.GameData.IsBuyer
                    && sceneService.HasPlayedScene(2, 1, false)
                    && (IsOutOfCash || IsOutOfCoins || IsOutOfEnergy);
            }
        }

        private bool IsOutOfEnergy
        {
            get { return !energyManager.HasEnergy; }
        }

        /// <summary>
        /// 10 cash or fewer counts as out of cash, and 100 coins or fewer as out of coins.
        /// </summary>
        private bool IsOutOfCash
        {
            get { return resourceManager.GetNumAvailableResources(Resource.Cash(0)) <= 10; }
        }

        private bool IsOutOfCoins
        {
            get { return resourceManager.GetNumAvailableResources(Resource.Coins(0)) <= 100; }
        }
    }
}
