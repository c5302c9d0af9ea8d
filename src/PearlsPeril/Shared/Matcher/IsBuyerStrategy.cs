/*
 * Matches when the player's buyer flag equals the criteria's equalsTo value, converted with
 * Convert.ToBoolean.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Shared.Matcher
{
    public class IsBuyerStrategy : IMatcherStrategy
    {
        public const string KEY = "is_buyer";

        [Inject]
        public PearlsPeril.GameStateServices.IGameStateService gameStateService;

        public bool IsMatch(MatcherCriteria criteria)
        {
            return criteria.equalsTo.Evaluate(gameStateService.GameData.IsBuyer);
        }
    }
}
