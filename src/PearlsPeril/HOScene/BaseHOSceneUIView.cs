/*
 * Holds the UI behaviour shared by hidden-object scene views: an animated score count-up, a
 * penalty panel with localized text, and control of the hint button. Subclasses supply the
 * objects-to-find panel through the abstract property. The hint methods route through that
 * property to its hint button. Score changes are queued and played one after another by a single
 * coroutine, so rapid updates each animate in order rather than overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
	public abstract class BaseHOSceneUIView : ContextBehaviour
	{
		[Inject]
		public ILocalizationService localizationService;

		[SerializeField] protected TMPro.TextMeshProUGUI scoreText;
		[SerializeField] protected GameObject penaltyPanel;
		[SerializeField] protected TMPro.TextMeshProUGUI penaltyTextLabel;
		[SerializeField] protected HiddenObjectsToFindPanel objectsToFindPanelPhone;
		[SerializeField] protected Image bonusBarFill;
		[SerializeField] protected TMPro.TextMeshProUGUI bonusBarLabel;

		protected Coroutine countupRoutine;
		protected Queue<int[]> scoreUpdates = new Queue<int[]>();

		public abstract HiddenObjectsToFindPanel ObjectsToFindPanel { get; }

		#region Event Handling

		/// <summary>
		/// Starting with an empty delegate means OnHintPressed can raise the event even when nobody
		/// has subscribed.
		/// </summary>
		public event Action HintPressed = () => {
		};
		#endregion

		protected virtual void Awake()
		{
			Context.Inject(this);
			// ResetUI reaches the abstract ObjectsToFindPanel, so a subclass must be able to
			// return it by the time Awake runs.
			ResetUI();
		}

		public virtual void PlayScene()
		{
			SetHintButtonEnabled(true);
		}

		public virtual void ResetUI()
		{
			countupRoutine = null;
			scoreUpdates.Clear();
			
			SetHintButtonEnabled(false);
		}

		void SetHintButtonEnabled(bool enable)
		{
			// Progress 1 marks the button as ready and 0 as fully on cooldown, with no time shown.
			UpdateHintCooldown(enable ? 1 : 0);
		}

		#region Score Display

		public void DisplayScore(int newScore, int oldScore)
		{
			// A non-positive new score clears the text instead of animating. A second call while a
			// count-up is running only queues its values.
			if (newScore > 0)
			{
				scoreUpdates.Enqueue(new int[] { newScore, oldScore });
				
				if (countupRoutine == null)
				{
					countupRoutine = StartCoroutine(CountUpScoreRoutine());
				}
			}
			else
			{
				scoreText.text = string.Empty;
			}
		}

		IEnumerator CountUpScoreRoutine()
		{
			while (!scoreUpdates.IsNullOrEmptyCollection())
			{
				int[] scoreUpdate = scoreUpdates.Dequeue();
				int newScore = scoreUpdate[0];
				int oldScore = scoreUpdate[1];
				
				float deltaTime = 0f;
				// Each queued update counts up over about one second; Lerp clamps its factor, so
				// the last frame shows exactly newScore. For example, going from 100 to 200, the
				// label shows 150 after half a second.
				while (deltaTime < 1f)
				{
					deltaTime += Time.deltaTime;
					int score = Mathf.RoundToInt(Mathf.Lerp(oldScore, newScore, deltaTime / 1f));
					scoreText.text = localizationService.FormatNumber(score);
					yield return null;
				}
			}

			// Clearing the handle lets the next DisplayScore start a fresh coroutine once the
			// queue is drained.
			countupRoutine = null;
		}

		#endregion

		#region Penalty Panel

		public void UpdatePenaltyPanel(int numSeconds)
		{
			if (numSeconds <= 0)
			{
				HidePenaltyPanel();
			}
			else
			{
				ShowPenaltyPanel();
				
				string penaltyText = localizationService.GetText(
					"ho.penalty.text",
					new LocaParam("time", numSeconds));
				
				SetPenaltyText(penaltyText);
			}
		}

		void ShowPenaltyPanel()
		{
			penaltyPanel.SetActive(true);
		}

		void HidePenaltyPanel()
		{
			penaltyPanel.SetActive(false);
		}

		void SetPenaltyText(string text)
		{
			penaltyTextLabel.text = text;
		}

		#endregion

		#region Hint Handling

		public void UpdateHintCooldown(float progress, int timeRemaining = 0)
		{
			ObjectsToFindPanel.HintButton.SetCooldownProgress(progress, timeRemaining);
		}

		public void ShowHintArrow()
		{
			ObjectsToFindPanel.HintButton.ShowArrow();
		}

		public void HideHintArrow()
		{
			ObjectsToFindPanel.HintButton.HideArrow();
		}

		protected void OnHintPressed()
		{
			HintPressed();
		}
		#endregion
	}
}
