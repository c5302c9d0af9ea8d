/*
 * Declares one matching strategy that tests a MatcherCriteria.
 */
namespace PearlsPeril.Shared.Matcher
{
    public interface IMatcherStrategy
    {
        bool IsMatch(MatcherCriteria criteria);
    }
}
