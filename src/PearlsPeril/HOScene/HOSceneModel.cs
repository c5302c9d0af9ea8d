/*
 * Tracks one hidden-object round. It sorts the scene's items into findable, non-findable and
 * unused pools, records finds, missed taps and hints, and turns them into scores and rewards. Init
 * must run first, because it fixes the badge count that selects the scoring config and item
 * counts, picks the clue and seeds the extra rewards. During play, UpdateModel advances the clocks
 * and FindItem feeds a timed chain multiplier. Afterwards, the cached score properties and the
 * coin, mastery and reward calculations read that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Collections;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
	public class HOSceneModel
	{
		//Why not just use the ScoringConfigEntry? 
		//Because in some dynamic levels we need other timings.
		//This way dynamic scene types can override this to return a specific config part.
		private ScoringConfigEntry scoringConfigEntry => scoringConfig.mastery[startBadgesForScene];

		/// <summary>
		/// These entries are looked up by startBadgesForScene, so they stay fixed for the round;
		/// subclasses may override them to supply other timings.
		/// </summary>
		protected virtual ScoringConfigEntryChain ScoringConfigEntryChain => scoringConfigEntry.chain;

		protected virtual ScoringConfigEntryTime ScoringConfigEntryTime => scoringConfigEntry.time;
		
		[Inject]
		public IContext context;

		[Inject]
		public ILog log;

		[Inject]
		public ExtraRewards extraRewards;

		[Inject]
		public CollectionsController collectionsController;

		[Inject]
		public ISceneMastery sceneMastery;

		public const int NUM_MISSED_TAPS_BEFORE_PENALTY = 7;
		private const int MAX_BONUS_MULTIPLIER = 9;
		private const int MIN_BONUS_MULTIPLIER = 1;

		public string sceneId { get; private set; }

		private const int NUM_DIFFICULTY_LEVELS = 5;

		private AssetBundleHOScene sceneAssetBundle;

		private SceneGameData sceneGameData;
		private SceneConfigEntry sceneConfigEntry;
		private ScoringConfig scoringConfig;

		public List<AssetBundleHOItem> allFindableItems = new List<AssetBundleHOItem>();
		public List<AssetBundleHOItem> nonFindableItems = new List<AssetBundleHOItem>();
		public List<AssetBundleHOItem> unusedItems = new List<AssetBundleHOItem>();

		public AssetBundleHOItem clueItem { get; private set; }

		public AssetBundleHOItem foundClueItem { get; private set; }

		public List<AssetBundleHOItem> foundItems = new List<AssetBundleHOItem>();

		private List<AssetBundleHOItem> itemsWithExtraRewards = new List<AssetBundleHOItem>();
		private List<string> possibleExtraRewards = new List<string>();
		private List<string> foundExtraRewards = new List<string>();

		/// <summary>
		/// True only when every findable item is found while a chosen clue is still unfound.
		/// </summary>
		public bool hasToFindClue =>
			clueItem != null && foundClueItem == null && allFindableItems.Count <= 0;

		/// <summary>
		/// How many entries at the head of allFindableItems are offered at once.
		/// </summary>
		public int numConcurrentFindableItems { get; protected set; }

		public int numMissedTaps { get; private set; }
		private int totalNumMissedTaps;
		public int numHintsUsed { get; private set; }
		public int numAutomatedHintsUsed { get; private set; }

		public int bonusMultiplier { get; protected set; }

		private SceneRewardConfigEntry sceneRewardConfig;

		/// <summary>
		/// Unlike startBadgesForScene, this reads the live mastery value on each access.
		/// </summary>
		public int CurrentBadgesForScene => sceneMastery.GetFilledBadges(sceneConfigEntry, sceneGameData.mastery);

		public enum FindItemResult
		{
			None,
			FoundExtraReward
		}

		public float masteryModifier;
		public int startBadgesForScene;

		protected float originalTimeAllocatedForMultiplier;
		protected float timeLeftForMultiplier;
		protected float timeSinceSceneStart;
		protected float timeSinceLastFoundItem;

		public int score { get; protected set; }

		public int TimeScore
		{
			// Each score is computed on first read and then cached, with -1 meaning not yet
			// computed. Reading one mid-round freezes it, so read them only after play ends.
			get => timeScore != -1 ? timeScore : timeScore = CalculateTimeBonus();
		}

		public int HintScore
		{
			get => hintScore != -1 ? hintScore : hintScore = CalculateHintBonus();
		}

		public int AccuracyScore
		{
			get => accuracyScore != -1 ? accuracyScore : accuracyScore = CalculateAccuracyBonus();
		}

		public int TotalScore
		{
			get => totalScore != -1 ? totalScore : totalScore = CalculateTotalScore();
		}

		public int MasteryScore
		{
			get => masteryScore != -1 ? masteryScore : masteryScore = GetMasteryScore();
		}
		
		private int timeScore = -1;
		private int hintScore = -1;
		private int accuracyScore = -1;
		private int totalScore = -1;
		private int masteryScore = -1;

		/// <summary>
		/// A total equal to the stored high score also counts.
		/// </summary>
		public virtual bool IsHighScore => sceneGameData.hscore <= TotalScore;

		public virtual List<AssetBundleHOItem> GetCurrentlyFindableItems()
		{
			// Returns the head of the unfound list. For example, 9 left with 6 concurrent gives
			// indexes 0 to 5; as FindItem removes items, later ones move up.
			return allFindableItems.GetRange(0, Mathf.Min(allFindableItems.Count, numConcurrentFindableItems));
		}

		protected virtual ScoringConfigEntryAccuracy ScoringAccuracyConfig => scoringConfigEntry.accuracy;

		protected virtual ScoringConfigEntryHints ScoringHintsConfig => scoringConfigEntry.hints;

		public BoosterTokenType BoosterToApplyAtSceneEnd { get; private set; }

		#region External interface

		/// <summary>
		/// Order matters. The badge count must exist before SetupItems reads per-difficulty counts,
		/// the clue must be chosen before SetupItems so it stays out of the unused pool, and
		/// rewards are assigned only once the findable list is filled.
		/// </summary>
		public void Init(AssetBundleHOScene items, int numConcurrentFindableItems, SceneGameData sceneGameData,
			SceneConfigEntry sceneConfigEntry, ScenesGeneralConfig sceneGeneralConfig, ScoringConfig scoringConfig,
			int sceneCount, float masteryModifier = 1, BoosterTokenType boosterType = null)
		{
			sceneId = sceneGameData.id;
			this.sceneGameData = sceneGameData;
			this.sceneConfigEntry = sceneConfigEntry;
			this.scoringConfig = scoringConfig;
			this.numConcurrentFindableItems = numConcurrentFindableItems;
			sceneRewardConfig = sceneGeneralConfig.scene_reward;
			startBadgesForScene = sceneMastery.GetFilledBadges(sceneConfigEntry, sceneGameData.mastery);
			sceneAssetBundle = items;
			this.masteryModifier = masteryModifier;
			BoosterToApplyAtSceneEnd = boosterType;

			List<AssetBundleHOItem> clues = sceneAssetBundle.items.Where(item => item.clue).ToList();
			List<AssetBundleHOItem> hoItems = sceneAssetBundle.items.Except(clues).ToList();

			// Percentage of the top mastery threshold reached: mastery 50 against mastery[4] 200
			// gives 25. The next clue unlocks when its threshold is at most this.
			float items_in_scene = 100 * sceneGameData.mastery / sceneConfigEntry.mastery[4];
			if (sceneGameData.clues < sceneConfigEntry.clues.Length &&
			   sceneConfigEntry.clues[sceneGameData.clues] <= items_in_scene)
			{
				// Picks the clue whose clueOrder is one past the number of clues already
				// collected.
				clueItem = clues.First(c => c.clueOrder == sceneGameData.clues + 1);
			}

			SetupItems(hoItems, clues, sceneGeneralConfig.GetItemsOfDifficultyForMastery(startBadgesForScene));

			if (sceneCount > 2)
				SetupExtraRewards();

			SetupValues();
		}

		/// <summary>
		/// For each difficulty 0 to 4, the configured count of items is drawn with
		/// RandomElement(true) into allFindableItems, and itemsForDifficulty is then added to
		/// nonFindableItems. A count of zero sends that whole difficulty to unusedItems, so counts
		/// {3,2,0,1,0} leave difficulties 2 and 4 unused. itemsOfDifficulty needs at least five
		/// entries.
		/// </summary>
		protected virtual void SetupItems(List<AssetBundleHOItem> hoItems, List<AssetBundleHOItem> clues, int[] itemsOfDifficulty)
		{
			var unUsedClues = clues.Where(c => c != clueItem);	
			unusedItems.AddRange(unUsedClues);

			// given the items_of_difficulty list from config, we pick a number of items from each item difficulty.
			for (int difficulty = 0; difficulty < NUM_DIFFICULTY_LEVELS; difficulty++)
			{
				var itemsForDifficulty = hoItems.FindAll(i => i.difficulty == difficulty);
				var itemCountForDifficulty = itemsOfDifficulty[difficulty];
				if (itemCountForDifficulty > 0)
				{
					for (int i = 0; i < itemCountForDifficulty; i++)
					{
						allFindableItems.Add(itemsForDifficulty.RandomElement(true));
					}
					
					//the rest of the items with the same difficulty belong in the non-findable pool.
					nonFindableItems.AddRange(itemsForDifficulty);
				}
				else
				{
					//The items with a difficulty where items_of_difficulty is 0 are completely inactive and left unused.
					unusedItems.AddRange(itemsForDifficulty);
				}
			}
		}


		private void SetupValues()
		{
			bonusMultiplier = MIN_BONUS_MULTIPLIER;
		}

		/// <summary>
		/// Throws for an item already found or not currently findable. The multiplier is updated
		/// before scoring, so this find uses the new value: a difficulty score of 30 at multiplier
		/// 3 adds 90.
		/// </summary>
		public virtual FindItemResult FindItem(AssetBundleHOItem item)
		{
			FindItemResult result = FindItemResult.None;

			if (foundItems.Contains(item))
			{
				throw new UnityException("Item already found");
			}

			if (!allFindableItems.Contains(item))
			{
				throw new UnityException("Item not findable");
			}

			// Restarts the idle clock that Duration and the time bonus subtract.
			timeSinceLastFoundItem = 0;

			ProcessItemFoundForMultiplier();

			var foundReward = CheckItemForExtraRewards(item);
			if (foundReward)
			{
				result = FindItemResult.FoundExtraReward;
			}


			int difficulty = item.difficulty;
			int newScore = scoringConfig.difficulty_item_score[difficulty];
			newScore *= bonusMultiplier;
			score += newScore;

			allFindableItems.Remove(item);
			foundItems.Add(item);

			return result;
		}

		/// <summary>
		/// With no clue chosen, this leaves foundClueItem null.
		/// </summary>
		public void FindClue()
		{
			foundClueItem = clueItem;
		}

		/// <summary>
		/// Every miss adds to the accuracy total, while the streak counter trips a penalty on each
		/// seventh miss and restarts, so misses 7 and 14 trip it.
		/// </summary>
		public void RegisterMissedHit(out bool penaltyTripped)
		{
			penaltyTripped = false;

			totalNumMissedTaps++;
			numMissedTaps += 1;

			if (numMissedTaps >= NUM_MISSED_TAPS_BEFORE_PENALTY)
			{
				numMissedTaps = 0;
				penaltyTripped = true;
			}
		}

		public void RegisterHintUsed()
		{
			numHintsUsed += 1;
		}

		public void RegisterAutomatedHintUsed()
		{
			numAutomatedHintsUsed += 1;
		}
		public void RegisterAutomatedHintsDisabled()
		{
			numAutomatedHintsUsed = -1;
		}

		/// <summary>
		/// Undoes one miss in both counters; neither drops below zero.
		/// </summary>
		public void DecrementMissedHitCounter()
		{
			numMissedTaps -= 1;
			if (numMissedTaps < 0)
			{
				numMissedTaps = 0;
			}

			totalNumMissedTaps--;
			if (totalNumMissedTaps < 0)
			{
				totalNumMissedTaps = 0;
			}
		}


		public bool HasExtraRewards(AssetBundleHOItem item)
		{
			return itemsWithExtraRewards.Contains(item);
		}

		/// <summary>
		/// Rewards are handed out in list order rather than bound to an item: whichever rewarded
		/// item is found takes entry 0 via RemoveAndGetAt.
		/// </summary>
		private bool CheckItemForExtraRewards(AssetBundleHOItem item)
		{
			bool result = false;

			if (HasExtraRewards(item))
			{
				var reward = possibleExtraRewards.RemoveAndGetAt(0);
				foundExtraRewards.Add(reward);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Time from scene start to the last find, truncated: 95 s elapsed with the last find 15 s
		/// ago gives 80.
		/// </summary>
		public int Duration()
		{
			return (int)(timeSinceSceneStart - timeSinceLastFoundItem);
		}

		/// <summary>
		/// Truncates after the balancing modifier, then applies the booster: a total of 1500 at 0.8
		/// gives 1200, or 2400 with a mastery booster.
		/// </summary>
		private int GetMasteryScore()
		{
			var multiplier = GetBoosterMultiplierForType(BoosterTokenType.MASTERY);

			//mastery modifier is applied for balancing
			int masteryScore = (int)(TotalScore * masteryModifier);

			return masteryScore * multiplier;
		}

		/// <summary>
		/// Returns 2 when the requested type is the booster given to Init, otherwise 1.
		/// </summary>
		private int GetBoosterMultiplierForType(BoosterTokenType boosterType)
		{
			if (boosterType == BoosterToApplyAtSceneEnd)
			{
				return 2;
			}

			return 1;
		}
		#endregion

		#region Time-based score increase

		#region Multiplier
		/// <summary>
		/// A find while chain time remains raises the multiplier by one, up to 9; otherwise it
		/// resets to 1. The window then shrinks but not below the minimum: start 10 s, decrease 1 s
		/// and minimum 4 s give 7 s at multiplier 3 and 4 s at multiplier 9. Time left starts at 0,
		/// so the first find starts at 1.
		/// </summary>
		protected virtual void ProcessItemFoundForMultiplier()
		{
			if (timeLeftForMultiplier > 0)
			{
				bonusMultiplier += 1;
				if (bonusMultiplier > MAX_BONUS_MULTIPLIER)
					bonusMultiplier = MAX_BONUS_MULTIPLIER;
			}
			else
			{
				bonusMultiplier = MIN_BONUS_MULTIPLIER;
			}

			//refresh next bonus multiplier

			//when having the max multiplier, increase it only up to min possible time, else speedrunning is not possible
			originalTimeAllocatedForMultiplier = ScoringConfigEntryChain.StartTimeInSeconds - (bonusMultiplier * ScoringConfigEntryChain.DecreaseTimeInSeconds);
			originalTimeAllocatedForMultiplier = Mathf.Max(originalTimeAllocatedForMultiplier,
				ScoringConfigEntryChain.MinimumTimeInSeconds);

			timeLeftForMultiplier = originalTimeAllocatedForMultiplier;
		}
		#endregion

		/// <summary>
		/// Once chain time runs out, the multiplier drops to 1 at once, while the clocks feeding
		/// Duration and the time bonus keep advancing.
		/// </summary>
		public virtual void UpdateModel(float deltaTime)
		{
			timeLeftForMultiplier -= deltaTime;

			//reset the bonus multiplier when the time ran out
			if (timeLeftForMultiplier <= 0f)
			{
				bonusMultiplier = MIN_BONUS_MULTIPLIER;
			}

			//"time" scores starts to decrease when nothing happens:
			timeSinceSceneStart += deltaTime;
			timeSinceLastFoundItem += deltaTime;
		}

		/// <summary>
		/// Equals 1 right after a find, then falls to 0 and below as UpdateModel keeps subtracting.
		/// </summary>
		public virtual float GetBonusMultiplierFillValue()
		{
			return timeLeftForMultiplier / originalTimeAllocatedForMultiplier;
		}
		#endregion

		#region Score calculations
		/// <summary>
		/// Counts whole intervals up to the last find. For example, 80 s with a 5 s interval is 16
		/// intervals, so a start of 1000 minus 16 × 10 gives 840, floored at the minimum.
		/// </summary>
		protected virtual int CalculateTimeBonus()
		{
			//because no time scores need to be calculated when no item has been found!!
			var timeConsumedForNotFinding = timeSinceSceneStart - timeSinceLastFoundItem;

			float updateIntervalInSeconds = ScoringConfigEntryTime.UpdateIntervalInSeconds;
			int startScore = ScoringConfigEntryTime.start_score;
			int decScore = ScoringConfigEntryTime.decrease_score;
			int minScore = ScoringConfigEntryTime.minimum_score;

			int intervalCount = Mathf.FloorToInt(timeConsumedForNotFinding / updateIntervalInSeconds);
			int tempScore = startScore - decScore * intervalCount;

			int calculatedScore = Mathf.Max(tempScore, minScore);

			return calculatedScore;
		}

		protected virtual int CalculateAccuracyBonus()
		{
			// Every miss of the round counts, also those before a penalty reset the streak.
			int missedTaps = totalNumMissedTaps;

			// For example, a start of 500 with a decrease of 50 and 4 misses gives 300; misses
			// undone by DecrementMissedHitCounter are not counted.
			var calculatedScore = Mathf.Max(ScoringAccuracyConfig.start_accuracy - ScoringAccuracyConfig.decrease_accuracy * missedTaps, ScoringAccuracyConfig.minimum_accuracy);

			return calculatedScore;
		}

		protected virtual int CalculateHintBonus()
		{
			// Only player hints lower this bonus; automated hints are not counted.
			var calculatedScore = Mathf.Max(ScoringHintsConfig.start_hint - ScoringHintsConfig.decrease_hint * numHintsUsed, ScoringHintsConfig.minimum_hint);

			return calculatedScore;
		}

		protected virtual int CalculateTotalScore()
		{
			log.Trace("Model score", score, "TimeScore", TimeScore, "AccuracyScore", AccuracyScore, "HintScore", HintScore);
			// Reading the component properties here also caches them.
			return score + TimeScore + AccuracyScore + HintScore;
		}

		#endregion

		/// <summary>
		/// Gives each of as many shuffled findable items an extra reward as rewards were picked for
		/// the chapter, after registering those rewards with the collections controller.
		/// </summary>
		private void SetupExtraRewards()
		{
			possibleExtraRewards = extraRewards.PickRewardsWithModifiersForChapter(SceneService.GetChapterIdFromSceneId(sceneId));

			collectionsController.AddCollectionItemReward(possibleExtraRewards);

			var sceneItems = new List<AssetBundleHOItem>(allFindableItems);
			sceneItems.Shuffle();

			itemsWithExtraRewards = sceneItems.GetRange(0, possibleExtraRewards.Count);
		}

		/// <summary>
		/// Resolves the rewards in the order they were found, passing 2 as the multiplier when the
		/// treasure booster is active.
		/// </summary>
		public List<Resource> PickExtraRewardsAfterGame()
		{
			var chapterId = SceneService.GetChapterIdFromSceneId(sceneId);
			var multiplier = GetBoosterMultiplierForType(BoosterTokenType.TREASURE);

			var resources = extraRewards.ResolveRewards(foundExtraRewards, chapterId, startBadgesForScene, multiplier);

			return resources;
		}

		/// <summary>
		/// Recomputes the total directly, but its parts come from the cached properties. The coin
		/// amount is truncated after the mastery modifier and then multiplied: 100 coins at 0.75
		/// gives 75, or 150 with a coins booster.
		/// </summary>
		public int CalculateCoinsReward()
		{
			var chapterId = SceneService.GetChapterIdFromSceneId(sceneId);

			int calculatedScore = CalculateTotalScore();

			var config = sceneRewardConfig.compare.coins;
			var perfect = sceneRewardConfig.compare.perfect_value;

			var multiplier = GetBoosterMultiplierForType(BoosterTokenType.COINS);

			int reward = extraRewards.CalculateCoinReward(calculatedScore, perfect, config, startBadgesForScene,
				chapterId);
			reward = (int)(reward * masteryModifier) * multiplier;

			return reward;
		}
	}

	/// <summary>
	/// Holds one round's outcome in readonly fields, all set by the constructor.
	/// </summary>
	public class HOSceneResult
	{
		public readonly string sceneId;
		public readonly int score;
		public readonly int masteryScore;
		public readonly int masteryBefore;
		public readonly int coinAmount;
		public readonly List<Resource> extraRewards;
		public readonly Backend.HOSceneEventData eventData;
		public readonly int currentBadgesForScene;
		public readonly bool earnedNewBadge;
		public readonly Backend.HOSceneHighscoreEntry[] highscores;
		public readonly int oldHighscore;
		public readonly BoosterTokenType boosterType;

		public HOSceneResult(string sceneId, int score, int masteryScore, int masteryBefore, int coinAmount, List<Resource> extraRewards, int currentBadgesForScene, bool earnedNewBadge, Backend.HOSceneHighscoreEntry[] highscores, int oldHighscore, Backend.HOSceneEventData eventData, BoosterTokenType boosterType)
		{
			this.sceneId = sceneId;
			this.score = score;
			this.masteryScore = masteryScore;
			this.masteryBefore = masteryBefore;
			this.coinAmount = coinAmount;
			this.extraRewards = extraRewards;
			this.currentBadgesForScene = currentBadgesForScene;
			this.earnedNewBadge = earnedNewBadge;
			this.highscores = highscores;
			this.oldHighscore = oldHighscore;
			this.eventData = eventData;
			this.boosterType = boosterType;
		}
	}
	
}
