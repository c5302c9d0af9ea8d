/*
 * Tracks the player's progress through chapters of six scenes and decides what is unlocked, using
 * two parallel lists indexed the same way: the static scene list from ScenesConfig and the
 * player's per-scene records in gameData.scenes. Scene ids such as "01-02-03" are converted to a
 * flat index, (chapter - 1) * 6 + scene - 1, and that index is used to look up both lists. Regular
 * scenes unlock by prestige, and scene 6 of each chapter unlocks by the badges earned in the
 * chapter's other five scenes. Prestige changes flow in through HandlePrestigeChanged, which
 * unlocks scenes and raises signals. Chapter unlocking and the "flight crew" gate share
 * gameData.viral_gate and the unlock_chapter_at timestamp, and both always target the chapter
 * after the last one in game data.
 */
using Alsanor.MinMVC;
using System.Collections.Generic;
using System;
using System.Linq;
using Alsanor.Signals;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using Alsanor.Core.Utilities;
using PearlsPeril.Config;
using PearlsPeril.Tracking;
using PearlsPeril.GameStateServices;

namespace PearlsPeril.Shared {
	public class SceneService : ISceneService {
		
		public const string INTRO_CHAPTER_ID = "00";
		public const int FINAL_CHAPTER = 90;
		/// <summary>
		/// Scene ids are prefix-chapter-scene with two digits each, for example GetSceneId(2, 3)
		/// gives "01-02-03"; chapter 0 uses the "00-" prefix instead.
		/// </summary>
		public const string FINAL_CHAPTER_ID = "01-90";
		public const int SCENES_PER_CHAPTER = 6;
		public const int MAXIMUM_BADGES_PER_SCENE = 5;
		public const string NPC_FLIGHT_CREW_MEMBER_ID = "0";

		/// <summary>
		/// Five regular scenes times MAXIMUM_BADGES_PER_SCENE; adventure scenes earn no badges.
		/// </summary>
		private const int MAXIMUM_BADGES_PER_CHAPTER = 25;
		private const int FIRST_ADV_SCENE_NUM = 5;
		private const string TUTORIAL_ID_PREFIX = "00-";
		private const string ID_PREFIX = "01-";
		/// <summary>
		/// Resolves to "01-01-01", which is index 0 in both scene lists; several lookups fall back
		/// to it when there is no progress.
		/// </summary>
		private const string FIRST_SCENE_ID = ID_PREFIX + "01-01";

		[Inject] public IGeneralBackendService backendService;
		[Inject] public IResourceManager resourceManager;
		[Inject] public IGameStateService gameStateService;
		[Inject] public IConfigService configService;
		[Inject] public IFeaturesService featuresService;
		[Inject] public TrackingService trackingService;
		[Inject] public IFacebookService facebookService;
		[Inject] public PPDownloadService downloadService;
		[Inject] public IPPTime ppTime;
		
		/// <summary>
		/// NewSceneAddedToGameData fires from AddSceneGameData; the clue and high-score signals
		/// carry the scene id whose record changed.
		/// </summary>
		private readonly PPSignal newSceneAddedToGameData = new PPSignal();
		public PPSignal NewSceneAddedToGameData { get { return newSceneAddedToGameData; } }

		private readonly PPSignal<string> clueValueChangedInSceneGameData = new PPSignal<string>();
		public PPSignal<string> ClueValueChangedInSceneGameData { get { return clueValueChangedInSceneGameData; } }

		private readonly PPSignal<string> highscoreValueChangedInSceneGameData = new PPSignal<string>();
		public PPSignal<string> HighscoreValueChangedInSceneGameData { get { return highscoreValueChangedInSceneGameData; } }

		private readonly PPSignal<string> chapterUnlocked = new PPSignal<string>();
		public PPSignal<string> ChapterUnlocked { get { return chapterUnlocked; } }

		/// <summary>
		/// Dispatched by UnlockScene, but only for the first scene unlocked in a single prestige
		/// change.
		/// </summary>
		private readonly PPSignal<string> sceneUnlockedSignal = new PPSignal<string>();
		public PPSignal<string> SceneUnlockedSignal { get { return sceneUnlockedSignal; } }

		/// <summary>
		/// Compared with exact equality, not as a minimum, in both
		/// ChapterIdListWithPendingJournalPuzzle and ChangeClueValueForScene.
		/// </summary>
		private const int MINIMUM_FOUND_CLUES_TO_UNLOCK_JOURNAL_PUZZLE = 16;

		public string LastPlayedSceneId { get; set; }

		/// <summary>
		/// Fetched from configService on every access rather than cached.
		/// </summary>
		private ScenesConfig scenesConfig { get { return configService.Get<ScenesConfig>(); } }
		private GameStateData gameData { get { return gameStateService.GameData; } }
		/// <summary>
		/// The literal 6 here must stay equal to SCENES_PER_CHAPTER so each chunk is one chapter's
		/// records.
		/// </summary>
		private IEnumerable<IEnumerable<SceneGameData>> ScenesGameDataSplitByChapter { get { return gameData.scenes.SplitInChunks<SceneGameData>(6); } }


