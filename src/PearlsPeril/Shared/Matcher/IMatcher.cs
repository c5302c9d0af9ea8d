/*
 * Declares criteria matching by a named strategy, or across a set of criteria keyed by string.
 */
using System.Collections.Generic;

namespace PearlsPeril.Shared.Matcher
{
    public interface IMatcher
    {
        void Init();
        bool Match(string strategyName, MatcherCriteria criteria);
        bool Match(Dictionary<string, MatcherCriteria> criteriaSet);
    }
}
