using Newtonsoft.Json;
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.GameState
{
    /// <summary>
    /// Device auth data.
    /// Wrapper for the save data about the Device Id and token once we get them back from the server.
    /// </summary>
    public class DeviceAuthData : AuthData
    {
        /// <summary>
        /// Key under which device login data is stored. The JSON holds only the user_id and token
        /// fields.
        /// </summary>
        [JsonIgnore]
        public const string SAVE_NAME = "auth";

        public string user_id;

        public string token;

        /// <summary>
        /// The overrides are JsonIgnored so each value is written once, under its field name.
        /// </summary>
        [JsonIgnore]
        public override string userId { get { return user_id; } set { user_id = value; } }

        [JsonIgnore]
        public override string tokenId { get { return token; } set { token = value; } }

        [JsonIgnore]
        public override string prefKey {
            get {
                return SAVE_NAME;
            }
        }
    }
}
