/*
 * Keeps the player's energy in the game state and refills it one point per configured period, up
 * to max_energy. ModifyEnergyBy applies a delta, re-runs CheckEnergyRefill, which keeps
 * next_refill_at (epoch seconds, 0 when full) and the refill timer in step, and then raises
 * Changed. When the timer fires, TryRefill either re-arms for the remaining time or grants a
 * point, which loops back through ModifyEnergyBy. The class also picks energy shop packs and
 * purpose-pack offers from config and decides when unlimited energy may be bought.
 */
using System.Collections.Generic;
using PearlsPeril.Config;
using System;
using Alsanor.MinMVC;
using PearlsPeril.Shop;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using PearlsPeril.Logging;
using PearlsPeril.BoosterTokens;
using System.Linq;
using PearlsPeril.GameScenes;

namespace PearlsPeril.GameState
{
    public class EnergyManager : IEnergyManager
    {
        /// <summary>
        /// Starts as an empty delegate so ModifyEnergyBy can invoke it with no subscribers. The
        /// arguments are the new total and the applied delta.
        /// </summary>
        public ResourceChangedHandler Changed = delegate { };

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public INotificationService notificationService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public IConfigService configService;

        [Inject]
        public SalesManager salesManager;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public IPPTime ppTime;

        [Inject]
        public ILog log;

        [Inject]
        public IBoosterTokenService boosterTokenService;

        private EnergyConfig energyConfig;
        private PacksConfig packsConfig;
        private EnergyProductConfig energyProductConfig;

        /// <summary>
        /// Values are config ids matched against RegularEnergyConfigEntry.id, not sizes in order.
        /// Small is 2 and SmallPurposePack is 9.
        /// </summary>
        public enum PackSize
        {
            Small = 2,
            SmallPurposePack = 9,
            Medium = 3,
            MediumPurposePack = 10,
            Large = 4
        }

        private GameStateData GameData
        {
            get
            {
                return gameStateService.GameData;
            }
        }

        /// <summary>
        /// Configs must be loaded before CheckEnergyRefill, which reads energyConfig. Parse fills
        /// icon and purpose-pack fields on the regular entries before ShopEnergyPacks or offers
        /// read them.
        /// </summary>
        public void Init()
        {
            energyConfig = configService.Get<EnergyConfig>();
            packsConfig = configService.Get<PacksConfig>();
            energyProductConfig = configService.Get<EnergyProductConfig>();

            PackConfigEntryParser.Parse(energyProductConfig.regular);

            CheckEnergyRefill();
        }

        private UnityTimer _refillTimer;
        public UnityTimer RefillTimer
        {
            get
            {
                // Created on first access, so TryRefill is subscribed once per instance.
                if (_refillTimer == null)
                {
                    _refillTimer = new UnityTimer(null, 1f);
                    _refillTimer.OnFinished.AddListener(TryRefill);
                }
                return _refillTimer;
            }
        }

        public int CurrentEnergy
        {
            get
            {
                return GameData.energy.amount;
            }
        }

        public float CurrentEnergyNormalized
        {
            get
            {
                // For example, 15 energy with max_energy 30 gives 0.5. Amounts above max give
                // values over 1.
                return ((float)GameData.energy.amount / energyConfig.max_energy);
            }
        }

        public bool NeedsRefill
        {
            get
            {
                return CurrentEnergy < energyConfig.max_energy;
            }
        }

        public bool HasEnergy
        {
            get
            {
                return GameData.energy.amount > 0 || boosterTokenService.HasUnlimitedEnergyRunning;
            }
        }

        public int ModifyEnergyBy(int amount)
        {
            // While unlimited energy runs, spending is clamped to 0 but gains still apply: -1
            // becomes 0, and +3 stays +3.
            if (boosterTokenService.HasUnlimitedEnergyRunning)
                amount = Math.Max(amount, 0);

            GameData.energy.amount += amount;
            CheckEnergyRefill();
			Changed(GameData.energy.amount, amount);
            return GameData.energy.amount;
        }

        private void CheckEnergyRefill()
        {
            if (NeedsRefill)
            {
                // 0 means no refill is scheduled, so a new schedule starts one full period from
                // now. With now at 1000 and a 300-second period, it is 1300, leaving 300 seconds.
                if (GameData.energy.next_refill_at == 0)
                {
                    GameData.energy.next_refill_at = ppTime.UtcNowEpoch + energyConfig.default_energy_refill;
                }

                var nextRefill = new DateTime(1970, 1, 1).AddSeconds(GameData.energy.next_refill_at);
                log.Info("NEXT REFILL AT: ", nextRefill);
                var remainingTime = GameData.energy.next_refill_at - ppTime.UtcNowEpoch;
                StartTimer(RefillTimer, remainingTime);

                ScheduleLocalNotification();
            }
            else
            {
                // Once energy is full the schedule is cleared, so the next spend starts a fresh
                // period from now.
                GameData.energy.next_refill_at = 0;
                RefillTimer.Cancel(false);
            }
        }

        private void StartTimer(UnityTimer timer, int seconds)
        {
            timer.Start(seconds);
        }

