// Stand-in for the Adjust SDK (com.adjust.sdk): attribution tracking with no account; the SDK keeps its
// configuration and events and sends nothing.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
		Production
	}

	public enum AdjustLogLevel
	{
		Suppress
	}

	public class AdjustConfig
	{
		internal readonly string appToken;
		internal readonly AdjustEnvironment environment;
		internal AdjustLogLevel? logLevel;
		internal long[] appSecret;

		/// <summary>
		/// allowSuppressLogLevel is ignored here, while the Adjust SDK stores it with the config.
		/// </summary>
		public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel) { this.logLevel = logLevel; }

		public void setAppSecret(long secretId, long info1, long info2, long info3, long info4)
		{
			appSecret = new[] { secretId, info1, info2, info3, info4 };
		}
	}

	public class AdjustEvent
	{
		internal readonly string eventToken;
		internal double? revenue;
		internal string currency;

		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}
	}

	public static class Adjust
	{
		internal static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();
		internal static readonly Dictionary<string, string> sessionPartnerParameters = new Dictionary<string, string>();
		internal static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();
		internal static AdjustConfig config;

		public static void start(AdjustConfig adjustConfig) { config = adjustConfig; }

		public static void trackEvent(AdjustEvent adjustEvent) { trackedEvents.Add(adjustEvent); }

		public static void addSessionCallbackParameter(string key, string value) { sessionCallbackParameters[key] = value; }

		public static void addSessionPartnerParameter(string key, string value) { sessionPartnerParameters[key] = value; }
	}
}