		public int GameDataScenesCount {
			get { return gameData.scenes.Count; }
		}

		public int GameDataChaptersCount {
			// Rounds up, so a partly started chapter counts: 13 records give ceil(13 / 6.0) = 3
			// chapters, and 0 records give 0.
			get { return (int)Math.Ceiling(GameDataScenesCount / (float)SCENES_PER_CHAPTER); }
		}

		public int LastUnlockedChapterNumber {
			// Never less than 1, so with empty game data chapter 1 still counts as unlocked.
			get { return Math.Max(GameDataChaptersCount, 1); }
		}

		private int UnlockedChaptersCountToDisplay {
			// The chapter after the last unlocked one; the flight-crew and travel methods all act
			// on this "next" chapter.
			get { return LastUnlockedChapterNumber + 1; }
		}

		public bool HasFinishedLastChapter {
			get {
				// Looks at the game-data record at the index of the last configured scene, so this
				// is false until the player has a record that far.
				var sceneGameData = gameData.scenes.ElementAtOrDefault(ScenesConfigScenesCount - 1);
				return sceneGameData != null && sceneGameData.HasPlayed;
			}
		}

		public string FurthestSceneWithFoundClues {
			get {
				// Searches the records from the end, so the result is the highest-indexed scene
				// with at least one clue.
				var sceneGameData = gameData.scenes.LastOrDefault( s => s.clues > 0 );
				return sceneGameData == null ? FIRST_SCENE_ID : sceneGameData.id;
			}
		}

		public string FurthestSceneWithProgress {
			get {
				var sceneGameData = gameData.scenes.LastOrDefault( s => s.mastery > 0 );
				return sceneGameData == null ? FIRST_SCENE_ID : sceneGameData.id;
			}
		}

		public string FurthestUnlockedScene {
			get {
				// Takes the last config entry whose threshold is met: adventure entries compare
				// unlock with the chapter's badge total, and other entries compare it with
				// UserPrestigeToUnlockScenes.
				var scene = scenesConfig.scenes.LastOrDefault(s => !IsAdventureScene(s.id) ? s.unlock - gameStateService.UserPrestigeToUnlockScenes <= 0 : s.unlock - GetTotalBadgesForChapter(GetChapterNumber(s.id)) <= 0);
				return scene != null ? scene.id : FIRST_SCENE_ID;
			}
		}

		public string FurthestUnlockedPlayableScene {
			get {
				var lastUnlockedScene = gameData.scenes.LastOrDefault();
				if (lastUnlockedScene == null)
				{
					return FIRST_SCENE_ID;
				}

				// The next scene after the last record; GetNextSceneId returns the same id at the
				// final scene, and in that case the value to unlock is checked for that scene
				// itself.
				var candidateScene = GetNextSceneId(lastUnlockedScene.id);
				var isPlayable = !string.IsNullOrEmpty(candidateScene) && CalculateValueToUnlockScene(candidateScene) <= 0;
				return isPlayable ? candidateScene : lastUnlockedScene.id;
			}
		}

		public bool HasCompletedFirstAdvScene {
			get {
				var scenes = gameData.scenes; 
				// Index 5 is chapter 1, scene 6, the first adventure scene.
				return scenes.Count > FIRST_ADV_SCENE_NUM && scenes[FIRST_ADV_SCENE_NUM].HasPlayed;
			}
		}

		public IEnumerable<string> ChapterIdListWithPendingJournalPuzzle {
			get {
				// A chapter is listed only while its clue sum is exactly 16; the list is lazy and
				// re-evaluated on each enumeration.
				return ScenesGameDataSplitByChapter
					.Where((scenesOfChapter, index) => scenesOfChapter
					.Select(s => s.clues).Sum() == MINIMUM_FOUND_CLUES_TO_UNLOCK_JOURNAL_PUZZLE)
					.Select(scenesOfChapter => GetChapterIdFromSceneId(scenesOfChapter.First().id));
			}
		}

