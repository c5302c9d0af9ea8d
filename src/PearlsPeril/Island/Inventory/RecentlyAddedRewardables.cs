/*
 * Tracks ids of recently added rewardables directly in the list held by player prefs data. Every
 * change writes the prefs, and Last returns the newest id or an empty string.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.GameState;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.Inventory
{
    public class RecentlyAddedRewardables : IRecentlyAddedRewardables
    {
        [Inject] public IPlayerPrefsService playerPrefsService;

        List<string> RecentAddedRewardableIds
        {
            get { return playerPrefsService.Data.rewardedIsoItemsData.rewarableIds; }
        }

        public string Last
        {
            // Last returns the final entry, so for ["a","b"] it is "b".
            get { return NewRewarablesAvailable ? RecentAddedRewardableIds[RecentAddedRewardableIds.Count - 1] : string.Empty; }
        }

        public bool NewRewarablesAvailable
        {
            get { return RecentAddedRewardableIds.Count > 0; }
        }

        public void AddRewardableId(string isoItemId)
        {
            // Duplicates are ignored, and an id already present causes no prefs write.
            if (!HasRewardableId(isoItemId))
            {
                RecentAddedRewardableIds.Add(isoItemId);

                SaveToPlayerPrefs();
            }
        }

        public bool RemoveRewardableId(string isoItemId)
        {
            bool removed = RecentAddedRewardableIds.Remove(isoItemId);

            // The write happens even when the id was not in the list.
            SaveToPlayerPrefs();

            return removed;
        }

        public bool HasRewardableId(string isoItemId)
        {
            return RecentAddedRewardableIds.Contains(isoItemId);
        }

        private void SaveToPlayerPrefs()
        {
            playerPrefsService.WriteData(true);
        }
    }
}
