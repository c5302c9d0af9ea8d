/*
 * Declares the scene and chapter service. It looks up scene game data and config by id or by
 * chapter and scene numbers, calculates unlock progress, answers furthest-scene queries, and
 * handles buying flight crew and its timer. Signals fire for new scene data, clue and highscore
 * changes, chapter unlocks and scene unlocks. Init is separate from construction.
 */
using System.Collections.Generic;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
    public interface ISceneService
    {
		/// <summary>
		/// The only settable property in this interface; all others are read-only.
		/// </summary>
		string LastPlayedSceneId { get; set; }
        int GameDataScenesCount { get; }
        /// <summary>
        /// Counts chapters in game data, separately from ScenesConfigChaptersCount on the config
        /// side.
        /// </summary>
        int GameDataChaptersCount { get; }
        int LastUnlockedChapterNumber { get; }
        bool HasFinishedLastChapter { get; }
        string FurthestSceneWithFoundClues { get; }
        string FurthestSceneWithProgress { get; }
        string FurthestUnlockedScene { get; }
        bool HasCompletedFirstAdvScene { get; }
        IEnumerable<string> ChapterIdListWithPendingJournalPuzzle { get; }
        float IslandPrestigeProgress { get; }
		string LastSceneId { get; }
        List<string> UnlockedSceneIds { get; }
        PPSignal                    NewSceneAddedToGameData     { get; }
        PPSignal<string>            ClueValueChangedInSceneGameData { get; }
        PPSignal<string>            HighscoreValueChangedInSceneGameData { get; }
	    PPSignal<string>            ChapterUnlocked { get; }
	    PPSignal<string>            SceneUnlockedSignal { get; }
        string                      FurthestUnlockedPlayableScene { get; }

        void Init();
        string FurthestSceneWithProgressInChapter (int chapterNumber);
        string GetNextSceneIdToUnlock();
        SceneGameData GetSceneGameDataFromSceneId(string sceneId);
        SceneGameData AddSceneGameData(string sceneId);
        /// <summary>
        /// Clue changes take the SceneGameData object, while highscore changes take a scene id.
        /// </summary>
        void ChangeClueValueForScene(SceneGameData scene, int newValue);
        void ChangeHighScoreForScene(string sceneId, int newValue);
        
        SceneGameData GetSceneGameDataFromChapterAndSceneNumber(int chapterNumber, int sceneNumber);
        /// <summary>
        /// withoutAdventureScene defaults to false.
        /// </summary>
        IEnumerable<SceneGameData> GetSceneGameDatasFromChapterNumber(int chapterNumber, bool withoutAdventureScene = false);
        SceneGameData GetNextSceneGameData(string currentSceneId);
        SceneGameData GetPreviousSceneGameData(string currentSceneId);
        bool HasPlayedScene(string sceneId);
        /// <summary>
        /// The numeric overload adds orDidResetProgression, which defaults to false; the id
        /// overload has no such option.
        /// </summary>
        bool HasPlayedScene(int chapterNumber, int sceneNumber, bool orDidResetProgression = false);
        /// <summary>
        /// Gives an int value to unlock a scene, while the next method gives float progress toward
        /// the same scene.
        /// </summary>
        int CalculateValueToUnlockScene(int chapterNumber, int sceneNumber);
        float CalculateProgressToUnlockScene(int chapterNumber, int sceneNumber);
        int GetTotalBadgesForChapter(int chapterNumber);
        bool IsChapterToDisplayLocked(int chapterNumber);
        bool IsChapterPreview(int chapterNumber);
        float GetChapterProgression(int chapterNumber);
        bool IsLastChapter(int chapterNumber);
        void UnlockChapter(int chapterNumber);
        SceneConfigEntry GetSceneConfigFromSceneId(string sceneId);
        SceneConfigEntry GetSceneConfigFromChapterAndSceneNumber(int chapterNumber, int sceneNumber);
        int ScenesConfigChaptersCount { get; }
        SceneConfigEntry GetNextSceneConfig(string sceneId);
        void BuyFlightCrewMembers();
        List<string> GetFlightCrew();
        int GetFlightCrewMembersNeeded();
        bool IsFlightCrewComplete();
        bool CanTravel();
        int GetFlightCrewCost();
        void SetFlightCrewTimerIfNecessary();
        int GetFlightCrewTimerStartedAt();
        bool IsFlightCrewFeatureEnabled();
        /// <summary>
        /// treatProgressionResetAsFinalChapter has no default, so every caller must pass it.
        /// </summary>
        bool IsLastUnlockedChapterInRange(int minChapter, int maxChapter, bool treatProgressionResetAsFinalChapter);
    }
}
