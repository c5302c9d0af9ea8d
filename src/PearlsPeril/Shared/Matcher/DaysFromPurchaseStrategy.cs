/*
 * Matches when the whole days since the player's last purchase fall inside the criteria's between
 * range.
 */
using System;
using PearlsPeril.GameStateServices;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared.Matcher
{
    public class DaysFromPurchaseStrategy : IMatcherStrategy
    {
        public const string KEY = "days_from_purchase";

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public IPPTime ppTime;

        public bool IsMatch(MatcherCriteria criteria)
        {
            int differenceInSeconds = ppTime.UtcNowEpoch - gameStateService.GameData.last_purchase;
            TimeSpan ts = TimeSpan.FromSeconds(differenceInSeconds);
            // Days truncates partial days, so 200000 seconds, about 2.3 days, yields 2.
            int differenceInDays = ts.Days;
            return criteria.between.Evaluate(differenceInDays);
        }
    }
}
