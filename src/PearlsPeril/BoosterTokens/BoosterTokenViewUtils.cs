/*
 * Builds sprite-library keys for booster tokens from a resource's id and amount, and returns the
 * matching sprite. Unlimited-energy tokens get keys that include their duration.
 */
using PearlsPeril;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UguiExtensions.SpriteLibrary;
using UnityEngine;

namespace PearlsPeril.BoosterTokens
{
    public static class BoosterTokenViewUtils
    {
        private const string DURATION_MINUTE_STRING = "min";
        private const string UNLIMITED_ENERGY = "ue";
        private const string DEAFULT_BOOSTER_TOKEN = "booster";
        private const string STOPWATCH_BG = "stopwatch_bg_{0}_{1}";
        private const string BOOSTERS_CARD_ICON = "boosters_cardIcon_{0}";

        public static Sprite GetStopWatchIcon(Resource resource, SpriteLibrary tokenImagesLibrary)
        {
            bool isUnlimitedEnergy = BoosterTokenId.IsUnlimitedEnergy(resource);
            // Stopwatch backgrounds are shared by all tokens that are not unlimited energy; only
            // the id prefix and the duration change the key.
            string id = !isUnlimitedEnergy
                                            ? DEAFULT_BOOSTER_TOKEN
                                            : UNLIMITED_ENERGY;

            // Amount is treated as minutes: an amount of 30 gives "30min", so the key becomes
            // stopwatch_bg_booster_30min or stopwatch_bg_ue_30min.
            string duration = string.Format("{0}{1}", resource.Amount, DURATION_MINUTE_STRING);

            string spriteId = string.Format(STOPWATCH_BG, id, duration);
            return tokenImagesLibrary[spriteId];
        }

        public static Sprite GetBoosterTokenIcon(Resource resource, SpriteLibrary tokenImagesLibrary)
        {
            bool isUnlimitedEnergy = BoosterTokenId.IsUnlimitedEnergy(resource);
            // Regular tokens use only their type name. Unlimited energy adds the duration, so an
            // amount of 60 gives boosters_cardIcon_<type>_60min.
            string id = !isUnlimitedEnergy
                                            ? BoosterTokenId.IdToType(resource.Id).ToString()
                                            : string.Format("{0}_{1}{2}",
                                                            BoosterTokenId.IdToType(resource.Id),
                                                            resource.Amount,
                                                            DURATION_MINUTE_STRING);

            string spriteId = string.Format(BOOSTERS_CARD_ICON, id);
            return tokenImagesLibrary[spriteId];
        }
    }
}
