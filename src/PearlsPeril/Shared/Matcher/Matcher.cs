/*
 * Evaluates named criteria against the player through a table of strategies keyed by their KEY
 * constants. The table is filled after injection, and creating each strategy through the context
 * gives it its own injected services. A set of criteria matches only when every entry matches.
 */
using System.Collections.Generic;
using Alsanor.MinMVC;
using PearlsPeril.Logging;

namespace PearlsPeril.Shared.Matcher
{
    public class Matcher : IMatcher
    {
        [Inject]
        public IContext context;

        [Inject]
        public ILog log;

        private readonly Dictionary<string, IMatcherStrategy> strategies = new Dictionary<string, IMatcherStrategy>();

        [PostInjection]
        public void PostInjection()
        {
            Init();
        }

        public void Init()
        {
            strategies[IsBuyerStrategy.KEY] = context.Create<IsBuyerStrategy>();
            strategies[DaysFromPurchaseStrategy.KEY] = context.Create<DaysFromPurchaseStrategy>();
            strategies[GameScenePlayedStrategy.KEY] = context.Create<GameScenePlayedStrategy>();
        }

        public bool Match(string strategyName, MatcherCriteria criteria)
        {
            if (!strategies.ContainsKey(strategyName))
            {
                log.Warn("Could not find strategy: " + strategyName);
                // Unknown names are logged and treated as a pass, so a misspelled key never blocks
                // a set.
                return true;
            }
            return strategies[strategyName].IsMatch(criteria);
        }

        /// <summary>
        /// An empty set returns true, and evaluation stops at the first failing entry.
        /// </summary>
        public bool Match(Dictionary<string, MatcherCriteria> criteriaSet)
        {
            bool isMatch = true;
            foreach (KeyValuePair<string, MatcherCriteria> entry in criteriaSet)
            {
                if (!Match(entry.Key, entry.Value))
                {
                    isMatch = false;
                    break;
                }
            }
            return isMatch;
        }
    }
}
