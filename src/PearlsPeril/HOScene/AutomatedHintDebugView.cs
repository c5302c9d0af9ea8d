/*
 * Drives an on-screen debug readout for the automated hint countdown: a fill bar showing how much
 * of the wait has elapsed and a label with the seconds left. It reads the timer from the injected
 * hints service and redraws on each tick. When the timer finishes, it shows a full bar.
 */
using System;
using PearlsPeril.GameScenes;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
	public class AutomatedHintDebugView : ContextBehaviour
	{
		[Inject]
		public IHintsService hintsService;

		[SerializeField] Image progressBar;
		[SerializeField] TMPro.TextMeshProUGUI label;

		void Awake()
		{
			Context.Inject(this);
		}

		void Start()
		{
			// The view stays visible only when the debug timer flag and automated hints are both
			// on. Hiding it here runs OnDisable, which removes the listeners OnEnable just added.
			gameObject.SetActive(DebugScenesView.ShowAutomatedHintsTimer && hintsService.IsAutomatedHintsEnabled);
		}

		void OnEnable()
		{
			// Listeners are added and removed under the same flag, so each subscription is matched
			// by a removal.
			if (DebugScenesView.ShowAutomatedHintsTimer)
			{
				hintsService.AutomatedHintTimer.OnTick.AddListener(OnTimerTick);
				hintsService.AutomatedHintTimer.OnFinished.AddListener(OnTimerFinished);
			}
		}

		void OnDisable()
		{
			if (DebugScenesView.ShowAutomatedHintsTimer)
			{
				hintsService.AutomatedHintTimer.OnTick.RemoveListener(OnTimerTick);
				hintsService.AutomatedHintTimer.OnFinished.RemoveListener(OnTimerFinished);
			}
		}

		void OnTimerFinished()
		{
			progressBar.fillAmount = 1f;
			label.text = "Hint";
		}

		void OnTimerTick(TimeSpan timeLeft)
		{
			// The fill is the fraction of the total duration that has elapsed. For a 10000 ms
			// timer with 2500 ms left, the fill is 0.75 and the label reads "2.5". A zero or
			// negative duration resets the bar to empty instead of dividing by zero.
			double timeToElapse = (hintsService.AutomatedHintTimer.FinishedAt - hintsService.AutomatedHintTimer.StartedAt).TotalMilliseconds;
			if (timeToElapse > 0)
			{
				progressBar.fillAmount = (float)((timeToElapse - timeLeft.TotalMilliseconds) / timeToElapse);
			}
			else
			{
				progressBar.fillAmount = 0f;
			}
			
			label.text = timeLeft.TotalSeconds.ToString("N1");
		}
	}
}
