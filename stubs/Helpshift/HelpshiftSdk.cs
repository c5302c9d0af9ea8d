// Stand-in for the Helpshift SDK: set-up and support screens are no-ops (there is no support service here).
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftConfig : ScriptableObject
	{
		static HelpshiftConfig instance;

		[SerializeField] string apiKey = "";
		[SerializeField] string domainName = "";
		[SerializeField] string androidAppId = "";

		public static HelpshiftConfig Instance
		{
			get
			{
				if (instance == null)
					instance = Resources.Load<HelpshiftConfig>("HelpshiftConfig") ?? CreateInstance<HelpshiftConfig>();
				return instance;
			}
		}

		public string ApiKey { get { return apiKey; } }

		public string DomainName { get { return domainName; } }

		public string AndroidAppId { get { return androidAppId; } }
	}

	public class HelpshiftSdk
	{
		static readonly HelpshiftSdk instance = new HelpshiftSdk();

		public static HelpshiftSdk getInstance() { return instance; }

		public void install() { }

		public void install(string apiKey, string domainName, string appId) { }

		/// <summary>
		/// Push registration and the user identifier are dropped as well, so no device or player is
		/// ever registered with a support service.
		/// </summary>
		public void registerForPush(string senderId) { }

		public void registerDelegates() { }

		public void setSDKLanguage(string language) { }

		public void setUserIdentifier(string userIdentifier) { }

		public void showFAQs(Dictionary<string, object> configMap) { }

		public void showSingleFAQ(string questionPublishId, Dictionary<string, object> configMap) { }

		public void showConversation(Dictionary<string, object> configMap) { }
	}
}