        private void TryRefill()
        {
            // If the timer fires before the stored time, it is re-armed for the difference instead
            // of granting energy.
            if (GameData.energy.next_refill_at > ppTime.UtcNowEpoch)
            {
                StartTimer(RefillTimer, GameData.energy.next_refill_at - ppTime.UtcNowEpoch);
            }
            else
            {
                if (NeedsRefill)
                {
                    // Grants one point for the period that ended and moves on by one period, so an
                    // overdue schedule grants one point per elapsed period until it catches up.
                    GameData.energy.next_refill_at += energyConfig.default_energy_refill;
                    // ModifyEnergyBy runs CheckEnergyRefill again, which restarts the timer from
                    // the advanced next_refill_at.
                    ModifyEnergyBy(1);
                }
            }
        }

        public bool IsFreeUnlimitedEnergy60Available
        {
            get
            {
                return resourceManager.GetBoosterTokenAmount(1) > 0;
            }
        }

        public bool CanBuyUnlimitedEnergy60
        {
            get
            {
                // Every condition must hold: the scene check, buyer or welcome offer seen, today's
                // weekday equal to the config wday cast to DayOfWeek (0 is Sunday), and more than
                // two days since last_token_purchased_at.
                return sceneService.HasPlayedScene(2, 6) && 
                    (GameData.IsBuyer || salesManager.HasSeenWelcomeOffer()) && 
                    ppTime.Now.DayOfWeek == (DayOfWeek)UnlimitedEnergyConfig.wday &&
                    ppTime.Now.Hour <= 23 &&
                    TimeSpan.FromSeconds(ppTime.UtcNowEpoch - GameData.energy.last_token_purchased_at).TotalDays > 2;
            }
        }

        public bool IsBoosterTokenRunning()
        {
            return boosterTokenService != null && boosterTokenService.HasActiveToken;
        }

        public UnlimitedEnergyPackConfigEntry UnlimitedEnergyConfig
        {
            get
            {
                // Only the first unlimited_energy entry is used, and an empty array throws.
                return packsConfig.packs.unlimited_energy[0];
            }
        }

        public void UpdatePurchasedUnlimitedEnergyTimestamp()
        {
            GameData.energy.last_token_purchased_at = ppTime.UtcNowEpoch;
        }

        private RegularEnergyConfigEntry[] shopEnergyPacks;
        public RegularEnergyConfigEntry[] ShopEnergyPacks
        {
            get
            {
                // Built once and cached in Small, Medium, Large order. First throws if a config id
                // is missing.
                if(shopEnergyPacks == null)
                {
                    shopEnergyPacks = new RegularEnergyConfigEntry[]
                    {
                        GetEnergyPackConfigEntry(PackSize.Small),
                        GetEnergyPackConfigEntry(PackSize.Medium),
                        GetEnergyPackConfigEntry(PackSize.Large)
                    };
                }

                return shopEnergyPacks;
            }
        }

        RegularEnergyConfigEntry GetEnergyPackConfigEntry(PackSize packSize)
        {
           return energyProductConfig.regular.First(e => e.id == ((int)packSize));
        }

        public static readonly Dictionary<PackSize, int> packSizeToIconIndex = new Dictionary<PackSize, int>() {
            {PackSize.Small, 1},
            {PackSize.SmallPurposePack, 1},
            {PackSize.Medium, 2},
            {PackSize.MediumPurposePack, 2},
            {PackSize.Large, 3}
        };

        public static bool EntryIsPurposePack(PackSize packSize)
        {
            return packSize == PackSize.SmallPurposePack || packSize == PackSize.MediumPurposePack;
        }

        public RegularEnergyConfigEntry EnergyPurposePackOffer
        {
            get
            {
                if (UserMeetsPurposePackCriteria)
                {
                    // Buyers are offered the medium purpose pack, and others the small one.
                    var type = GameData.IsBuyer ? PackSize.MediumPurposePack : PackSize.SmallPurposePack;
                    return GetEnergyPackConfigEntry(type);
                }

                return null;
            }
        }

        public void HandleEnergyPurposePackOfferReaction(bool canceled)
        {
            // The counter is updated inside the Save callback, and its new value sets how many
            // days from now the next purpose-pack offer waits.
            playerPrefsService.Save(data =>
            {
                PlayerData playerData = data.playerData;
                if (canceled)
                {
                    playerData.timesCanceledEnergyPurposePackOffer = 0;
                }
                else
                {
                    playerData.timesCanceledEnergyPurposePackOffer++;
                }

                var daysTillNextPurposePack = packsConfig.packs_frequency.GetDaysTillNextPurposePack(playerData.timesCanceledEnergyPurposePackOffer);
                playerData.nextEnergyPurposePackOffer = ppTime.UtcNow.AddDays(daysTillNextPurposePack);
            });
        }

        private bool UserMeetsPurposePackCriteria
        {
            get
            {
                // An offer is made only when the player has no energy and no unlimited energy, no
                // time-limited offer is active, and the stored next-offer time has passed.
                var meetsCriteria = sceneService.HasPlayedScene(2, 6) && !HasEnergy && salesManager.TimeLimitedOffer == null && ppTime.UtcNow >= playerPrefsService.Data.playerData.nextEnergyPurposePackOffer;
                return meetsCriteria;
            }
        }

        private void ScheduleLocalNotification()
        {
            // The notification time comes from EnergyRefillCalculator, using current energy and
            // unlocked chapters, not from next_refill_at.
            int refillSeconds = energyConfig.default_energy_refill;
            var calculator = new EnergyRefillCalculator(CurrentEnergy, energyConfig.max_energy, GameData.chapters_unlocked, refillSeconds);
            notificationService.AddEnergyRefillNotification(calculator.FiresAt());
        }
    }
}
