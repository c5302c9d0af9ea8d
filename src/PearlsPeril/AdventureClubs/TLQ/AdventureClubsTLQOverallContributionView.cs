/*
 * Contribution view showing a count over a goal with a fill bar; its Show hides the base one so it
 * can return the view for chaining.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQOverallContributionView : AdventureClubsTLQBaseComponentView
	{
		[SerializeField]
		private GameObject iconPrefab;

		[SerializeField]
		private TextMeshProUGUI contributionLabel;

		[SerializeField]
		private Image contributionFill;

		public GameObject IconPrefab
		{
			get { return iconPrefab; }
		}

		public new AdventureClubsTLQOverallContributionView Show()
		{
			base.Show();
			return this;
		}

		public void UpdateWithData(int contribution, int goal)
		{
			contributionLabel.text = $"{contribution}/{goal}";
			// Example: 150 of 200 reads "150/200" and fills 0.75; going past the goal clamps to 1,
			// and a goal of 0 or less gives 0.
			contributionFill.fillAmount = goal > 0 ? Mathf.Clamp01((float)contribution / goal) : 0f;
		}
	}
}
