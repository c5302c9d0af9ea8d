/*
 * Wraps the Helpshift SDK for support FAQs and conversations on mobile only. Init installs the SDK
 * with the configured keys, then sets the language from the localization culture and the
 * URL-escaped user id. Both show methods mark the session so the focus loss does not force a
 * restart. They attach metadata gathered from payment, scene, resource, energy and game-state
 * services, plus tags built by CreateTags. Off mobile every public method returns at once and the
 * SDK handle is never set.
 */
using System.Collections.Generic;
using MinMVC;
using Helpshift;
using PearlsPeril.Localization;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.GameState.Rewards;
using PearlsPeril.GameState.Riddles;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shop;
using Alsanor.Tracking.Tools;
using PearlsPeril.Connect;
using PearlsPeril.Island;

namespace PearlsPeril.HelpShift {    
    public class HelpshiftService : IHelpshiftService {
        private const string PAID = "paid";
        private const string VIP = "vip";

        private Helpshift.HelpshiftSdk help;
        
        [Inject]
        public PaymentService paymentService;
        [Inject] 
        public IGameStateService gameDataService;
        [Inject]
        public LocalizationService localizationService;
        [Inject]
        public IPlayerPrefsService playerPrefsService;
        [Inject]
        public SessionService sessionService;
        [Inject]
        public ISceneService sceneService;
        [Inject]
        public ResourceManager resourceManager;
        [Inject]
        public EnergyManager energyManager;

        /// <summary>
        /// Read once when the service is constructed.
        /// </summary>
        private readonly bool isMobile = UnityEngine.Application.isMobilePlatform;

        #region init

        [PostInjection]
        public void Init() {
            // Needs the injected localization and player-prefs services, so it must run after
            // injection.
            if (isMobile == false) return;

            this.help = HelpshiftSdk.getInstance();

            string apikey = HelpshiftConfig.Instance.ApiKey;
            string domain = HelpshiftConfig.Instance.DomainName;
            string appid_android = HelpshiftConfig.Instance.AndroidAppId;

            help.install(apikey, domain, appid_android);

            var language = localizationService.GetCultureInfo().TwoLetterISOLanguageName;
            // The user id is URL-escaped before being passed to the SDK.
            var userId = UnityEngine.WWW.EscapeURL(playerPrefsService.Auth.userId);

            help.setSDKLanguage(language);
            help.setUserIdentifier(userId);
        }
        #endregion

        public void ShowFaqs() {
            if (isMobile == false) return;

            sessionService.OverrideNecessaryRestart = true;//since the webview steals focus and clicks

            // Buyers can contact support at any time; other players only after looking at the
            // FAQs.
            var contactUse = paymentService.IsBuyer ? "always" : "after_viewing_faqs";
            var faqsConfigMap = new Dictionary<string, object> {
                { "enableContactUs", contactUse },
                { "requireEmail", "no" },
                { "hideNameAndEmail", "no" },
                { "hs-custom-metadata", CreateMetaData(CreateTags()) }
            };
            help.showFAQs(faqsConfigMap);
        }

        public void ShowConversation() {
            if (isMobile == false) return;

            sessionService.OverrideNecessaryRestart = true;//since the webview steals focus and clicks

            var customFeedbackConfigMap = new Dictionary<string, object> {
                { "hideNameAndEmail",   "yes" },
                { "requireEmail",       "no" },
                { "hs-custom-metadata", CreateMetaData(CreateTags("feedback_filter_pearlsperil")) }
            };

            help.showConversation(customFeedbackConfigMap);
        }

        private Dictionary<string, object> CreateMetaData(List<string> tags) {
            // Fractional days are truncated, so 2.9 days becomes "2 days ago".
            int daysSinceInstallation = (int) Statistics.SinceAppInstall().TotalDays;
            return new Dictionary <string, object> {
                {"userType", paymentService.IsBuyer ? PAID : "non-paid"},
                {"chapter", sceneService.GameDataChaptersCount },
                {"cash", resourceManager.GameData.cash },
                {"coins", resourceManager.GameData.coins },
                {"prestige", resourceManager.GameData.prestige },
                {"badges", resourceManager.GameData.badges },
                {"energy", energyManager.CurrentEnergy },
                {"sessions", gameDataService.data.session_count },
                {"installed", daysSinceInstallation + " days ago" },
                {"device", UnityEngine.SystemInfo.deviceModel},
                {"hs-tags", tags.ToArray()}
            };
        }

        /// <summary>
        /// Tag order is "unity", then extra tags, then paid and vip; a buying VIP opening a
        /// conversation gets unity, feedback_filter_pearlsperil, paid, vip.
        /// </summary>
        private List<string> CreateTags(params string[] moreTags) {
            var tags = new List<string> {
                "unity"
            };

            // With no arguments, params yields an empty array rather than null, so only the length
            // is checked.
            if (moreTags.Length > 0) { 
                tags.AddRange(new List<string>(moreTags));
            }

            if (paymentService.IsBuyer) {
                tags.Add(PAID);
            }

            if (gameDataService.data.IsVIP) {
                tags.Add(VIP);
            }

            return tags;
        }
    }
}
