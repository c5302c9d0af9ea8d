/*
 * Unlimited-energy countdown that listens to the booster token service's timer while shown: ticks
 * rewrite the label, and the timer finishing hides the view. The subscriptions come back as
 * disposables, which are disposed on Hide, on destroy and before every new subscription.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.BoosterTokens;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ.Components
{
	public class AdventureClubsTLQUnlimitedEnergyTimerView : AdventureClubsTLQBaseComponentView
	{
		[Inject]
		public IBoosterTokenService boosterTokenService;

		[SerializeField]
		private GameObject energySpritePivot;

		[SerializeField]
		private TextMeshProUGUI timeLeftLabel;

		private readonly List<IDisposable> timerListeners = new List<IDisposable>();

		public GameObject EnergySpritePivot
		{
			get { return energySpritePivot; }
		}

		public override void Show()
		{
			base.Show();
			// Disposing first keeps repeated Show calls from stacking duplicate listeners; the
			// direct tick then fills the label before the first timer update.
			RemoveTimerListeners();
			timerListeners.AddRange(boosterTokenService.AddTimerListeners(HandleTimerTick, HandleTimerFinished));
			HandleTimerTick(boosterTokenService.TokenTimeLeft);
		}

		public override void Hide()
		{
			RemoveTimerListeners();
			base.Hide();
		}

		private void OnDestroy()
		{
			RemoveTimerListeners();
		}

		private void HandleTimerTick(TimeSpan timeLeft)
		{
			// Total hours keep whole days in the hour field: 1 day 2 h 5 min 9 s reads "26:05:09".
			timeLeftLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
		}

		private void HandleTimerFinished()
		{
			Hide();
		}

		private void RemoveTimerListeners()
		{
			foreach (IDisposable listener in timerListeners)
			{
				listener.Dispose();
			}
			timerListeners.Clear();
		}
	}
}