		public float IslandPrestigeProgress {
			get {
				// Uses max_prestige to find the last regular scene already reached, while the
				// progress below is measured with the current prestige.
				var lastScenePlayedIndex = scenesConfig.scenes.FindLastIndex(s => gameData.max_prestige >= s.unlock && !s.IsAdventureScene);
				var previousUnlockAmount = lastScenePlayedIndex != -1 ? scenesConfig.scenes[lastScenePlayedIndex].unlock : 0;

				// Steps over one adventure entry so the target is the next regular scene. With
				// regular thresholds at indices 4 and 6 and an adventure entry at 5, reaching
				// index 4 makes the target index 6.
				var nextSceneInChapterIndex = lastScenePlayedIndex + 1 == scenesConfig.scenes.Count || !scenesConfig.scenes[lastScenePlayedIndex + 1].IsAdventureScene ? lastScenePlayedIndex + 1 : lastScenePlayedIndex + 2;
				// Past the end the target becomes 0, so valueToAchieve goes negative and
				// GetNormalizedProgress returns 1.
				var nextUnlockAmount = nextSceneInChapterIndex < scenesConfig.scenes.Count ? scenesConfig.scenes[nextSceneInChapterIndex].unlock : 0;

				var currentValue = gameData.prestige - previousUnlockAmount;
				// Example: previous threshold 200, next 300, prestige 250 gives 50 / 100 = 0.5.
				var valueToAchieve = nextUnlockAmount - previousUnlockAmount;
				return GetNormalizedProgress(currentValue, valueToAchieve);
			}
		}

		private string _lastSceneId;

		public string LastSceneId {
			get {
				// Filled lazily from the last config entry and then kept for the lifetime of this
				// instance.
				if (_lastSceneId.IsNullOrEmpty()) {
					_lastSceneId = scenesConfig.scenes.Last().id;
				}
				return _lastSceneId;
			}
		}
		
		/// <summary>
		/// Holds the scene ids unlocked during this session; it is created in Init and not written
		/// to gameData here.
		/// </summary>
		public List<string> UnlockedSceneIds { get; private set; }

		public ScenesConfig ScenesConfig {
			get { return scenesConfig; }
		}

		public int ScenesConfigScenesCount {
			get { return scenesConfig.scenes.Count; }
		}

		public int ScenesConfigChaptersCount {
			get { return (int)Math.Ceiling(ScenesConfigScenesCount / (float)SCENES_PER_CHAPTER); }
		}

		[PostInjection]
		public void Init() {
			// Must run before any prestige event, because HandlePrestigeChanged and UnlockScene
			// use this list.
			UnlockedSceneIds = new List<string>();
			resourceManager.PrestigeChanged += HandlePrestigeChanged;
		}

		/// <summary>
		/// Gains below the stored maximum are ignored, so regaining prestige that was lost earlier
		/// unlocks nothing.
		/// </summary>
		private void HandlePrestigeChanged(int prestige, int delta) {
			if (prestige < gameData.max_prestige)
				return;

			var lastUnlockedChapterNumber = LastUnlockedChapterNumber;
			// Starts at scene 1 of the last chapter that has game data and walks forward through
			// scenes whose threshold is met.
			var currentSceneId = GetSceneId(lastUnlockedChapterNumber, 1);
			var currentSceneToUnlockValue = CalculateValueToUnlockScene(currentSceneId);
			var previousSceneId = (string)null;
			var sendUnlockSignal = true;
			// The id comparison ends the loop at the final scene, where GetNextSceneId returns its
			// own input.
			while (currentSceneToUnlockValue <= 0 && currentSceneId != previousSceneId) {
				// The negated value is how far UserPrestigeToUnlockScenes is past the threshold.
				// Unlocking only when that is less than delta picks scenes whose threshold lies
				// within this gain: threshold 100, prestige 120 and delta 30 unlock, but delta 10
				// does not.
				if (-currentSceneToUnlockValue < delta) {
					UnlockScene(currentSceneId, sendUnlockSignal);
					// Later scenes unlocked in the same call are recorded and tracked without a
					// signal.
					sendUnlockSignal = false;
				}
				previousSceneId = currentSceneId;
				currentSceneId = GetNextSceneId(currentSceneId);
				// Adventure scenes unlock by badges, so one of them is stepped over here.
				if (IsAdventureScene(currentSceneId))
				{
					previousSceneId = currentSceneId;
					currentSceneId = GetNextSceneId(currentSceneId);
				}

				currentSceneToUnlockValue = CalculateValueToUnlockScene(currentSceneId);
			}
		}

		private void UnlockScene(string sceneId, bool sendSignal = true) {
			// Duplicates are ignored, so each scene is tracked at most once per session.
			if (UnlockedSceneIds.Contains(sceneId))
				return;
			UnlockedSceneIds.Add(sceneId);
			trackingService.TrackWithSceneId("scene_unlock__", sceneId);
			if (sendSignal)
				sceneUnlockedSignal.Dispatch(sceneId);
		}

		private void PurgeNonAssetbundleDataForPreviousChapters(int chapterNumber)
		{
			// Only completed chapters should have their data purged, so avoid purging data for the chapter the player just unlocked.
			// The player will not have chapterNumber - 1 data unless they finish the advanced scene, which isn't the case here.
			downloadService.RemoveFileFromCache(GameSceneLoader.CliffhangerVideo("_intro"));
			// Starts two chapters back. Unlocking chapter 4 purges the final-scene files of
			// chapters 2, 1 and 0.
			for (int chapter = chapterNumber-2; chapter >= 0; --chapter)
			{
				// Chapter 0 produces "00-00-06" through the tutorial prefix.
				var finalSceneId = GetSceneId(chapter, 6);

				downloadService.RemoveFileFromCache(GameSceneLoader.CliffhangerVideo(finalSceneId));
				downloadService.RemoveFileFromCache(GameSceneLoader.CliffhangerText(finalSceneId));
			}
		}

