/*
 * Accepts a tournament finish response only when its JSON body, parsed into a string-keyed
 * dictionary, has a video_ads_available key.
 */
using PearlsPeril.Shared;
using System.Collections.Generic;

namespace PearlsPeril.Backend
{
    internal class TournamentHoFinishResponseStrategy : ResponseCheckStrategy
    {
        public override bool IsResponseValid(string responseBody)
        {
            Dictionary<string, object> responseJson = PPAdapters.Json.ToObject<Dictionary<string, object>>(responseBody);
            // Only the key's presence counts; its value, even null or false, is never inspected.
            return responseJson.ContainsKey("video_ads_available");
        }
    }
}
