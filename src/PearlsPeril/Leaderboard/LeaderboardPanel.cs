/*
 * Base leaderboard panel using the HOLeaderboardService from the shared context, fetched after
 * base Awake runs.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UI;

namespace PearlsPeril.Leaderboard
{
	public class LeaderboardPanel : BaseLeaderboardPanel
	{
		protected override void Awake()
		{
			base.Awake();
			leaderboardService = (HOLeaderboardService) ContextBehaviour.Context.Get<HOLeaderboardService>();
		}
	}
}
