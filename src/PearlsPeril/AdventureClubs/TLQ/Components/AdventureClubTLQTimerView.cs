/*
 * Countdown label: Show turns a remaining span into an end instant, and every frame the label is
 * recomputed from that instant, never going below zero.
 */
using System;
using TMPro;
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ.Components
{
	public class AdventureClubTLQTimerView : AdventureClubsTLQBaseComponentView
	{
		[SerializeField]
		private TextMeshProUGUI timeLeftLabel;

		private DateTime endsAt;

		public void Show(TimeSpan timeLeft)
		{
			endsAt = DateTime.UtcNow + timeLeft;
			Show();
			UpdateLabel();
		}

		private void Update()
		{
			UpdateLabel();
		}

		private void UpdateLabel()
		{
			TimeSpan left = endsAt - DateTime.UtcNow;
			if (left < TimeSpan.Zero)
			{
				left = TimeSpan.Zero;
			}

			// Example: 1 day 2 h 3 min 4 s reads "1d 02:03:04"; anything under a day drops the day
			// part, as in "02:03:04".
			timeLeftLabel.text = left.Days > 0
				? string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", left.Days, left.Hours, left.Minutes, left.Seconds)
				: string.Format("{0:D2}:{1:D2}:{2:D2}", left.Hours, left.Minutes, left.Seconds);
		}
	}
}
