/*
 * Holds the player's game state as plain serializable fields, plus a few derived properties and
 * conveniences on top of them. Tutorial and reward markers are packed as bits in the flags
 * integer, with each FlagPosition mapping to one bit, and the Mark methods here only set bits.
 * Buyer status combines the persisted money_spent_total with a session-only flag. The daily puzzle
 * is filled with a default on first read, so callers get an object even when none was loaded.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PearlsPeril.HOScene;
using PearlsPeril.Shared;
using PearlsPeril.Shop;

namespace PearlsPeril.GameState
{
    public class GameStateData : IsoGameData
    {
        public GameStateData()
        {
            // A fresh instance gets an empty list instead of null.
            viral_gate = new List<string>();
        }

        public List<string> viral_gate;
        public int badges;
        public int coins;
        public int cash;
        public int prestige;
        public int max_prestige;
        public List<int> ad_transactions;
        public List<int> tournament_ad_transactions;
        public List<int> booster_ad_transactions;
        public int flags;
        public List<string> achievements;
        public int mission;
        public Nullable<int> unlock_chapter_at;
        public int session_count;
        public int badges_at_progression_reset;
        public int scenes_played;
        public int chapters_unlocked;
        public Energy energy;
        public Inventory inventory;
        public BoosterTokenInventory booster_token_inventory;
        public List<SceneGameData> scenes;
        public IsoItemInventory iso_item_inventory;
        public IsoItemInventory building_inventory;
        public Nullable<int> progression_reset_at;
        public int server_time;
        public int days_since_install;
        public CollectionInventory collection_inventory;
        public RewardedIsoItemsState rewardable_iso_inventory;
        public AdventureClubsStartResponseData adventure_clubs;
        public int activity_segment;
        public float money_spent_total;
        public int last_purchase;

        private DailyPuzzle dailyPuzzle;
        public DailyPuzzle daily_puzzle
        {
            get
            {
                // A missing daily puzzle, whether null on first read or after being set to null,
                // is replaced by DailyPuzzle.Default() and kept.
                if (dailyPuzzle == null)
                    dailyPuzzle = DailyPuzzle.Default();
                return dailyPuzzle;
            }

            set
            {
                dailyPuzzle = value;
            }
        }

        public TournamentData tournament;
        public List<EventState> events;
        public ABTestsState ab_tests;

        public bool video_ads;
        public bool tournament_video_ads;

        public bool booster_video_ads;
        public BoosterTokenData active_tokens;

        // Is not from the server - it exists only in the local save file.
        public bool UserBoughtDuringSession { get; set; }

        // Whether the user has spent money at all, in total or during the current session
        public bool IsBuyer
        {
            get
            {
                return money_spent_total > 0 || UserBoughtDuringSession == true;
            }
        }

        public bool HasResetProgression
        {
            get
            {
                return badges_at_progression_reset > 0;
            }
            set
            {
                badges_at_progression_reset = badges;
            }
        }

        public DailyDealGameState daily_deals;

        #region Flag check convenience properties

        /// <summary>
        /// Each Has or Is flag property and its Mark method use the same FlagPosition, so the
        /// getter turns true after the matching Mark call.
        /// </summary>
        public bool HasSeenInventoryTutorial
        {
            get
            {
                return IsFlagSet(FlagPosition.inventory_tutorial_done);
            }
        }

        public bool HasSeenBuildingInventoryTutorial
        {
            get
            {
                return IsFlagSet(FlagPosition.building_inventory_tutorial);
            }
        }

        public void MarkInventoryTutorialAsSeen()
        {
            SetFlag(FlagPosition.inventory_tutorial_done);
        }

        public void MarkBuildingInventoryTutorialAsSeen()
        {
            SetFlag(FlagPosition.building_inventory_tutorial);
        }

        public bool IsDecorationTutorialCompleted
        {
            get
            {
                return IsFlagSet(FlagPosition.deco_lite_tutorial_done);
            }
        }

        public void MarkDecorationTutorialCompleted()
        {
            SetFlag(FlagPosition.deco_lite_tutorial_done);
        }

        public bool IsTournamentTutorialCompleted
        {
            get
            {
                return IsFlagSet(FlagPosition.tournament);
            }
        }

        public void MarkTournamentTutorialCompleted()
        {
            SetFlag(FlagPosition.tournament);
        }

        public bool IsTeoFreeRefillAvailable
        {
            get
            {
                // Reads the received bit inverted: the refill is available until
                // MarkTeoFreeRefillAsReceived sets it.
                return !IsFlagSet(FlagPosition.teo_free_refill_received);
            }
        }

        public bool HasSeenIslandExpansionTutorial
        {
            get
            {
                return IsFlagSet(FlagPosition.new_island_regions_done);
            }
        }

        public void MarkIslandExpansionTutorialCompleted()
        {
            SetFlag(FlagPosition.new_island_regions_done);
        }

        public void MarkTeoFreeRefillAsReceived()
        {
            SetFlag(FlagPosition.teo_free_refill_received);
        }

        private bool IsFlagSet(FlagPosition position)
        {
            // Every bit of the mask must be set, and with the single-bit masks from GetFlagValue
            // this tests one bit. For example, flags 5 and position 3 give mask 4, and 5 & 4 == 4,
            // so the flag is set.
            int check = GetFlagValue(position);
            return (flags & check) == check;
        }

        private void SetFlag(FlagPosition position)
        {
            // OR-ing leaves the other flag bits unchanged, and setting an already set bit does
            // nothing.
            flags |= GetFlagValue(position);
        }

        private int GetFlagValue(FlagPosition position)
        {
            // Subtraction binds tighter than the shift, so this is 1 << (position - 1): position 1
            // gives bit value 1, and position 3 gives 4.
            return 1 << (int) position - 1;
        }

        #endregion  // Flag check convenience properties
    }
}
