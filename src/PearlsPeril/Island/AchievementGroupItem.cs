using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	/// <summary>
	/// One achievement group in the achievements screen: it shows the group's first unclaimed
	/// achievement (the last one once all are claimed) with its progress, and claims it when
	/// complete.
	/// </summary>
	public class AchievementGroupItem : ContextBehaviour
	{
		[SerializeField] private TMP_Text progressText;
		[SerializeField] private Slider progressBar;
		[SerializeField] private Button claimButton;

		[Inject] public IAchievementService achievementService;

		private PPAchievement achievement;

		private void Awake()
		{
			Context.Inject(this);
			claimButton.onClick.AddListener(Claim);
		}

		public void Init(List<PPAchievement> achievements)
		{
			achievement = achievements.FirstOrDefault(a => a.Status != PPAchievementStatus.CLAIMED) ?? achievements.Last();
			progressText.text = string.Format("{0}/{1}", Mathf.Min(achievement.ProgressionAmount, achievement.Config.amount), achievement.Config.amount);
			progressBar.value = achievement.PercentageCompleted / 100f;
			claimButton.interactable = achievement.Status == PPAchievementStatus.COMPLETE;
		}

		private void Claim()
		{
			achievementService.ClaimAchievement(achievement);
		}
	}
}
