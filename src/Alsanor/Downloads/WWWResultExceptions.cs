/*
 * Exception types that only tag a result failure by kind. Each constructor passes url and message
 * unchanged to its base and adds no state, so callers tell them apart solely by type.
 */
namespace Alsanor.Downloads
{
	/// <summary>
	/// Out-of-order and unauthorized results derive straight from WWWResultException, outside the
	/// WWWSpecificResultException group.
	/// </summary>
	public class WWWOutOfOrderResultException : WWWResultException
	{
		public WWWOutOfOrderResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWUnauthorizedResultException : WWWResultException
	{
		public WWWUnauthorizedResultException(string url, string message) : base(url, message)
		{
		}
	}

	/// <summary>
	/// The remaining classes share WWWSpecificResultException as their base, so one catch of that
	/// type covers all of them.
	/// </summary>
	public class WWWAchievementResultException : WWWSpecificResultException
	{
		public WWWAchievementResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWAdventureClubsResultException : WWWSpecificResultException
	{
		public WWWAdventureClubsResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWCollectionResultException : WWWSpecificResultException
	{
		public WWWCollectionResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWDailyPuzzleResultException : WWWSpecificResultException
	{
		public WWWDailyPuzzleResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWEnergyPurchaseResultException : WWWSpecificResultException
	{
		public WWWEnergyPurchaseResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWEventResultException : WWWSpecificResultException
	{
		public WWWEventResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWGiftsLinkResultException : WWWSpecificResultException
	{
		public WWWGiftsLinkResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWIsoResultException : WWWSpecificResultException
	{
		public WWWIsoResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWMaterialResultException : WWWSpecificResultException
	{
		public WWWMaterialResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWMissionClaimResultException : WWWSpecificResultException
	{
		public WWWMissionClaimResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWSceneResultException : WWWSpecificResultException
	{
		public WWWSceneResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWSoftCapResultException : WWWSpecificResultException
	{
		public WWWSoftCapResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWStartResultException : WWWSpecificResultException
	{
		public WWWStartResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWTournamentResultException : WWWSpecificResultException
	{
		public WWWTournamentResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWRewardableResultException : WWWSpecificResultException
	{
		public WWWRewardableResultException(string url, string message) : base(url, message)
		{
		}
	}

	public class WWWVideoAdsResultException : WWWSpecificResultException
	{
		public WWWVideoAdsResultException(string url, string message) : base(url, message)
		{
		}
	}
}