		#region Scene ids conversions

		public static string GetSceneId(int chapterNumber, int sceneNumber) {
			var chapterIdPrefix = chapterNumber == 0 ? TUTORIAL_ID_PREFIX : ID_PREFIX;
			// "D2" pads to two digits, so numbers above 99 would make longer ids and break the
			// fixed substring offsets used by the parsers below.
			return chapterIdPrefix + string.Format ("{0}-{1}", chapterNumber.ToString ("D2"), sceneNumber.ToString ("D2"));
		}

		public static string GetSceneId(string chapterId, int sceneNumber) {
			// Expects a chapter id such as "01-03" and appends "-02" for scene 2.
			return chapterId + string.Format ("-{0}", sceneNumber.ToString ("D2"));
		}

		public static int GetSceneNumber(string sceneId) {
			// Reads characters 6 and 7: "01-02-03" gives 3.
			return int.Parse(sceneId.Substring (6, 2));
		}

		public static string GetChapterId(int chapterNumber) {
			// Unlike GetSceneId, this uses the "01-" prefix for every chapter number, including 0.
			return ID_PREFIX + chapterNumber.ToString ("D2");
		}

		public static string GetChapterIdFromSceneId(string sceneId) {
			return sceneId.Substring (0, 5);
		}
		#endregion

		#region Scene id parsing

		public static int GetChapterNumber(string sceneOrChapterId) {
			return int.Parse(GetChapterString(sceneOrChapterId));
		}

		public static string GetChapterString(string sceneOrChapterId) {
			// Reads characters 3 and 4, which works for both "01-02" and "01-02-03".
			return sceneOrChapterId.Substring(3, 2);
		}

		public static bool IsAdventureScene(string sceneId) {
			// Looks only at the last character, which works because scene numbers run from 1 to 6.
			return sceneId.EndsWith("6");
		}

		public static bool IsAdventureScene(int sceneNumber) {
			return sceneNumber == 6;
		}

		public static bool IsFirstSceneOfChapter(string sceneId) {
			return sceneId.EndsWith("1");
		}

		public static bool IsFirstSceneOfChapter(int sceneNumber) {
			return sceneNumber == 1;
		}

		public static bool IsTutorialScene(string sceneId) {
			return GetChapterNumber(sceneId) == 0;
		}

		#endregion

		#region Scene id conversions

		private static int GetScenesArrayIndexFromSceneId(string sceneId) {
			return GetScenesArrayIndexFromChapterAndSceneNumber(GetChapterNumber(sceneId), GetSceneNumber(sceneId));
		}

		private static int GetScenesArrayIndexFromChapterNumber(int chapterNumber) {
			return GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, 1);
		}

		private static int GetScenesArrayIndexFromChapterAndSceneNumber(int chapterNumber, int sceneNumber) {
			// Chapter 2, scene 3 gives 1 * 6 + 3 - 1 = 8. Chapter 0 gives negative indices, for
			// example -6 for its scene 1, which ElementAtOrDefault turns into a null result.
			return ((chapterNumber - 1) * SCENES_PER_CHAPTER) + sceneNumber - 1;
		}

