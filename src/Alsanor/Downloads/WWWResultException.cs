/*
 * Turns a failed server result into the most specific exception type that fits. Create checks the
 * message for a transaction-id problem first, then for a session-token problem, then looks for an
 * endpoint fragment in the URL, and falls back to a plain WWWResultException. BuildErrorMessage
 * reduces a versioned game-server URL to its endpoint path, which can serve as a short message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PearlsPeril.Shared;

namespace Alsanor.Downloads
{
	public class WWWResultException : WWWException
	{
		private delegate WWWResultException WWWResultExceptionDelegate(string url, string message);
		/// <summary>
		/// GetSpecificError tests each key as a plain substring of the URL, and each value builds
		/// the exception for that endpoint.
		/// </summary>
		private static readonly Dictionary<string, WWWResultExceptionDelegate> ENDPOINT_REGEXES = new Dictionary<string, WWWResultExceptionDelegate>
		{
			{ "/adventure_clubs/", CreateAdventureClubsException },
			{ "/collection/", CreateCollectionException },
			{ "/daily_puzzle/", CreateDailyPuzzleException },
			{ "/purchase/", CreateEnergyPurchaseException },
			{ "/event/", CreateEventException },
			{ "/iso/", CreateIsoException },
			{ "/material/", CreateMaterialException },
			{ "/scene/", CreateSceneException },
			{ "/soft_cap/", CreateSoftCapException },
			{ "/tournament/", CreateTournamentException },
			{ "/game/start", CreateStartException },
			{ "/rewardable_iso_item/reward", CreateRewardableException },
			{ "/video_ad/reward_user", CreateVideoAdsException },
			{ "/mission/claim_reward", CreateMissionClaimException },
			{ "/gifts/claim", CreateGiftException },
			{ "/achievement/claim", CreateAchievementException },
		};

		public WWWResultException (string url, string message) : base(url, message, null)
		{
		}

		/// <summary>
		/// Message checks come before URL checks, so an "invalid session token" message on an
		/// /event/ URL gives an unauthorized exception and not an event one.
		/// </summary>
		public static WWWResultException Create (string url, string message)
		{
			WWWResultException problematicException = IsOutOfOrderError(url, message);

			if (problematicException != null) {
				return problematicException;
			}

			WWWResultException unauthorizedException = IsUnauthorizedError(url, message);

			if (unauthorizedException != null) {
				return unauthorizedException;
			}

			WWWResultException specificError = GetSpecificError(url, message);
			if (specificError != null) {
				return specificError;
			}

			return new WWWResultException(url, message);
		}
		
		/// <summary>
		/// Returns whatever follows the version folder and the numeric segment; for the example URL
		/// this gives "event/info". A URL that does not match gives back the message unchanged.
		/// </summary>
		public static string BuildErrorMessage(string url, string message)
		{
			/* This one is an extension to handle transitions for URLs that use a versioned path.
			 *  example:
			 *  https://g9-staging-ios.gameserver.example/SODS_Bri3_v2.34.1/14259/event/info */
			
			Regex pathRegex = new Regex("http(s):\\/\\/g9-(ci|staging|live)(-ios|-android)?\\.gameserver\\.example\\/([^\\/]+_[\\w]+_[\\w\\d]+)\\/(\\d+)/(?<path>.+)");
			foreach (Match match in pathRegex.Matches(url))
			{
				// The first match with a non-empty path group wins.
				if (!string.IsNullOrEmpty(match.Groups["path"].Value))
				{
					return match.Groups["path"].Value;
				}
			}
			
			return message;
		}
		
		/// <summary>
		/// Matches the phrase case-insensitively anywhere in the message. The exception gets a
		/// fixed message, and the full server text is kept in Data["error_message"].
		/// </summary>
		private static WWWResultException IsOutOfOrderError(string url, string message)
		{
			Regex regex = new Regex("invalid transaction id", RegexOptions.IgnoreCase);

			if (!regex.IsMatch(message)) {
				return null;
			}

			WWWOutOfOrderResultException exception = new WWWOutOfOrderResultException(url, "invalid transaction id");
			exception.Data["error_message"] = message;

			return exception;
		}

		/// <summary>
		/// Follows the same pattern as IsOutOfOrderError: a fixed message for the exception, with
		/// the raw text stored in Data.
		/// </summary>
		private static WWWResultException IsUnauthorizedError(string url, string message)
		{
			Regex regex = new Regex("invalid session token", RegexOptions.IgnoreCase);
			if (!regex.IsMatch(message)) {
				return null;
			}

			WWWUnauthorizedResultException exception = new WWWUnauthorizedResultException(url, "invalid session token");
			exception.Data["error_message"] = message;

			return exception;
		}

		/// <summary>
		/// Returns the exception for the first key found in the URL, in the dictionary's
		/// enumeration order, or null when no key occurs.
		/// </summary>
		private static WWWResultException GetSpecificError(string url, string message)
		{
			foreach (var regex in ENDPOINT_REGEXES)
			{
				if (url.Contains(regex.Key))
				{
					return regex.Value(url, message);
				}
			}
			return null;
		}

		/// <summary>
		/// Each factory below only wraps a constructor, so it can be stored as a delegate in the
		/// endpoint map.
		/// </summary>
		private static WWWResultException CreateAchievementException(string url, string message)
		{
			return new WWWAchievementResultException(url, message);
		}
		
		private static WWWResultException CreateAdventureClubsException(string url, string message)
		{
			return new WWWAdventureClubsResultException(url, message);
		}

		private static WWWResultException CreateCollectionException(string url, string message)
		{
			return new WWWCollectionResultException(url, message);
		}

		private static WWWResultException CreateDailyPuzzleException(string url, string message)
		{
			return new WWWDailyPuzzleResultException(url, message);
		}
		
		private static WWWResultException CreateEnergyPurchaseException(string url, string message)
		{
			return new WWWEnergyPurchaseResultException(url, message);
		}

		private static WWWResultException CreateEventException(string url, string message)
		{
			return new WWWEventResultException(url, message);
		}

		private static WWWResultException CreateGiftException(string url, string message)
		{
			return new WWWGiftsLinkResultException(url, message);
		}
		
		private static WWWResultException CreateIsoException(string url, string message)
		{
			return new WWWIsoResultException(url, message);
		}
		
		private static WWWResultException CreateMaterialException(string url, string message)
		{
			return new WWWMaterialResultException(url, message);
		}
		
		private static WWWResultException CreateMissionClaimException(string url, string message)
		{
			return new WWWMissionClaimResultException(url, message);
		}

		private static WWWResultException CreateSceneException(string url, string message)
		{
			return new WWWSceneResultException(url, message);
		}

		private static WWWResultException CreateSoftCapException(string url, string message)
		{
			return new WWWSoftCapResultException(url, message);
		}
		
		private static WWWResultException CreateStartException(string url, string message)
		{
			return new WWWStartResultException(url, message);
		}
		
		private static WWWResultException CreateTournamentException(string url, string message)
		{
			return new WWWTournamentResultException(url, message);
		}
		
		private static WWWResultException CreateRewardableException(string url, string message)
		{
			return new WWWRewardableResultException(url, message);
		}
		
		private static WWWResultException CreateVideoAdsException(string url, string message)
		{
			return new WWWVideoAdsResultException(url, message);
		}
	}
}
