/*
 * Holds the player's saved game state as plain fields. Boolean markers are packed into bits of the
 * flags integer through a private helper. daily_puzzle is created with default values the first
 * time it is read, if nothing was set.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Island;
using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	[Serializable]
	public class GameData : IsoGameData
    {
		public int badges;
		public int coins;
		public int cash;
		public int unlimited_energy_tokens;
		public int prestige;
		public int max_prestige;
		public List<int> ad_transactions;
        public int flags;
		public List<string> achievements;
		public int mission;
		public int unlock_chapter_at;
        public int session_count;
        public int badges_at_progression_reset;
		public int scenes_played;
		public int chapters_unlocked;
		public Energy energy;
		public Inventory inventory;
		public List<SceneGameData> scenes;
		public IsoItemInventory iso_item_inventory;
        public int? progression_reset_at;
		public int server_time;
		public RewardedIsoItemsState rewardable_iso_inventory;
        public int activity_segment;
        public bool isBuyer;

        private DailyPuzzle dailyPuzzle;
        public List<EventState> events;

		/// <summary>
		/// Reads true once the recorded badge count is above zero. Assigning any value, true or
		/// false, copies the current badges into badges_at_progression_reset.
		/// </summary>
		public bool HasResetProgression
		{
			get { return badges_at_progression_reset > 0; }
			set { badges_at_progression_reset = badges; }
		}

        /// <summary>
        /// Newtonsoft serializes this public property, not the private dailyPuzzle field behind it.
        /// Reading it never returns null, because a null backing field is replaced with
        /// DailyPuzzle.Default().
        /// </summary>
        public DailyPuzzle daily_puzzle
        {
            get
            {   
                if (dailyPuzzle == null)
                {
                    dailyPuzzle = DailyPuzzle.Default();
                }
                return dailyPuzzle;
            }
            set { dailyPuzzle = value; }
        }

        public bool HasSeenInventoryTutorial
        {
            get { return IsFlagSet(FlagPosition.inventory_tutorial_done); }
        }

        public void MarkInventoryTutorialAsSeen()
        {
            SetFlag(FlagPosition.inventory_tutorial_done);
        }

        public bool IsVIP
        {
            get { return IsFlagSet(FlagPosition.vip); }
        }

        /// <summary>
        /// True only when the position's bit is set in flags.
        /// </summary>
        private bool IsFlagSet(FlagPosition position)
        {
            var positionValue = GetFlagValue(position);
            return (flags & positionValue) == positionValue;
        }

        private void SetFlag(FlagPosition position)
        {
            // Only sets bits. No member here clears a flag once it is set.
            flags |= GetFlagValue(position);
        }

        /// <summary>
        /// Positions are 1-based: enum value n maps to bit n-1. For example, a value of 3 gives 1
        /// &lt;&lt; 2 = 4.
        /// </summary>
        private int GetFlagValue(FlagPosition position)
        {
            return 1 << ((int)position - 1);
        }
	}
}
