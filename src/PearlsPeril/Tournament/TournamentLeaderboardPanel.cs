/*
 * Tournament leaderboard panel that keeps all of the base leaderboard panel's behaviour and, once
 * the base has awoken, points it at the tournament leaderboard service taken from the shared
 * context.
 */
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Leaderboard;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tournament;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Tournament
{
	public class TournamentLeaderboardPanel : BaseLeaderboardPanel
	{
		protected override void Awake()
		{
			base.Awake();
			this.leaderboardService = ((IContextFactory) ContextBehaviour.Context).Get<TournamentLeaderboardService>();
		}
	}
}
