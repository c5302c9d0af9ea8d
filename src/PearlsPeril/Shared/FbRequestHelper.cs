/*
 * Maps Facebook request types to Open Graph action data by matching each enum name against a
 * send/ask-plus-item pattern. GetActionType reads the verb. GetObjectId reads the item and looks
 * up its object id in the config for the current environment.
 */
using Facebook.Unity;

using MinMVC;
using PearlsPeril.Config;

using System.Text.RegularExpressions;

namespace PearlsPeril.Shared
{
    public class FbRequestHelper
    {

        /// <summary>
        /// Group 1 is the verb and group 2 the item. The anchors require the whole enum name to
        /// match, e.g. "ask_energy" or "send_collection_item".
        /// </summary>
        const string REGEX_PATTERN = "^(send|ask)_(energy|ticket|gift|collection_item)$";


        public static OGActionType GetActionType(FacebookRequestService.RequestType type)
        {
            var regex = new Regex(REGEX_PATTERN);
            MatchCollection matches = regex.Matches(type.ToString());

            foreach (Match m in matches)
            {
                string request = m.Groups[1].Value;
                return request == "ask" ? OGActionType.ASKFOR : OGActionType.SEND;
            }

            // Names that do not match the pattern fall back to SEND.
            return OGActionType.SEND;
        }


        public static object GetObjectId(FacebookRequestService.RequestType type)
        {
            var regex = new Regex(REGEX_PATTERN);
            MatchCollection matches = regex.Matches(type.ToString());
            FbObjectIdsEnvironementConfig envConfig = FbObjectIdsEnvironementConfig();

            string id = null;
            
            foreach (Match m in matches)
            {
                // The pattern is anchored at the end, so the text from group 2's start is the item
                // name, e.g. "ticket" for "send_ticket".
                string request = type.ToString().Substring(m.Groups[2].Index);

			    switch(request)
				{
					case "energy": id = envConfig.energy.ToString();  break;
					case "ticket": id = envConfig.ticket.ToString();  break;
					case "gift":   id = envConfig.gift.ToString();    break;
                    case "collection_item":   id = envConfig.collection_item.ToString();    break;
				}
            }   

            // Null when the name does not match the pattern.
            return id;
        }


        public static FbObjectIdsEnvironementConfig FbObjectIdsEnvironementConfig()
        {
            var config = Context.Root.Get<ConfigService>().Get<FbObjectIdsConfig>();
            var productionEnv = SbsEnvironment.CurrentEnvironment;
            
            switch (productionEnv)
            {
                case SbsEnvironment.Environment.STAGING:
                    return config.staging;

                case SbsEnvironment.Environment.PRODUCTION:
                    return config.production;
            }
            // Any environment other than staging or production uses the ci ids.
            return config.ci;
        }
    }
}
