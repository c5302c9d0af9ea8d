/*
 * Holds the Facebook id and token as saved login data under the fb-cache key. Only the facebookId
 * and alsanorToken fields are serialized, since the AuthData accessors that wrap them are marked
 * JsonIgnore.
 */
using Newtonsoft.Json;
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.GameState
{
    public class FacebookAuthData : AuthData
    {
        [JsonIgnore]
        public const string SAVE_NAME = "fb-cache";

        public string facebookId;

        public string alsanorToken;

        /// <summary>
        /// Maps the shared AuthData accessors onto facebookId and alsanorToken.
        /// </summary>
        [JsonIgnore]
        public override string userId { get { return facebookId; } set { facebookId = value; } }
        [JsonIgnore]
        public override string tokenId { get { return alsanorToken; } set { alsanorToken = value; } }

        [JsonIgnore]
        public override string prefKey {
            get {
                return SAVE_NAME;
            }
        }
    }
}
