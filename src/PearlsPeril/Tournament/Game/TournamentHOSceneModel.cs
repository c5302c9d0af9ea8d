/*
 * Runs the scoring and item rules for one timed hidden-object round in a tournament.
 * InitTournament supplies the difficulty pattern, scoring config, duration and id, and it must run
 * before SetupItems or any score property, because those read the config. SetupItems picks one
 * random item per pattern slot. GetCurrentlyFindableItems hands those items out in batches. Each
 * FindItem call adds the item's difficulty score times a chain multiplier. UpdateModel advances
 * the clocks and lets the multiplier decay one step each time its chain timer runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using TMPro;
using UnityEngine;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;

namespace PearlsPeril.Tournament.Game
{
    public class TournamentHOSceneModel : HOSceneModel
    {
        [Inject] public IGameStateService gameStateService = null;

        /// <summary>
        /// Count of items chosen by SetupItems, kept after found items are removed from
        /// allFindableItems.
        /// </summary>
        public int AllItemsToBeFoundAmount { get; private set; }

        private List<AssetBundleHOItem> currentFindableItems;
        public TournamentDifficultyPattern tournamentDifficultyPattern;
        private TournamentScoringConfig tournamentScoringConfig;
        public int tournamentDuration;
        
        /// <summary>
        /// Set by RegisterTimeIsUp so that CalculateTimeBonus counts zero seconds left, whatever
        /// the clock says.
        /// </summary>
        private bool isTimeUp = false;

        public int tournamentId;

        public TournamentHOSceneModel () : base ()
        {
        }
        
        protected override ScoringConfigEntryTime ScoringConfigEntryTime => tournamentScoringConfig.time;
        protected override ScoringConfigEntryAccuracy ScoringAccuracyConfig => tournamentScoringConfig.accuracy;
        protected override ScoringConfigEntryHints ScoringHintsConfig => tournamentScoringConfig.hints;
        /// <summary>
        /// Paid only once every chosen item has been found, because FindItem removes each found
        /// item from allFindableItems.
        /// </summary>
        public int CompletionScore => allFindableItems.Count == 0 ? tournamentScoringConfig.completion.score : 0;
        private int TimeBonusScore => tournamentScoringConfig.completion.time_bonus;

        /// <summary>
        /// A tie with the stored tournament high score also counts as a high score.
        /// </summary>
        public override bool IsHighScore => gameStateService.GameData.tournament.hscore <= TotalScore;

        public void RegisterTimeIsUp()
        {
            isTimeUp = true;
        }

        protected override int CalculateTotalScore ()
        {
            // With no item found, the item score is forced to zero, and the time, accuracy and
            // hint bonuses below also return zero.
            if (foundItems.Count == 0)
            {
                score = 0;
            }


            return score + TimeScore + AccuracyScore + HintScore + CompletionScore;
        }

        protected override int CalculateTimeBonus ()
        {
            var bonus = 0;

            if (foundItems.Count > 0)
            {
                int bonusTimeSlices = 10;
                // The cast truncates, and time already past the duration clamps to zero. Example:
                // duration 60, elapsed 45.7 gives 14; with time_bonus 5 the bonus is 5 × 14 × 10 =
                // 700.
                var timeLeft = isTimeUp ? 0 : (int)Math.Max(0f, tournamentDuration - timeSinceSceneStart);
                bonus = TimeBonusScore * timeLeft * bonusTimeSlices;    
            }

            return bonus;
        }

        protected override int CalculateAccuracyBonus ()
        {
            return foundItems.Count != 0 ? base.CalculateAccuracyBonus() : 0;
        }

        protected override int CalculateHintBonus ()
        {
            return foundItems.Count != 0 ? base.CalculateHintBonus() : 0;
            
        }
        
        public void InitTournament(TournamentDifficultyPattern tournamentDifficultyPattern,
            TournamentScoringConfig tournamentScoringConfig, TournamentDefinition tournamentDefinition)
        {
            
            this.tournamentDifficultyPattern = tournamentDifficultyPattern;
            this.tournamentScoringConfig = tournamentScoringConfig;
            this.tournamentDuration = tournamentDefinition.duration;
            this.tournamentId = tournamentDefinition.id;
        }

        public override List<AssetBundleHOItem> GetCurrentlyFindableItems()
        {
            // Refills only when the current batch is null or fully emptied. The next batch is then
            // taken from the front of allFindableItems, from which FindItem has already removed
            // the found items.
            if (currentFindableItems.IsNullOrEmptyCollection())
            {
                // Takes at most numConcurrentFindableItems items, fewer when that many are not
                // left.
                currentFindableItems = allFindableItems.GetRange(0, Mathf.Min(allFindableItems.Count, numConcurrentFindableItems));
            }

            return currentFindableItems;
        }
        
        /// <summary>
        /// Separate from FindItem: callers must also remove the item here, or the batch never
        /// empties and no refill happens.
        /// </summary>
        public void RemoveItemFromCurrentFindableList(AssetBundleHOItem item)
        {
            currentFindableItems.Remove(item);
        }

        protected override void SetupItems (List<AssetBundleHOItem> hoItems, List<AssetBundleHOItem> clues,
            int[] itemsOfDifficulty)
        {
            allFindableItems = new List<AssetBundleHOItem>();

            var hoPattern = tournamentDifficultyPattern.values;
            var tournamentPattern = hoPattern;

            // Each pattern value is a difficulty. One distinct item of that difficulty is drawn
            // per value, so the pattern [1,1,2] yields two different difficulty-1 items and one
            // difficulty-2 item.
            foreach (var hoPatternValue in tournamentPattern)
            {
                var tournamentDifficultyItems = new List<AssetBundleHOItem>();

                foreach (var hoItem in hoItems)
                {
                    // The Contains check keeps a repeated pattern value from choosing the same
                    // item twice.
                    if (hoItem.difficulty == hoPatternValue == true && !allFindableItems.Contains(hoItem))
                    {
                        tournamentDifficultyItems.Add(hoItem);
                    }
                }

                // If no unchosen item of that difficulty remains, the slot is skipped and the
                // round has fewer items than pattern values.
                if (tournamentDifficultyItems.Count > 0)
                {
                    allFindableItems.Add(tournamentDifficultyItems.RandomElement(false));
                }
            }

            // Max throws on an empty sequence, so the pattern needs at least one value.
            var maxDifficulty = tournamentDifficultyPattern.values.Max();
            List<AssetBundleHOItem> normalDifficultyItems = hoItems.Where(item => !allFindableItems.Contains(item)).ToList();
            // Leftover items harder than every pattern value, plus all clues, become unused. Every
            // other leftover item stays in the scene as a non-findable item.
            unusedItems = normalDifficultyItems.Where(item => item.difficulty > maxDifficulty).Concat(clues).ToList();
            nonFindableItems = normalDifficultyItems.Where(item => !unusedItems.Contains(item)).ToList();
            AllItemsToBeFoundAmount = allFindableItems.Count;
        }

        public override FindItemResult FindItem (AssetBundleHOItem item)
        {
            var result = FindItemResult.None;

            if (foundItems.Contains(item))
                throw new UnityException("Item already found");

            if (!allFindableItems.Contains(item))
                throw new UnityException("Item not findable");
            
            timeSinceLastFoundItem = 0;
            
            var difficulty = item.difficulty;
            // The item's difficulty is used as an index into difficulty_item_score, so every
            // difficulty in play needs an entry there.
            var itemScore = tournamentScoringConfig.difficulty_item_score[difficulty];
            
            // Scored at the multiplier in force before this find advances it. Example: item score
            // 100 at multiplier 2 adds 200, and the multiplier then rises to 3.
            var multipiedScore = itemScore * bonusMultiplier;
            score += multipiedScore;

            ProcessItemFoundForMultiplier();

            allFindableItems.Remove(item);
            foundItems.Add(item);
            // Always FindItemResult.None here; a failed find throws instead.
            return result;
        }


        public override void UpdateModel (float deltaTime)
        {
            timeLeftForMultiplier -= deltaTime;
            timeSinceSceneStart += deltaTime;
            timeSinceLastFoundItem += deltaTime;

            // The multiplier only changes once its chain timer has run out.
            if (timeLeftForMultiplier > 0)
                return;

            timeLeftForMultiplier = 0;
            bonusMultiplier -= 1;

            if (bonusMultiplier <= 1)
            {
                bonusMultiplier = 1;
            }

            else
            {
                // Restarts the timer for the lowered level. ChainTimes holds milliseconds, and
                // level n uses entry n−2. Example: dropping from 3 to 2 reloads ChainTimes[0], so
                // 3000 becomes 3 seconds.
                originalTimeAllocatedForMultiplier = (float)(tournamentScoringConfig.ChainTimes[bonusMultiplier - 2]) / 1000;
                timeLeftForMultiplier = originalTimeAllocatedForMultiplier;
            }
        }

        public override float GetBonusMultiplierFillValue ()
        {
            // Each multiplier level above 1 owns an equal slice of the bar. Example: four chain
            // times give 0.25 per level; multiplier 3 with half its time left gives 1×0.25 +
            // 0.25×0.5 = 0.375.
            var fillAmountPerMultiplier = 1f / tournamentScoringConfig.ChainTimes.Count;
            return (bonusMultiplier - 2) * fillAmountPerMultiplier + fillAmountPerMultiplier * (timeLeftForMultiplier / originalTimeAllocatedForMultiplier);
        }

        protected override void ProcessItemFoundForMultiplier ()
        {
            var chainTimes = tournamentScoringConfig.ChainTimes;
            // The levels run from 1 to ChainTimes.Count + 1, one level above 1 for each chain
            // time.
            var multiplierMax = chainTimes.Count + 1;

            // A find raises the multiplier while its timer still runs, or when it sits at the base
            // level 1. Example: chain times [3000,2000] cap the multiplier at 3, and a find at 1
            // moves it to 2 with a 3 second timer.
            if (timeLeftForMultiplier > 0 || bonusMultiplier == 1)
            {
                bonusMultiplier += 1;

                if (bonusMultiplier > multiplierMax)
                {
                    bonusMultiplier = multiplierMax;
                }   
            }

            // The index is clamped at zero so level 1 reads the first chain time instead of index
            // −1.
            var chanceIndex = Math.Max(0, bonusMultiplier - 2);
            
            originalTimeAllocatedForMultiplier = (float)(tournamentScoringConfig.ChainTimes[chanceIndex]) / 1000;
            timeLeftForMultiplier = originalTimeAllocatedForMultiplier;
        }
    }
}
