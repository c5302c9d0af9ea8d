/*
 * Wraps the Helpshift support SDK and acts only on mobile platforms; elsewhere every public method
 * does nothing. After injection, Init installs the SDK, sets its language from the current culture
 * and identifies the user by their auth user id. ShowFaqs and ShowConversation each pass a config
 * dictionary with custom metadata built by CreateMetaData. That metadata holds the player's
 * payment status, progress, resources, session count, install age and device, along with tags from
 * CreateTags.
 */
using Helpshift;
using UnityEngine;
using System.Collections.Generic;
using MinMVC;
using PearlsPeril.Shop;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.Tracking.Tools;

namespace PearlsPeril.HelpShift
{
	public class HelpShiftService
	{
		const string API_KEY = "YOUR_HELPSHIFT_API_KEY";
		const string DOMAIN = "support.helpshift.example";
		const string APP_ID = "YOUR_HELPSHIFT_APP_ID";

		Helpshift.HelpshiftSdk help;

		[Inject]
		public PaymentService paymentService;

		[Inject]
		public GameStateService gameDataService;

		[Inject]
		public LocalizationService localizationService;

		[Inject]
		public PlayerPrefsService playerPrefsService;

		[Inject]
		public SessionService sessionService;

		[Inject]
		public SceneService sceneService;

		[Inject]
		public ResourceManager resourceManager;

		[Inject]
		public EnergyManager energyManager;

		/// <summary>
		/// Read once when the service is created. It decides whether help is ever set, and every
		/// call on help is guarded by it.
		/// </summary>
		readonly bool isMobile = Application.isMobilePlatform;

		const string PAID = "paid";
		const string VIP = "vip";

		[PostInjection]
		public void Init()
		{
			if (isMobile)
			{
				help = HelpshiftSdk.getInstance ();
				help.install (API_KEY, DOMAIN, APP_ID);

				//refresh the language for Helpshift
				var lang = localizationService.GetCultureInfo ().TwoLetterISOLanguageName;
				help.setSDKLanguage(lang);

				//intitialize user with GPlayerId to track which client is requesting support
				help.setUserIdentifier(playerPrefsService.auth.userId);
			}
		}

		public void ShowFaqs()
		{
			if (isMobile)
			{
				// Non-buyers reach Contact Us only after viewing the FAQs; buyers can open a
				// conversation at any time.
				var pushConversationWhenContactUsIsPressed = !paymentService.IsBuyer ? "after_viewing_faqs" : "always";

				var config = new Dictionary<string, object> {
					{ "enableContactUs", pushConversationWhenContactUsIsPressed},
					{ "requireEmail", "no" }, // Email is dawn from gogole acccount anyway
					{ "hideNameAndEmail", "no" },
					{ "hs-custom-metadata", CreateMetaData(CreateTags()) } 
				};

				help.showFAQs (config);
			}
		}

		public void ShowConversation()
		{
			if (isMobile)
			{
				var conversationConfig = new  Dictionary<string, object> {
					{"hideNameAndEmail", "yes"},
					{"requireEmail","no"},
					{ "hs-custom-metadata", CreateMetaData(CreateTags("feedback_filter_pearlsperil")) }
				};
				help.showConversation (conversationConfig);
			}
		}

		Dictionary<string, object> CreateMetaData(List<string> tags)
		{
			// Whole days only: the cast truncates, so 2.9 days since install reports "2 days ago".
			var installationDayCount = (int)Statistics.SinceAppInstall ().TotalDays;

			var metaData = new Dictionary<string, object>{ 
				{ "userType", !paymentService.IsBuyer ? "non-paid" : PAID }, 
				{ "chapter", sceneService.GameDataChaptersCount },
				{ "cash", resourceManager.GameData.cash },
				{ "coins", resourceManager.GameData.coins },
				{ "prestige", resourceManager.GameData.prestige },
				{ "badges", resourceManager.GameData.badges },
				{ "energy", energyManager.CurrentEnergy}, 
				{ "sessions", gameDataService.data.session_count },
				{ "installed", installationDayCount + " days ago" },
				{ "device",  SystemInfo.deviceModel},
				{ "hs-tags", tags.ToArray () }
			};


			return metaData;
		}

		List<string> CreateTags(params string[] moreTags)
		{
			// Example: CreateTags("feedback_filter_pearlsperil") for a paying VIP yields unity,
			// feedback_filter_pearlsperil, paid and vip, in that order.
			var tags = new List<string> { "unity" };

			if (moreTags.Length > 0)
			{
				tags.AddRange (new List<string>(moreTags));
			}

			if (paymentService.IsBuyer)
			{
				tags.Add (PAID);
			}

			if (gameDataService.data.IsVIP)
			{
				tags.Add (VIP);
			}

			return tags;
		}
	}
}
