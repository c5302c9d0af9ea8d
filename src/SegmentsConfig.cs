/*
 * Maps segment names to matcher criteria and finds the player's segment.
 */
using System.Collections.Generic;
using PearlsPeril.Shared.Matcher;
using Alsanor.Core.Utilities;

public class SegmentsConfig : Dictionary<string, Dictionary<string, MatcherCriteria>> {
    public string GetPlayerSegment(IMatcher matcher) {
        // Every segment is checked and the last match in enumeration order wins. No match, or only
        // empty criteria, yields an empty string.
        string playerSegment = string.Empty;

        foreach (KeyValuePair<string, Dictionary<string, MatcherCriteria>> segment in this) {
            if (segment.Value.IsNullOrEmptyCollection()) {
                continue;
            }

            bool matchesPlayer = matcher.Match(segment.Value);
            if (!matchesPlayer) {
                continue;
            }
            playerSegment = segment.Key;
        }
        return playerSegment;
    }
}
