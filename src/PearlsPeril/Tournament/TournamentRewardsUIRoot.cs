/*
 * Tournament results screen that loads the finished tournament's results through a wooroutine when
 * it starts. It then fills in the player's placement, the leaderboard and the reward slots, and
 * sends one tracking event. The reward slots and the claim button are hidden or disabled in Awake
 * and only revealed after the results arrive, because the claim handler reads the stored results.
 * Claiming hands the reward to the tournament service, closes this view and loads the tournament
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Leaderboard;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tracking;
using Shared.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Tournament
{
	public class TournamentRewardsUIRoot : ABaseSceneRoot
	{
		[SerializeField] private TMP_Text positionNumberLabel;
		[SerializeField] private TournamentRewardUiComponent cashReward;
		[SerializeField] private TournamentRewardUiComponent energyReward;
		[SerializeField] private TournamentRewardUiComponent ticketReward;
		[SerializeField] private TournamentLeaderboardPanel leaderboardPanel;
		[SerializeField] private Button claimButton;

		[Inject] public TournamentService tournamentService;
		[Inject] public TrackingService trackingService;
		[Inject] public RewardService rewardService;
		
		private TournamentResults tournamentResults;

		protected override void Awake()
		{
			base.Awake();
			this.positionNumberLabel.text = string.Empty;
			this.cashReward.gameObject.SetActive(false);
			this.energyReward.gameObject.SetActive(false);
			this.ticketReward.gameObject.SetActive(false);
			// Kept disabled until Start has stored the results, since HandleClaimClick reads
			// tournamentResults.
			this.claimButton.enabled = false;
			this.claimButton.onClick.AddListener(this.HandleClaimClick);
		}

		private IEnumerator Start()
		{
			// Runs the load as a wooroutine and waits on it, so ReturnValue is only read after the
			// yield completes.
			var woo = wooroutineRunner.StartWooroutine<TournamentResults>(tournamentService.LoadTournamentResults());
			yield return woo;
			tournamentResults = woo.ReturnValue;

			UpdatePosition(tournamentResults);
			UpdateLeaderboard(tournamentResults);
			UpdateRewards(tournamentResults);
			SendTrackingCall(tournamentResults);

			claimButton.enabled = true;
		}

		private void UpdatePosition(TournamentResults results)
		{
			this.positionNumberLabel.text = results.position.ToString();
		}

		private void UpdateLeaderboard(TournamentResults results) {
			string tournamentId = tournamentService.TournamentData.id.ToString();
			HOSceneHighscoreEntry[] highscores = results.highscores.ToArray();

			this.leaderboardPanel.Init(tournamentId, highscores);
		}

		private void UpdateRewards(TournamentResults results)
		{
			List<Reward<Resource>> rewards = rewardService.GetTournamentRewards(results.tournamentReward);
			
			foreach (var reward in rewards)
			{
				TournamentRewardUiComponent component = null;
				
				// Names are lower-cased before matching, so "Cash" and "CASH" both pick the cash
				// slot; each matched slot shows its amount and is switched on.
				switch (reward.Item.Name.ToLower())
				{
					case "cash":
						component = cashReward;
						break;
					case "energy":
						component = energyReward;
						break;
					case "ticket":
						component = ticketReward;
						break;
				}
				component.amount.text = reward.Item.Amount.ToString();
				component.gameObject.SetActive(true);
			}
		}
		
		private void SendTrackingCall(TournamentResults tournamentResults)
		{
			Dictionary<string, object> trackingParams = new Dictionary<string, object>();
			// The number of leaderboard entries is sent as the count of friends playing.
			trackingParams[TrackingParameters.TOURNAMENT_FRIENDS_PLAYING] = tournamentResults.highscores.Count;
			trackingParams[TrackingParameters.TOURNAMENT_PLACEMENT] = tournamentResults.position;
			trackingParams[TrackingParameters.TOURNAMENT_PLAYED_ROUNDS] = tournamentResults.playedRounds;
			trackingParams[TrackingParameters.TOURNAMENT_ID] = tournamentResults.tournamentId;

			var rewards = rewardService.GetTournamentRewards(tournamentResults.tournamentReward);
			for (int i = 0; i < rewards.Count; i++)
			{
				// Reward names go under numbered keys starting at 1, so three rewards give tr1,
				// tr2 and tr3.
				trackingParams["tr" + (i + 1)] = rewards[i].Item.Name;
			}
			
			trackingService.Track("tournament__", trackingParams);
		}
		
		private void HandleClaimClick()
		{
			// Claims the same reward data that UpdateRewards displayed, then leaves for the
			// tournament scene.
			tournamentService.ClaimTournamentReward(tournamentResults.tournamentReward);
			CloseView();
			sceneManager.LoadScene<TournamentUIRoot>();
		}
	}

	/// <summary>
	/// Inspector-assigned pair made of a reward slot's root object and its amount label.
	/// </summary>
	[Serializable]
	public class TournamentRewardUiComponent
	{
		public GameObject gameObject;
		public TextMeshProUGUI amount;
	}
}
