using System;
using System.Collections;
using System.Collections.Generic;
using Helpshift;
using Helpshift.Campaigns;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Services.Tracking.Tools;
using Alsanor.Signals;

namespace PearlsPeril.HelpShift
{
	public class MobileHelpshiftService : IHelpshiftService
	{
		public PPSignal<int> OnMessageCountChanged { get; private set; }

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public IContext context;

		[Inject]
		public PearlsPeril.Environment.IEnvironment environmentModel;

		[Inject]
		public ILog log;

		private Help help;
		private Campaigns campaigns;

		private HelpshiftInbox helpshiftInbox;

		public void Init(StartResponseData startResponseData)
		{
			var helpshiftSdk = HelpshiftSdk.getInstance();
			helpshiftSdk.install();

			string domainName = HelpshiftConfig.Instance.DomainName;
			string androidAppId = HelpshiftConfig.Instance.AndroidAppId;
			log.Info("Init Helpshift - domain: " + domainName + " - appId:" + androidAppId);

			string GCMSenderID = environmentModel.Config.firebaseApiSenderId;
			helpshiftSdk.registerForPush(GCMSenderID);
			helpshiftSdk.registerDelegates();

			string cultureCode = localizationService.GetCultureInfo().TwoLetterISOLanguageName;
			string userId = WWW.EscapeURL(playerPrefsService.Auth.userId);

			helpshiftSdk.setSDKLanguage(cultureCode);
			helpshiftSdk.setUserIdentifier(userId);

			help = new Help(helpshiftSdk);
			context.Inject(help);

			campaigns = context.Create<Campaigns>();
			campaigns.UpdateHelpshiftSegmentationData(startResponseData);
			OnMessageCountChanged = campaigns.OnCampaignMessageCountChanged;

			helpshiftInbox = HelpshiftInbox.getInstance();
		}

		public void ShowFaqs()
		{
			help.ShowFaqs();
		}

		public void ShowSingleFaq(string questionPublishId)
		{
			help.ShowSingleFaq(questionPublishId);
		}
		public void ShowFaqLink(string url)
		{
			help.ShowFaqLink(url);
		}

		public void ShowConversation()
		{
			help.ShowConversation();
		}

		public List<HelpshiftInboxMessage> GetInboxMessages()
		{
			return helpshiftInbox.GetAllInboxMessages() ?? new List<HelpshiftInboxMessage>();
		}

		public void MarkMessageAsSeenAndRead(HelpshiftInboxMessage message)
		{
			helpshiftInbox.MarkInboxMessageAsSeen(message.GetIdentifier());
			helpshiftInbox.MarkInboxMessageAsRead(message.GetIdentifier());
		}

		public int GetInboxMessageCount()
		{
			return campaigns.GetMessageCount();
		}

		internal class Campaigns : IHelpshiftCampaignsDelegate
		{
			[Inject]
			public IWooroutineRunner wooroutineRunner;

			[Inject]
			public IAuthenticationService authentificationService;

			[Inject]
			public IFacebookService facebookService;

			[Inject]
			public IBuyerSegmentationModel buyerSegmentationModel;

			[Inject]
			public TrackingService trackingService;

			[Inject]
			public UpdateHelpshiftSegmentation helpshiftSegmentation;

			private HelpshiftCampaigns helpshiftCampaigns;
			private int messageCount;

			private readonly WaitForSecondsRealtime messagePollInterval = new WaitForSecondsRealtime(30f);

			public PPSignal<int> OnCampaignMessageCountChanged { get; private set; }

			[PostInjection]
			public void Init()
			{
				OnCampaignMessageCountChanged = new PPSignal<int>();
				helpshiftCampaigns = HelpshiftCampaigns.getInstance();
				helpshiftCampaigns.SetCampaignsDelegate(this);

				wooroutineRunner.StartCoroutine(PeriodicallyPollMessageCountRoutine());
			}

			public void didReceiveUnreadMessagesCount(int newMessageCount)
			{
				if (newMessageCount != messageCount)
				{
					OnCampaignMessageCountChanged.Dispatch(newMessageCount);
					messageCount = newMessageCount;
					trackingService.TrackHelpshiftCampaignMessage(newMessageCount);
				}
			}

