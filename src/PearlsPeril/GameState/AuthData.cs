/*
 * Base for saved login data. Subclasses map userId and tokenId onto their own fields and name a
 * preference key, and hasAccount is true once userId is non-empty.
 */
using Newtonsoft.Json;
using PearlsPeril.Shared;

namespace PearlsPeril.GameState
{
    public abstract class AuthData : IAuthData
    {
        public abstract string prefKey { get; }
        public abstract string userId { get; set; }
        public abstract string tokenId { get; set; }

        [JsonIgnore]
        public bool hasAccount { get { return userId.IsNullOrEmpty() == false; } }

        public string ToJson()
        {
            return PPAdapters.Json.ToJson(this);
        }
    }
}
