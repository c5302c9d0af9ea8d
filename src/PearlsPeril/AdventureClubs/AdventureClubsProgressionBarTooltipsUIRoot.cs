/*
 * Fills and positions a tooltip shown over the club progress bar, either for the ISO item reward
 * or for a single progression reward. Both Show methods first hide all four tooltip variants
 * through DisableAll, then enable one and move the shared container to the given world position,
 * so only the variant from the last call is visible. The remaining point counts come from the TLQ
 * service and are inserted into the same localized text under the amount_points_left parameter.
 */
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;
using PearlsPeril.Localization;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Backend;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.TLQ;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsProgressionBarTooltipsUIRoot : ABaseSceneRoot
	{
		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IAdventureClubsTLQService tlqService;

		[SerializeField]
		private Transform tooltipContainer;

		/// <summary>
		/// Shown by ShowIsoTooltip together with the label below, which receives the points still
		/// needed for the ISO reward.
		/// </summary>
		[Header("ISO reward")]
		[SerializeField]
		private AdventureClubsIsoItemRewardView isoRewardTooltip;

		[SerializeField]
		private TMP_Text isoRewardPointsNeededLabel;

		[Header("Progression reward")] 
		[SerializeField]
		private GameObject progressionRewardMissed;

		[SerializeField]
		private GameObject progressionRewardClaimed;

		[SerializeField]
		private AdventureClubsTLQUnlimitedEnergyView progressionRewardLocked;

		[SerializeField]
		private TMP_Text progressionRewardLockedDescriptionLabel;

		/// <summary>
		/// Unlike ShowProgressionRewardTooptip, this path does not null-check its references, so
		/// the ISO tooltip, its label and the container must all be assigned.
		/// </summary>
		public void ShowIsoTooltip(Vector3 pivotWorldPosition)
		{
			DisableAll();

			var remainingPointsNeededForIsoReward = tlqService.GetRemainingContributionNeededForIsoReward();
			isoRewardPointsNeededLabel.text = localizationService.GetText("popup.families.challenges.milestone.tooltip.text6",
				new LocaParam("amount_points_left", remainingPointsNeededForIsoReward));
			
			tooltipContainer.position = pivotWorldPosition;
			isoRewardTooltip.gameObject.SetActive(true);
		}

		public void ShowProgressionRewardTooptip(AdventureClubsTlqProgressionReward reward, Vector3 pivotWorldPosition)
		{
			DisableAll();

			// Claimed and Missed only switch on a static object. Every other state, such as a
			// locked reward, asks the service for the points remaining for that reward and has the
			// locked view render the reward through Show.
			switch (reward.state)
			{
				case AdventureClubsTlqProgressionReward.State.Claimed:
					if (progressionRewardClaimed != null)
					{
						progressionRewardClaimed.SetActive(true);
					}
					break;
				case AdventureClubsTlqProgressionReward.State.Missed:
					if (progressionRewardMissed != null)
					{
						progressionRewardMissed.SetActive(true);
					}
					break;
				default:
					var remainingForReward = tlqService.GetRemainingContributionNeededForProgressionReward(reward);
					if (progressionRewardLockedDescriptionLabel != null)
					{
						progressionRewardLockedDescriptionLabel.text = localizationService.GetText("popup.families.challenges.milestone.tooltip.text6", new LocaParam("amount_points_left", remainingForReward));
					}

					if (progressionRewardLocked != null)
					{
						progressionRewardLocked.gameObject.SetActive(true);
						progressionRewardLocked.Show(reward);
					}
					break;
			}

			if (tooltipContainer != null)
			{
				tooltipContainer.position = pivotWorldPosition;
			}
		}
		
		private void DisableAll()
		{
			// Each of the four references is checked on its own, so a missing one does not keep
			// the others from being hidden.
			if (isoRewardTooltip != null)
			{
				isoRewardTooltip.gameObject.SetActive(false);
			}
			
			if (progressionRewardMissed != null)
			{
				progressionRewardMissed.SetActive(false);
			}
			
			if (progressionRewardClaimed != null)
			{
				progressionRewardClaimed.SetActive(false);
			}
			
			if (progressionRewardLocked != null)
			{
				progressionRewardLocked.gameObject.SetActive(false);
			}
		}
	}
}
