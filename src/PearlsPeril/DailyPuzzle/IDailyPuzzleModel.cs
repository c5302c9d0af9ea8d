/*
 * Declares the daily puzzle model. Init takes the rewards and random rewards configs, and Update
 * takes the puzzle state and the most progressed scene id. The other members query the active day,
 * displayed days, time to the next puzzle and reward count.
 */
namespace PearlsPeril.DailyPuzzle
{
    using System.Collections.Generic;
    using System;
    using Config;
    using GameState;
   
    public interface IDailyPuzzleModel
    {
        void Init(DailyPuzzleRewardsConfig rewardsConfig, DailyPuzzleRandomRewardsConfig randomRewardsConfig);
        void Update(DailyPuzzle puzzleState, string mostProgressedHOScene);
        DailyPuzzleDayVO ActiveDay();
        List<DailyPuzzleDayVO> DisplayDayVOs();
        bool ActiveDayPlayable();
        TimeSpan TimeTillNextPuzzleAvailable();
        int NormalizedDay(int day);
        int RewardsCount();
    }
}
