/*
 * Builds the paged list of daily puzzle days: which five day numbers to show, which puzzle scene
 * belongs to each, its reward, and whether it is played, today or locked. Init must supply the
 * reward configs before Update runs. Update then works in order: it clears a placeholder first
 * scene, picks the page of day numbers, and walks the scene loop from the last finished scene to
 * fill that page. Scenes move around a ring of chapters 1 to MAX_PUZZLE_CHAPTER with scene numbers
 * 1 to 5, wrapping at both ends and skipping scene 6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.DailyPuzzle;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.DailyPuzzle
{
    public class DailyPuzzleModel : IDailyPuzzleModel
    {
        /// <summary>
        /// Highest chapter in the puzzle scene ring. Stepping past it wraps to chapter 1, and
        /// stepping below chapter 1 wraps back to it.
        /// </summary>
        const int MAX_PUZZLE_CHAPTER = 86;
        /// <summary>
        /// Days per page. NextSceneIds defaults to the same count, so scene ids and day indexes
        /// pair up one to one.
        /// </summary>
        const int PAGE_SIZE = 5;

        private DailyPuzzleRewardsConfig rewardsConfig;
        private DailyPuzzleRandomRewardsConfig randomRewardsConfig;

        private GameState.DailyPuzzle dailyPuzzleState;
        // All entries without paging information
        private List<DailyPuzzleDayVO> dayVOs;

        // Indexes to display on display page.
        private List<int> dayIndexes;

        public void Init(DailyPuzzleRewardsConfig rewardsConfig, DailyPuzzleRandomRewardsConfig randomRewardsConfig)
        {
            this.rewardsConfig = rewardsConfig;
            this.randomRewardsConfig = randomRewardsConfig;
        }

        /// <summary>
        /// Must come after Init, because building day entries reads the rewards config. It throws
        /// if puzzleState is null.
        /// </summary>
        public void Update(GameState.DailyPuzzle puzzleState, string mostProgressedHOScene)
        {
            dailyPuzzleState = puzzleState;
            InitFirstScene();
            InitDays();
            InitDayVOs(mostProgressedHOScene);
        }

        // Generate a new dummy puzzle scene if user did not finish first puzzle
        // scene.
        private void InitFirstScene()
        {
            if (dailyPuzzleState == null)
            {
                throw new Exception("no daily puzzle game state available!");
            }

            // With no days played, this scene id is dropped so that the first puzzle scene is
            // derived from the most progressed scene instead.
            if (dailyPuzzleState.day == 0 && dailyPuzzleState.scene_id != null && dailyPuzzleState.scene_id == "01-01-01")
            {
                dailyPuzzleState.scene_id = null;
            }


        }


        // Init dayIndexes array with indexes that should be shown in dayVOs list
        private void InitDays()
        {
            // Integer division rounds down to the start of the page. Day 7 gives 7/5*5+1 = 6, so
            // days 6 to 10; day 5 also gives 6 to 10, where the first entry is today. Today
            // (day+1) therefore always falls on the page.
            var firstDay = dailyPuzzleState.day / PAGE_SIZE * PAGE_SIZE + 1;
            var days = new List<int>();

            for (var i = firstDay; i < firstDay + PAGE_SIZE; i++) {
                days.Add(i);
            }

            dayIndexes = days;
        }

        private void InitDayVOs(string mostProgressedHoScene)
        {
            // All Entries not just 5
            dayVOs = new List<DailyPuzzleDayVO>();

            var indexes = DisplayIndexes();

            // Go backward, if we are showing already finishes scenes and 
            // last finished day is in this time window; forward, if a new page starts after it.
            var diff = indexes[0] - dailyPuzzleState.day;
            // The stored scene belongs to the last finished day, so it is moved diff steps to
            // reach the page's first day. Day 7 on page 6..10 gives diff -1, one step back; day 5
            // gives diff 1, one step forward.
            string lastFinishedPuzzleScene = dailyPuzzleState.scene_id; 
            if (!lastFinishedPuzzleScene.IsNullOrEmpty()) {
                lastFinishedPuzzleScene = diff < 0 ? BackwardScene(dailyPuzzleState.scene_id, diff) : ForwardScene(dailyPuzzleState.scene_id, diff);

            }
            var sceneIds = NextSceneIds(lastFinishedPuzzleScene, mostProgressedHoScene);


            var i2 = 0;
            foreach (var sceneId in sceneIds) {
                dayVOs.Add(CreatePuzzleDayVO(indexes[i2++], sceneId));
            }
        }


        public enum DayState
        {
            PLAYED,
            TODAY,
            LOCKED
        }

        public DailyPuzzleDayVO ActiveDay()
        {
            // First throws if no entry is TODAY. After Update, InitDays always puts day+1 on the
            // page, so an entry exists.
            return dayVOs.First(day => day.state == DayState.TODAY);
        }

        public List<DailyPuzzleDayVO> DisplayDayVOs()
        {
            return this.dayVOs;
        }

        public List<int> DisplayIndexes()
        {
            return this.dayIndexes;
        }

        public bool ActiveDayPlayable()
        {
            return ActiveDayPlayable(dailyPuzzleState);
        }

        public static bool ActiveDayPlayable(GameState.DailyPuzzle puzzleState)
        {
            // The completion timestamp is shifted by the UTC offset before comparing. The day is
            // playable only if that completion lies in the past and not on today's date.
            var last = puzzleState.last_completion.FromUnixTimeStamp();
            last = last.AddSeconds(Time.GetUtcOffsetInSeconds());

            return last.IsInPast(false) && !last.IsToday(false);

        }

        // Time Span til next active phase
        public TimeSpan TimeTillNextPuzzleAvailable()
        {
            var currentTime = Time.Now;
            // Time here comes from the static PPAdapters import. The span runs from now until the
            // next midnight.
            return currentTime.NextMidnight().Subtract(currentTime);
        }

        public int NormalizedDay(int day)
        {
            // Maps any day onto the config's 1..count range: with 7 rewards, day 14 gives 7 and
            // day 15 gives 1.
            return day % RewardsCount() == 0 ? RewardsCount() : day % RewardsCount();
        }

        public int RewardsCount()
        {
            return rewardsConfig.Count;
        }


        public DailyPuzzleRewardEntry RewardForDay(int day)
        {
            // Normalize day value to our config
            DailyPuzzleRewardEntry entry = rewardsConfig.First(config =>
                                               config.day == NormalizedDay(day));

            // Create specalReward if available
            if ((entry.type == "small_random" || entry.type == "big_random") && entry.specialReward == null)
            {
                // Drawn once, so the reward granted on play is the one the popup previewed.
                entry.specialReward = RandomReward(entry.type);
            }

            // The returned entry is the config object itself. A special reward set above therefore
            // stays on it for every later day that normalizes to the same entry.
            return entry;
        }

        public List<string> NextSceneIds(string lastPlayedPuzzleScene, string mostProgressedHOScene, int numEntries = 5)
        {
            var sceneIds = new List<string>();
            if (lastPlayedPuzzleScene.IsNullOrEmpty())
            {
                lastPlayedPuzzleScene = GetFirstPuzzleScene(mostProgressedHOScene);
            }
            // The first id is the starting scene itself. Each further id is one ForwardScene step
            // on, which also skips a scene 6.
            sceneIds.Add(lastPlayedPuzzleScene);
            var sceneId = lastPlayedPuzzleScene;
            for (var i = 1; i < numEntries; i++)
            {
                sceneId = ForwardScene(sceneId, 1);
                sceneIds.Add(sceneId);
            }
            return sceneIds;
        }

        // Calculate scene id of first puzzle scene by moving some chapters ahead and one scene back
        public static string GetFirstPuzzleScene(string mostProgressedHOScene)
        {
            var chapter = mostProgressedHOScene.GetChapterNumber();
            var scene = mostProgressedHOScene.GetSceneNumber();
            // Chapters below 5 move five ahead and the rest move three; the scene moves back one
            // unless it is already 1. Chapter 2 scene 3 gives chapter 7 scene 2, and chapter 84
            // gives 87, which wraps to chapter 1.
            chapter = chapter < 5 ? chapter + 5 : chapter + 3;
            scene = scene <= 1 ? scene : scene - 1;


            if (chapter > MAX_PUZZLE_CHAPTER)
            {
                chapter = 1;
            }

            return SceneService.GetSceneId(chapter, scene);
        }


        public static string BackwardScene(string scene, int backward)
        {
            var nextScene = scene;


            // Steps back once for each negative unit of backward, and keeps stepping while the
            // result is scene 6. With backward 0 and a scene other than 6, the input comes back
            // unchanged.
            while (backward < 0 || nextScene.GetSceneNumber() == 6 )
            {
                nextScene = PrevPuzzleScene(nextScene);
                backward++;

            }

            return nextScene;
        }

        public static string ForwardScene(string scene, int forward)
        {
            var nextScene = scene;


            // Mirror of BackwardScene: one step for each unit of forward, plus extra steps while
            // it lands on scene 6.
            while (forward > 0 || nextScene.GetSceneNumber() == 6)
            {
                nextScene = NextPuzzleScene(nextScene);
                forward--;

            }

            return nextScene;
        }

        // Get previous puzzle scene in scene loop
        public static string PrevPuzzleScene(string sceneId)
        {
            var sn = sceneId.GetSceneNumber();
            var ch = sceneId.GetChapterNumber();
            // Scene 1 wraps to scene 5 of the previous chapter, and chapter 0 wraps to the last
            // chapter, so chapter 1 scene 1 becomes chapter 86 scene 5.
            if (sn <= 1)
            {
                sn = 5;
                ch -= 1;
            }
            else
            {
                sn -= 1;
            }

            if (ch == 0)
            {
                ch = MAX_PUZZLE_CHAPTER;
            }

            return SceneService.GetSceneId(ch, sn);
        }

        // Get next puzzle scene in scene loop
        public static string NextPuzzleScene(string sceneId)
        {
            var sn = sceneId.GetSceneNumber();
            var ch = sceneId.GetChapterNumber();

            // Scene 5 and above wrap to scene 1 of the next chapter, which also moves a scene 6
            // input on; chapter 86 scene 5 becomes chapter 1 scene 1.
            if (sn >= 5)
            {
                sn = 1;
                ch += 1;
            }
            else
            {
                sn += 1;
            }

            if (ch > MAX_PUZZLE_CHAPTER)
            {
                ch = 1;
            }

            return SceneService.GetSceneId(ch, sn);
        }


        private DayState StateForDay(int day)
        {
            // With day 7 stored as finished, day 8 is TODAY, days up to 7 are PLAYED and later
            // days are LOCKED.
            return day == dailyPuzzleState.day + 1 ? DayState.TODAY : day <= dailyPuzzleState.day ? DayState.PLAYED : DayState.LOCKED;
        }

        private DailyPuzzleDayVO CreatePuzzleDayVO(int day, string sceneId)
        {
            var dayVO = new DailyPuzzleDayVO();
            dayVO.day = day;
            dayVO.reward = RewardForDay(day);
            dayVO.state = StateForDay(day);
            dayVO.sceneId = sceneId;

            return dayVO;
        }


        // Special Rewards
        private DailyPuzzleRandomRewardEntry RandomReward(string type)
        {
            List<IRandomItem> rItems;
            if (type == "small_random")
            {
                rItems = randomRewardsConfig.small_random.Values.Cast<IRandomItem>().ToList();
            }
            else if (type == "big_random")
            {
                rItems = randomRewardsConfig.big_random.Values.Cast<IRandomItem>().ToList();
            }
            else
            {
                // RewardForDay calls this only for the two random types.
                return null;
            }
            // The weighted picker works on IRandomItem, so the config values are cast in and the
            // pick is cast back to the entry type.
            var rPicker = new RandomWeightPicker(rItems);
            return (DailyPuzzleRandomRewardEntry)rPicker.RandomItem();
        }
    }


    public class DailyPuzzleDayVO
    {
        public string sceneId;
        public int day;
        public DailyPuzzleRewardEntry reward;
        public DailyPuzzleModel.DayState state;

        /// <summary>
        /// True exactly when RewardForDay has drawn a random special reward for this entry's type.
        /// </summary>
        public bool IsSpecial {
            get {
                return reward.specialReward != null;
            }
        }


        public override string ToString()
        {
            return string.Format("[DailyPuzzleDayVO: sceneId={0}, day={1}, IsSpecial={2}]", sceneId, day, IsSpecial);
        }
    }
}
