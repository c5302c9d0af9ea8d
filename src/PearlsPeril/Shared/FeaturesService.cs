/*
 * Decides whether a named game feature is switched on for this client. FeatureType holds a fixed
 * set of string ids, and each is matched against the id field of the entries in the FeaturesConfig
 * fetched from the config service. IsFeatureEnabled finds the first entry with that id and
 * requires, in order, its enabled flag, a minimum build version, a per-platform switch and
 * availability criteria checked by the injected matcher. A feature with no config entry counts as
 * disabled. The injected fields are used without null checks, so injection must happen before the
 * first call.
 */
using System.Linq;
using System.Collections.Generic;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.Shared.Matcher;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using IMatcher = PearlsPeril.Shared.Matcher.IMatcher;

namespace PearlsPeril.Shared
{
    /// <summary>
    /// The private constructor means the static fields are the only instances, so two FeatureType
    /// values can be compared by reference.
    /// </summary>
    public sealed class FeatureType
    {
        private FeatureType(string featureId)
        {
            FeatureId = featureId;
        }

        public static readonly FeatureType MAINTENANCE = new FeatureType("maintenance");
        public static readonly FeatureType EVENTS = new FeatureType("events");
        public static readonly FeatureType VIDEO_ADS = new FeatureType("video_ads");
        public static readonly FeatureType COLLECTIONS = new FeatureType("collections");
        public static readonly FeatureType VISIT_FRIENDS = new FeatureType("visit_friends");
        public static readonly FeatureType TOURNAMENT = new FeatureType("tournament");
        public static readonly FeatureType ADVENTURE_CLUBS = new FeatureType("adventure_clubs");
        public static readonly FeatureType ELLARIX = new FeatureType("ellarix");
        public static readonly FeatureType THEME = new FeatureType("theme");
        public static readonly FeatureType MOBILE_GIFTING = new FeatureType("mobile_gifting");
        /// <summary>
        /// Config entries must use the string passed here as their id, which differs from the field
        /// name.
        /// </summary>
        public static readonly FeatureType CUSTOM_ELLARIX_BANNERS = new FeatureType("custom_wn_banners");
        public static readonly FeatureType INTERSTITIALS = new FeatureType("interstitials");
        public static readonly FeatureType FLIGHT_CREW = new FeatureType("flight_crew");
        public static readonly FeatureType XPROMOS = new FeatureType("xpromos");
        public static readonly FeatureType DAILY_DEALS = new FeatureType("daily_deals");
        public static readonly FeatureType BUILDING_INVENTORY = new FeatureType("building_inventory");
        public static readonly FeatureType BOOSTER_TOKENS = new FeatureType("booster_tokens");
        public static readonly FeatureType HIGH_QUALITY_GRAPHICS = new FeatureType("high_quality_graphics");

        /// <summary>
        /// Kept private and out of the lookup table, so it is only ever reached as the fallback of
        /// GetFeatureTypeById.
        /// </summary>
        private static readonly FeatureType NONE = new FeatureType("none");

        /// <summary>
        /// Every declared feature is in this table, so GetFeatureTypeById returns NONE only for
        /// unknown ids.
        /// </summary>
        private static readonly Dictionary<string, FeatureType> featureTypes = new Dictionary<string, FeatureType>()
        {
            { MAINTENANCE.FeatureId, MAINTENANCE },
            { EVENTS.FeatureId, EVENTS },
            { VIDEO_ADS.FeatureId, VIDEO_ADS },
            { COLLECTIONS.FeatureId, COLLECTIONS },
            { VISIT_FRIENDS.FeatureId, VISIT_FRIENDS },
            { TOURNAMENT.FeatureId, TOURNAMENT },
            { ADVENTURE_CLUBS.FeatureId, ADVENTURE_CLUBS },
            { ELLARIX.FeatureId, ELLARIX },
            { THEME.FeatureId, THEME },
            { MOBILE_GIFTING.FeatureId, MOBILE_GIFTING },
            { CUSTOM_ELLARIX_BANNERS.FeatureId, CUSTOM_ELLARIX_BANNERS },
            { INTERSTITIALS.FeatureId, INTERSTITIALS },
            { FLIGHT_CREW.FeatureId, FLIGHT_CREW },
            { XPROMOS.FeatureId, XPROMOS },
            { DAILY_DEALS.FeatureId, DAILY_DEALS },
            { BUILDING_INVENTORY.FeatureId, BUILDING_INVENTORY },
            { BOOSTER_TOKENS.FeatureId, BOOSTER_TOKENS },
            { HIGH_QUALITY_GRAPHICS.FeatureId, HIGH_QUALITY_GRAPHICS }
        };

        public static FeatureType GetFeatureTypeById(string featureId)
        {
            FeatureType featureType;
            // On a miss TryGetValue leaves featureType null, which the next line turns into NONE.
            // The lookup uses the default case-sensitive comparer, so "Events" yields NONE while
            // "events" yields EVENTS, and a null id throws ArgumentNullException.
            featureTypes.TryGetValue(featureId, out featureType);

            return featureType ?? NONE;
        }

        public string FeatureId { get; private set; }

        public override string ToString()
        {
            return FeatureId;
        }
    }

    public class FeaturesService : IFeaturesService
    {
        [Inject]
        public BuildVersion buildVersion;

        [Inject]
        public IConfigService configService;

        [Inject]
        public IEnvironment environment;

        [Inject]
        public IMatcher matcher;

        private FeaturesConfig FeaturesConfig
        {
            get
            {
                // Read on every use, so the A/B variant applied after login is seen here.
                return configService.Get<FeaturesConfig>();
            }
        }

        public bool IsFeatureEnabled(FeatureType featureType)
        {
            // A linear scan over the config in which the first entry with a matching id wins if
            // ids repeat; a null featureType throws here.
            FeatureConfigEntry featureConfigEntry = FeaturesConfig.FirstOrDefault(entry => entry.id == featureType.FeatureId);
            // The && chain short-circuits, so a missing entry never reaches the later
            // dereferences, and the matcher runs only after the cheaper checks pass.
            return featureConfigEntry != null &&
                featureConfigEntry.enabled &&
                IsMinimumVersionCriteriaFulfilled(featureConfigEntry) &&
                IsPlatformCriteriaFulfilled(featureConfigEntry) &&
                SatisfyCriterias(featureConfigEntry);
        }

        private bool IsMinimumVersionCriteriaFulfilled(FeatureConfigEntry configEntry)
        {
            // A null or empty minVersion means the entry sets no version floor.
            return configEntry.minVersion.IsNullOrEmpty() ||
                buildVersion.MatchMinVersion(configEntry.minVersion);
        }

        private bool IsPlatformCriteriaFulfilled(FeatureConfigEntry configEntry)
        {
            // Only an explicit platform entry with enabled false blocks the feature. If the map is
            // null, or lacks the current platform, the check passes, so a map listing just one
            // platform leaves every other platform allowed.
            return configEntry.platform == null ||
                !configEntry.platform.ContainsKey(environment.Platform) ||
                configEntry.platform[environment.Platform].enabled;
        }

        private bool SatisfyCriterias(FeatureConfigEntry configEntry)
        {
            // With no criteria the feature is available and the matcher is never called.
            if (configEntry.availabilityCriterias.IsNullOrEmptyCollection())
            {
                return true;
            }

            return matcher.Match(configEntry.availabilityCriterias);
        }
    }
}