		public static int GetChapterNumberOfPreviousScene(int chapterNumber, int sceneNumber)
		{ 
			var previousIndex = GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, sceneNumber) - 1;
			return GetChapterNumberFromScenesArrayIndex(previousIndex);
		}

		public static int GetSceneNumberOfPreviousScene(int chapterNumber, int sceneNumber) {
			var previousIndex = GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, sceneNumber) - 1;
			return GetSceneNumberFromScenesArrayIndex(previousIndex);
		}

		public static string GetPreviousSceneId(int chapterNumber, int sceneNumber)
		{
			var currentSceneId = GetSceneId(chapterNumber, sceneNumber);
			// Without this guard the offset would be index -1, which maps to "01-01-00": -1 / 6
			// truncates to 0 and -1 % 6 is -1.
			return currentSceneId == FIRST_SCENE_ID ? FIRST_SCENE_ID : GetSceneIdWithOffset(chapterNumber, sceneNumber, -1);
		}

		private static string GetSceneIdWithOffset(int chapterNumber, int sceneNumber, int offset) {
			var arrayIndex = GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, sceneNumber) + offset;
			var currentChapterNumber = GetChapterNumberFromScenesArrayIndex(arrayIndex);
			var currentSceneNumber = GetSceneNumberFromScenesArrayIndex(arrayIndex);
			return GetSceneId(currentChapterNumber, currentSceneNumber);
		}

		private static int GetChapterNumberFromScenesArrayIndex(int scenesArrayIndex) {
			// Index 8 gives chapter 8 / 6 + 1 = 2 and, in the next method, scene 8 % 6 + 1 = 3.
			return (scenesArrayIndex / SCENES_PER_CHAPTER) + 1;
		}

		private static int GetSceneNumberFromScenesArrayIndex(int scenesArrayIndex) {
			return (scenesArrayIndex % SCENES_PER_CHAPTER) + 1;
		}
		#endregion

		public string FurthestSceneWithProgressInChapter(int chapterNumber) {
			var scenesOfChapter = GetSceneGameDatasFromChapterNumber(chapterNumber);
			if (!scenesOfChapter.IsNullOrEmptyEnumerable()) {
				var lastSceneWithProgress = scenesOfChapter.LastOrDefault(s => s.mastery > 0);
				// When the chapter has records but no mastery yet, the chapter's first record is
				// returned.
				return lastSceneWithProgress == null ? scenesOfChapter.First().id : lastSceneWithProgress.id;
			}
			// When the chapter has no records, its scene 1 id is built from the number instead.
			return GetSceneId(chapterNumber, 1);
		}

		private string GetNextSceneId(string sceneId) {
			return GetNextSceneId(GetChapterNumber(sceneId), GetSceneNumber(sceneId));
		}

		private string GetNextSceneId(int chapterNumber, int sceneNumber) {
			var currentSceneId = GetSceneId(chapterNumber, sceneNumber);
			// At the last configured scene the input is returned unchanged, and the loop in
			// HandlePrestigeChanged relies on this to end.
			return currentSceneId == LastSceneId ? currentSceneId : GetSceneIdWithOffset(chapterNumber, sceneNumber, 1);
		}

		public string GetNextSceneIdToUnlock() {
			// Returns the first entry of any kind whose threshold exceeds MaxPrestige, or null
			// when every threshold has been reached.
			var configEntry = scenesConfig.scenes.FirstOrDefault(sc => sc.unlock > resourceManager.MaxPrestige);
			return configEntry == null ? null : configEntry.id;
		}

		public SceneGameData GetSceneGameDataFromSceneId(string sceneId) {
			return gameData.scenes.ElementAtOrDefault(GetScenesArrayIndexFromSceneId(sceneId));
		}

		public SceneGameData AddSceneGameData(string sceneId)
		{
			var sceneGameData = new SceneGameData
			{
				id = sceneId
			};

			// Lookups are by position, not by id, so a record must be appended exactly at its
			// scene's flat index or it will be found under another scene's id.
			gameData.scenes.Add(sceneGameData);
			newSceneAddedToGameData.Dispatch();
			return sceneGameData;
		}

		public void ChangeClueValueForScene(SceneGameData scene, int newValue) {
			var hasChanged = scene.clues != newValue;
			if (!hasChanged)
				return;
			
			scene.clues = newValue;
			clueValueChangedInSceneGameData.Dispatch(scene.id);

			// Sums all six records of the scene's chapter after the change; tracking fires only
			// when the total lands exactly on 16.
			var foundCluesLastChapter = GetSceneGameDatasFromChapterNumber(GetChapterNumber(scene.id)).Sum(s => s.clues);
			if (foundCluesLastChapter == MINIMUM_FOUND_CLUES_TO_UNLOCK_JOURNAL_PUZZLE)
			{
				trackingService.TrackWithSceneId("puzzle__unlock_puzzle", scene.id);
			}
		}

		public void ChangeHighScoreForScene(string sceneId, int newValue)
		{
			// The scene must already have a game-data record, because the lookup result is used
			// without a null check.
			GetSceneGameDataFromSceneId(sceneId).hscore = newValue;
			highscoreValueChangedInSceneGameData.Dispatch(sceneId);
		}

		public SceneGameData GetSceneGameDataFromChapterAndSceneNumber(int chapterNumber, int sceneNumber) {
			return gameData.scenes.ElementAtOrDefault(GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, sceneNumber));
		}

		public IEnumerable<SceneGameData> GetSceneGameDatasFromChapterNumber(int chapterNumber, bool withoutAdventureScene = false) {
			// Chapter 3 skips 12 records and takes 6, or 5 without the adventure scene; it yields
			// fewer when the list is shorter, and it reads the live list lazily.
			return gameData.scenes.Skip(GetScenesArrayIndexFromChapterNumber(chapterNumber)).Take(SCENES_PER_CHAPTER - (withoutAdventureScene ? 1 : 0));
		}

		public SceneGameData GetNextSceneGameData(string currentSceneId) {
			// Returns null after the last configured scene or past the end of the records.
			return currentSceneId == LastSceneId ? null : gameData.scenes.ElementAtOrDefault(GetScenesArrayIndexFromSceneId(currentSceneId) + 1);
		}

		public SceneGameData GetPreviousSceneGameData(string currentSceneId) {
			return currentSceneId == FIRST_SCENE_ID ? null : gameData.scenes.ElementAtOrDefault(GetScenesArrayIndexFromSceneId(currentSceneId) - 1);
		}

		public bool HasPlayedScene(string sceneId)
		{
			return HasPlayedScene(GetScenesArrayIndexFromSceneId(sceneId));
		}

		public bool HasPlayedScene(int chapterNumber, int sceneNumber, bool orDidResetProgression = false)
		{
			return HasPlayedScene(GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, sceneNumber))
				|| (orDidResetProgression && gameData.HasResetProgression);
		}

		private bool HasPlayedScene(int scenesArrayIndex)
		{
			// Index -1 is the slot before chapter 1, scene 1; it counts as played so asking about
			// the first scene's predecessor answers true.
			if (scenesArrayIndex == -1) {
				return true;
			}
			var sceneGameData = gameData.scenes.ElementAtOrDefault(scenesArrayIndex);
			return sceneGameData != null && sceneGameData.HasPlayed;
		}

		/// <summary>
		/// A positive result is what is still missing and zero or less means unlocked. Example:
		/// adventure threshold 12 with 9 badges returns 3. The config entry must exist.
		/// </summary>
		public int CalculateValueToUnlockScene(int chapterNumber, int sceneNumber) {
			var sceneConfigEntry = GetSceneConfigFromChapterAndSceneNumber(chapterNumber, sceneNumber);
			if (IsAdventureScene(sceneNumber)) {
				var badgesInChapter = GetTotalBadgesForChapter(chapterNumber);
				return sceneConfigEntry.unlock - badgesInChapter;
			} else {
				return sceneConfigEntry.unlock - gameStateService.UserPrestigeToUnlockScenes;
			}
		}

		private int CalculateValueToUnlockScene(string sceneId) {
			return CalculateValueToUnlockScene(GetChapterNumber(sceneId), GetSceneNumber(sceneId));
		}

		/// <summary>
		/// Regular scenes measure prestige from the chapter's scene 1 threshold: thresholds 1000
		/// and 1600 with prestige 1300 give 300 / 600 = 0.5, and scene 1 itself always gives 1.
		/// </summary>
		public float CalculateProgressToUnlockScene(int chapterNumber, int sceneNumber) {
			var sceneConfigEntry = GetSceneConfigFromChapterAndSceneNumber(chapterNumber, sceneNumber);
			if (sceneConfigEntry.IsAdventureScene) {
				var badgesInChapter = GetTotalBadgesForChapter(chapterNumber);
				return GetNormalizedProgress(badgesInChapter, sceneConfigEntry.unlock);
			} else {
				var firstSceneOfChapterConfigEntry = GetSceneConfigFromChapterAndSceneNumber(chapterNumber, 1);
				var currentValue = gameStateService.UserPrestigeToUnlockScenes - firstSceneOfChapterConfigEntry.unlock;
				var valueToAchieve = sceneConfigEntry.unlock - firstSceneOfChapterConfigEntry.unlock;
				return GetNormalizedProgress(currentValue, valueToAchieve);
			}
		}

		public int GetTotalBadgesForChapter(int chapterNumber) {
			var badgesInChapter = 0;
			var scenesInChapter = GetSceneGameDatasFromChapterNumber(chapterNumber, true);
			var sceneConfigs = GetSceneConfigsFromChapterNumber(chapterNumber, true);
			// Walks records and config entries together and stops at the shorter one, so scenes
			// without a record add no badges.
			using (var scenesInChapterEnumerator = scenesInChapter.GetEnumerator()) 
			using (var sceneConfigEnumerator = sceneConfigs.GetEnumerator()) 
			{
				while (scenesInChapterEnumerator.MoveNext() && sceneConfigEnumerator.MoveNext()) {
					badgesInChapter += GetSceneCurrentBadgesCount(scenesInChapterEnumerator.Current, sceneConfigEnumerator.Current);
				}
			}
			return badgesInChapter;
		}

		public bool IsChapterToDisplayLocked(int chapterNumber) {
			return chapterNumber > UnlockedChaptersCountToDisplay;
		}

		public bool IsChapterPreview(int chapterNumber) {
			return GetSceneGameDatasFromChapterNumber(chapterNumber).IsNullOrEmptyEnumerable() && chapterNumber != 1;
		}

		public float GetChapterProgression(int chapterNumber) {
			var badgesInChapter = GetTotalBadgesForChapter(chapterNumber);
			// Not clamped; the result reaches 1 only with 25 badges.
			return badgesInChapter / (float)MAXIMUM_BADGES_PER_CHAPTER;
		}

		public bool IsLastChapter(int chapterNumber) {
			// Compares with the chapter count in config, which counts a partial final chapter.
			return chapterNumber == ScenesConfigChaptersCount;
		}

		public void UnlockChapter(int chapterNumber) {
			var chapterId = GetChapterId(chapterNumber);
			backendService.UnlockChapter(chapterId);

			// AddSceneGameData runs before the signals, so listeners see the new record and
			// LastUnlockedChapterNumber already reports this chapter: 12 records become 13, and
			// ceil(13 / 6.0) = 3. This holds only if the previous chapter has all six records.
			var firstSceneIdOfChapter = GetSceneId(chapterNumber, 1);
			AddSceneGameData(firstSceneIdOfChapter);
			UnlockScene(firstSceneIdOfChapter, true);
			ClearFlightCrew();
			chapterUnlocked.Dispatch(chapterId);
			// Runs after the signals, so listeners still find the older chapters' cached files.
			PurgeNonAssetbundleDataForPreviousChapters(chapterNumber);
			TrackChapterUnlock(chapterId);
		}

		private void TrackChapterUnlock(string chapterId)
		{
			var trackingParameters = new Dictionary<string, object>();
			trackingParameters[TrackingParameters.CHAPTER_ID] = chapterId;
			trackingService.Track("chapter_unlock__", trackingParameters);
		}

		public SceneConfigEntry GetSceneConfigFromSceneId(string sceneId) {
			return scenesConfig.scenes.ElementAtOrDefault(GetScenesArrayIndexFromSceneId(sceneId));
		}

		private IEnumerable<SceneConfigEntry> GetSceneConfigsFromChapterNumber(int chapterNumber, bool withoutAdventureScene = false) {
			return scenesConfig.scenes.Skip(GetScenesArrayIndexFromChapterNumber(chapterNumber)).Take(SCENES_PER_CHAPTER - (withoutAdventureScene ? 1 : 0));
		}

		public SceneConfigEntry GetSceneConfigFromChapterAndSceneNumber(int chapterNumber, int sceneNumber) {
			return scenesConfig.scenes.ElementAtOrDefault(GetScenesArrayIndexFromChapterAndSceneNumber(chapterNumber, sceneNumber));
		}

		public SceneConfigEntry GetNextSceneConfig(string sceneId) {
			var arrayIndexFromSceneNumber = sceneId != LastSceneId ? GetScenesArrayIndexFromSceneId(sceneId) + 1 : GetScenesArrayIndexFromSceneId(LastSceneId);
			return scenesConfig.scenes.ElementAtOrDefault(arrayIndexFromSceneNumber);
		}

		private static int GetSceneCurrentBadgesCount(SceneGameData sceneGameData, SceneConfigEntry sceneConfig) {
			if (sceneConfig.IsAdventureScene)
				return 0;
			// Finds the first threshold the mastery falls short of, which is the number of
			// thresholds met before it: thresholds [10, 20, 40, 70, 100] with mastery 45 give 3.
			// When none is missed, all of them count.
			var indexOfHighestMet = Array.FindIndex(sceneConfig.mastery, masteryLevelValue => sceneGameData.mastery < masteryLevelValue);
			return indexOfHighestMet <= -1 ? sceneConfig.mastery.Length : indexOfHighestMet;
		}

		private static float GetNormalizedProgress(int currentValue, int valueToAchieve) {
			// Checked first, so a zero or negative target reports complete even when currentValue
			// is also zero or less.
			if (valueToAchieve <= 0)
				return 1.0f;
			if (currentValue <= 0)
				return 0.0f;
			return Math.Min(currentValue / (float)valueToAchieve, 1);
		}

		public bool IsFlightCrewFeatureEnabled() {
			return featuresService.IsFeatureEnabled(FeatureType.FLIGHT_CREW) && !gameStateService.GameData.HasResetProgression;
		}

		public bool IsLastUnlockedChapterInRange(int minChapter, int maxChapter, bool treatProgressionResetAsFinalChapter) {
			// A player who reset progression can be treated as being in chapter 90.
			var lastChapter = (treatProgressionResetAsFinalChapter && gameStateService.GameData.HasResetProgression) ? FINAL_CHAPTER : LastUnlockedChapterNumber;
			return lastChapter >= minChapter && lastChapter <= maxChapter; 
		}

		public void BuyFlightCrewMembers() {
			// Flight crew always belongs to the chapter after the last unlocked one.
			var chapterConfig = GetChapterConfig(UnlockedChaptersCountToDisplay);
			var invitesNeeded = GetNumMissingFlightCrewMembers(chapterConfig);
			var cost = chapterConfig.friend_price * invitesNeeded;
			var price = new Price(new[] { new Resource(ResourceType.Currency, 1, cost) });
			// The backend call, tracking and NPC fill happen only when the payment succeeds.
			if (resourceManager.Pay(price, null, TrackingSource.FROM_TRAVEL_GATE)) {
				backendService.PurchaseFlightCrew(GetChapterId(UnlockedChaptersCountToDisplay));				
				trackingService.TrackFlightCrewPurchase(chapterConfig.id, cost.ToString());
				AddNPCFlightCrewMembers(invitesNeeded);
			}
		}

		private int GetNumMissingFlightCrewMembers(ChapterConfigEntry config) {
			// Can be zero or negative once enough members are present, and then the NPC fill adds
			// nothing.
			return config.GetFriendsRequired() - gameStateService.GameData.viral_gate.Count;
		}

		private bool IsFlightCrewUnlockTimerComplete() {
			var hasStartedTimer = gameStateService.GameData.unlock_chapter_at.HasValue;
			// The timestamp is in Unix seconds; the timer is complete once that moment is at or
			// before now.
			return hasStartedTimer && gameStateService.GameData.unlock_chapter_at.Value <= ppTime.UtcNow.ToUnixTimeStamp();
		}

		public List<string> GetFlightCrew() {
			if (IsFlightCrewUnlockTimerComplete()) {
				var chapterConfig = GetChapterConfig(UnlockedChaptersCountToDisplay);
				// Reading the crew has a side effect: once the timer is complete, the gap is
				// filled with NPC ids in the saved data.
				AddNPCFlightCrewMembers(GetNumMissingFlightCrewMembers(chapterConfig));
			}
			// Returns the live list from game data, so callers see later changes.
			return gameStateService.GameData.viral_gate;
		}

		public int GetFlightCrewMembersNeeded() {
			return GetChapterConfig(UnlockedChaptersCountToDisplay).GetFriendsRequired();	
		}

		public int GetFlightCrewCost() {
			var chapterConfig = GetChapterConfig(UnlockedChaptersCountToDisplay);
			// Goes through GetFlightCrew, so after the timer ends the gap is filled first and the
			// cost drops to 0.
			var numMissingCrewMembers = chapterConfig.GetFriendsRequired() - GetFlightCrew().Count;
			var cost = numMissingCrewMembers * chapterConfig.friend_price;
			return Math.Max(0, cost);
		}

		private ChapterConfigEntry GetChapterConfig(int chapterNumber) {
			return configService.Get<ChaptersConfig>().GetConfig(GetChapterId(chapterNumber));
		}

		public bool IsFlightCrewComplete() {
			return GetFlightCrew().Count >= GetFlightCrewMembersNeeded();
		}

		public bool CanTravel() {
			// UnlockedChaptersCountToDisplay - 1 is the last unlocked chapter; all six of its
			// records must be played.
			var hasPlayedAllScenesInLastUnlockedChapter = GetSceneGameDatasFromChapterNumber(UnlockedChaptersCountToDisplay - 1).Count(s => s.HasPlayed) >= SCENES_PER_CHAPTER;
			// Compares prestige with the next chapter's scene 1 threshold; that config entry must
			// exist.
			var hasMetPrestigeRequirement = gameStateService.UserPrestigeToUnlockScenes >= GetSceneConfigFromChapterAndSceneNumber(UnlockedChaptersCountToDisplay, 1).unlock;
			var hasCompletedAllFriendRequirements = !IsFlightCrewFeatureEnabled() || IsFlightCrewComplete();
			return hasPlayedAllScenesInLastUnlockedChapter && hasMetPrestigeRequirement && hasCompletedAllFriendRequirements;
		}

		public void ClearFlightCrew() {
			gameStateService.GameData.unlock_chapter_at = null;
			gameStateService.GameData.viral_gate.Clear();		
		}

		private void AddNPCFlightCrewMembers(int numOfNPC) {
			for (var i = 0; i < numOfNPC; i++) {
				gameStateService.GameData.viral_gate.Add(NPC_FLIGHT_CREW_MEMBER_ID);
			}
		}

		public void SetFlightCrewTimerIfNecessary() {
			// Once set, the timer is kept until ClearFlightCrew, so repeated calls do not restart
			// it.
			if (gameStateService.GameData.unlock_chapter_at.HasValue)
				return;

			// The wait time is added in hours and stored as Unix seconds.
			gameStateService.GameData.unlock_chapter_at = ppTime.UtcNow.AddHours(GetFlightCrewUnlockWaitTime()).ToUnixTimeStamp();
			backendService.StartFlightCrewTimer(GetChapterId(UnlockedChaptersCountToDisplay));
		}

		private int GetFlightCrewUnlockWaitTime() {
			var chapterConfig = GetChapterConfig(UnlockedChaptersCountToDisplay);
			// The wait time depends on whether Facebook user data is present.
			return !facebookService.HasUserData ? chapterConfig.unlock_wait_time_nofb : chapterConfig.unlock_wait_time_fb;
		}

		public int GetFlightCrewTimerStartedAt() {
			// Requires a running timer, since Value throws when unlock_chapter_at is null. It
			// subtracts the current wait time, for example 24 hours is 86400 seconds, so a change
			// in Facebook status after the timer started shifts the result.
			return gameStateService.GameData.unlock_chapter_at.Value - (GetFlightCrewUnlockWaitTime() * 60 * 60);
		}
	}
}
