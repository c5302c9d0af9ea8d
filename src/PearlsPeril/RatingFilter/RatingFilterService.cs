/*
 * Decides when the in-game rating prompt is due and stores the player's answers in saved player
 * prefs. IsPending compares the last unlocked chapter with a configured list of chapter
 * thresholds, chosen by a stored index. UpdateRatingFilterInfo either moves that index forward or
 * stops asking. A chapter-unlock listener flags players who are already past every threshold. A
 * separate postponed path marks the player as liking the game, guarded by an in-memory flag.
 */
namespace PearlsPeril.RatingFilter {
    using System;
	using Config;
    using GameState;
    using Shared;
    using UnityEngine;
	using Alsanor.MinMVC;

    /// <inheritdoc/>
    public class RatingFilterService : IRatingFilterService {
		#region Fields
		public const string USE_POSTPONED_RATING = "USE_POSTPONED_RATING";

		[Inject]
		public IPlayerPrefsService playerPrefsService;
		[Inject]
		public ISceneService sceneService;
		[Inject]
		public IConfigService configService;

		/// <summary>
		/// Held in memory only, so after PostponeRating both IsPending and HandlePostponedRating
		/// return false until this instance is replaced.
		/// </summary>
		private bool isPostponing = false;

        #endregion

        #region Properties
        private RatingFilterInfo Info {
            get { return playerPrefsService.Data.ratingFilterInfo; }
        }
        public bool IsPending {
            get {
                if (Info.stopAsking || isPostponing) return false;
                if (Info.showNativeRating) return true;

                // Reading this property consumes the old-user flag: it saves stopAsking and clears
                // the flag, so it returns true once and then never again.
                if (Info.forceTriggerForOldUser) {
                    SavePrefs(data => {
                        data.ratingFilterInfo.stopAsking = true;
                        data.ratingFilterInfo.forceTriggerForOldUser = false;
                    });
                    return true;
                }

                int index = Info.index;
                // An index outside the array, such as -1 from UpdateRatingFilterInfo, maps to
                // int.MaxValue, which no chapter can reach. Example: thresholds {3, 6, 10} and
                // index 1 give 6, so the prompt is pending once chapter 6 is unlocked.
                int chapterToPlayLastEpilogue = index < Chapters.Length && index > -1 ? Chapters[index] : int.MaxValue;
                return !Info.stopAsking && sceneService.LastUnlockedChapterNumber >= chapterToPlayLastEpilogue;
            }
        }
        #endregion

        #region Init
        [PostInjection]
        public void Init() {
            sceneService.ChapterUnlocked.AddListener(HandleChapterUnlocked);
        }
        #endregion

        #region Public API
        public void PostponeRating() {
            isPostponing = true;
            SavePrefs(data => {
                data.ratingFilterInfo.likesGame = true;
                data.ratingFilterInfo.showNativeRating = true;
            });
        }

        public bool HandlePostponedRating() {
            RatingFilterInfo info = playerPrefsService.Data.ratingFilterInfo;
            bool shouldHandlePostponedRating = !isPostponing && info.likesGame && UsePostponedRating();
            if (shouldHandlePostponedRating) {
                RequestReview();
                SavePrefs(data => {
                    data.ratingFilterInfo.showNativeRating = false;
                });
            }
            return shouldHandlePostponedRating;
        }

        /// <summary>
        /// Use this to disable/enable postponed rating
        /// </summary>
        /// <returns><c>true</c>, if postponed rating was used, <c>false</c> otherwise.</returns>
        public bool UsePostponedRating() {
            bool usePostponedRating = false;
            return usePostponedRating;
        }

        private void RequestReview() {
        }

        public void UpdateRatingFilterInfo(bool remindMe) {
            SavePrefs(data => {
                if (remindMe) {
                    // Picks the first threshold above the last unlocked chapter, or -1 when none
                    // is larger; with {3, 6, 10} and chapter 6 unlocked the index becomes 2.
                    data.ratingFilterInfo.index = Array.FindIndex(Chapters, c => c > sceneService.LastUnlockedChapterNumber);
                }
                else {
                    data.ratingFilterInfo.stopAsking = true;
                }
            });
        }
        #endregion

        #region Private API
        private void HandleChapterUnlocked (string chapterId) {
            int unlockedChapter = SceneService.GetChapterNumber(chapterId);
            int lastChapter = Chapters[Chapters.Length - 1];
            // With thresholds {3, 6, 10}, a player still at index 0 who unlocks chapter 11 gets
            // the old-user flag, which IsPending then reports once.
            if (Info.index == 0 && unlockedChapter > lastChapter) {
                SavePrefs(data => { data.ratingFilterInfo.forceTriggerForOldUser = true; });
            }
        }
        private int[] Chapters { get { return configService.Get<RatingFilterConfig>().chapters; } }
        private void SavePrefs(Action<PlayerPrefsData> handler) { playerPrefsService.Save(handler, true); }

		#endregion
    }

}