			private IEnumerator PeriodicallyPollMessageCountRoutine()
			{
				while (true)
				{
					helpshiftCampaigns.RequestUnreadMessagesCount();
					yield return messagePollInterval;
				}
			}

			public void UpdateHelpshiftSegmentationData(StartResponseData startResponseData)
			{
				Dictionary<string, object> segmentData = helpshiftSegmentation.CreateSegmentData(startResponseData);
				helpshiftCampaigns.AddProperties(segmentData);
			}

			public int GetMessageCount()
			{
				return messageCount;
			}

			public void ShowInbox()
			{
				Dictionary<string, object> customInfo = new Dictionary<string, object>();
				helpshiftCampaigns.ShowInbox(customInfo);
			}
		}

		internal class Help
		{
			[Inject]
			public IGameStateService gameDataService;

			[Inject]
			public SessionService sessionService;

			[Inject]
			public ISceneService sceneService;

			[Inject]
			public IResourceManager resourceManager;

			[Inject]
			public EnergyManager energyManager;

			[Inject]
			public IBuyerSegmentationModel buyerSegmentationModel;

			[Inject]
			public IBuyerSegmentationService buyerSegmentationService;

			private readonly HelpshiftSdk helpshiftSdk;
			private const string PAID = "paid";

			public Help(HelpshiftSdk helpshiftSdk)
			{
				this.helpshiftSdk = helpshiftSdk;
			}

			public void ShowFaqs()
			{
				sessionService.OverrideNecessaryRestart = true;
				string enableContactUs = gameDataService.GameData.IsBuyer ? "always" : "after_viewing_faqs";
				var configuration = new Dictionary<string, object>() {
					{"enableContactUs", enableContactUs},
					{"requireEmail", "no"},
					{"hideNameAndEmail", "no"},
					{"hs-custom-metadata", CreateMetaData(CreateTags())}
				};

				helpshiftSdk.showFAQs(configuration);
			}

			public void ShowSingleFaq(string questionPublishId)
			{
				sessionService.OverrideNecessaryRestart = true;
				string enableContactUs = gameDataService.GameData.IsBuyer ? "always" : "after_viewing_faqs";
				var configuration = new Dictionary<string, object>() {
					{"enableContactUs", enableContactUs},
					{"requireEmail", "no"},
					{"hideNameAndEmail", "no"},
					{"hs-custom-metadata", CreateMetaData(CreateTags())}
				};

				helpshiftSdk.showSingleFAQ(questionPublishId, configuration);
			}

			public void ShowFaqLink(string url)
			{
				ShowFaqs();
			}

			public void ShowConversation()
			{
				sessionService.OverrideNecessaryRestart = true;
				var configuration = new Dictionary<string, object>() {
					{"hideNameAndEmail", "yes"},
					{"requireEmail", "no"},
					{"hs-custom-metadata", CreateMetaData(CreateTags())}
				};

				helpshiftSdk.showConversation(configuration);
			}

			private Dictionary<string, object> CreateMetaData(List<string> tags)
			{
				TimeSpan age = Statistics.SinceAppInstall();
				var ageInDays = (int)age.TotalDays;

				var metaData = new Dictionary<string, object> {
					{"userType", gameDataService.GameData.IsBuyer ? PAID : "non-paid"},
					{"chapter", sceneService.GameDataChaptersCount},
					{"cash", resourceManager.Cash},
					{"coins", resourceManager.Coins},
					{"prestige", resourceManager.Prestige},
					{"badges", resourceManager.Badges},
					{"energy", energyManager.CurrentEnergy},
					{"sessions", gameDataService.GameData.session_count},
					{"installed", ageInDays + " days ago"},
					{"device", sessionService.DeviceUId},
					{"hs-tags", tags.ToArray()}
				};
				return metaData;
			}

			private List<string> CreateTags(params string[] additionalTags)
			{
				var tags = new List<string> {
					"unity"
				};

				if (gameDataService.GameData.IsBuyer)
				{
					tags.Add(PAID);
				}

				string buyerSegmentTag = buyerSegmentationService.GetBuyerSegmentTag();
				tags.Add(buyerSegmentTag);

				if (additionalTags.Length > 0)
				{
					tags.AddRange(additionalTags);
				}
				return tags;
			}
		}
	}
}
