/*
 * A MonoBehaviour that owns the TLQ screen's serialized component views and creates the state
 * machine in Awake, then injects it, itself and the progress bar from the context. States obtain
 * views through the Get methods, which record the requesting state against the view. When the
 * machine exits a state, HideAllViewsUsedByState removes that state and hides each view that no
 * state claims anymore. It also connects the service to the screen: the service's new-quest signal
 * becomes a NewQuestAvailable trigger, and the service's coroutines run on this component. Init
 * hands the machine to the tasks, help button and progress bar views.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.AdventureClubs.Tutorial;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQView : ContextBehaviour, IAdventureClubsTLQCoroutineRunner
	{
		#region injections
		[Inject]
		public IAdventureClubsTLQService tlqService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public IAdjustService adjustService;

		#endregion

		#region members
		[SerializeField]
		private AdventureClubsTLQOverallContributionView overallContributionView;
		[SerializeField]
		private AdventureClubsTLQProgressBarView progressBarView;
		[SerializeField]
		private AdventureClubTLQTimerView timeLeftView;

		[SerializeField]
		private AdventureClubsTLQTasksView tasksView;

		[SerializeField]
		private AdventureClubsTLQMemberListView membersBarView;

		[SerializeField]
		private AdventureClubsTLQBaseComponentView prequestTopText;

		[SerializeField]
		private AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimerView;

		[SerializeField]
		private AdventureClubsTLQHelpButton helpButton;

		[SerializeField]
		private AdventureClubsTutorialOverlay tutorialOverlayPrefab;

		[SerializeField]
		private AdventureClubsTLQBaseComponentView questFinishedContentView;

		[SerializeField]
		private AdventureClubsTLQBaseComponentView questFinishedTopText;

		[SerializeField]
		private AdventureClubsTLQBaseComponentView preloaderView;

		[SerializeField]
		private AdventureClubsTLQBaseComponentView topBarPreloaderView;

		[SerializeField]
		private AdventureClubsTLQBaseComponentView tasksPreloaderView;

		[SerializeField]
		private GameObject blockInput;

		[SerializeField]
		private Animation catPictureAnimation;

		// we need a reference on this component in order to call a few methods on it which must be called by outside components
		[SerializeField]
		private SnappableScrollRect snappableScrollRect;

		private AdventureClubsTLQStateMachine stateMachine;
		/// <summary>
		/// Maps each view to the states that requested it. For example, if QuestRunning and
		/// QuestRunningIdle both requested tasksView, exiting QuestRunningIdle leaves it visible;
		/// exiting QuestRunning as well empties the list and hides it.
		/// </summary>
		private Dictionary<AdventureClubsTLQBaseComponentView, List<State>> statesUsingContainerMap = new Dictionary<AdventureClubsTLQBaseComponentView, List<State>>();

		#endregion

		#region properties

		public AdventureClubsTutorialOverlay TutorialOverlayPrefab
		{
			get { return tutorialOverlayPrefab; }
		}

		#endregion

		#region lifecycle

		void Awake()
		{
			// The machine's constructor already runs the Init state's OnEntry. That happens before
			// the Inject calls below fill the [Inject] fields of the machine and of this view.
			stateMachine = new AdventureClubsTLQStateMachine(this, ContextBehaviour.Context);
			Context.Inject(stateMachine);
			Context.Inject(this);
			Context.Inject(progressBarView);

			tlqService.NewQuestAvailableSignal.AddListener(HandleNewQuestAvailable);
			tlqService.SetCoroutineRunner(this);
		}

		void OnDestroy()
		{
			// Clears every listener on the service's signal, not only HandleNewQuestAvailable.
			tlqService.NewQuestAvailableSignal.RemoveAllListeners();
			stateMachine.Dispose();
			stateMachine = null;
		}

		void Start()
		{
			trackingService.Track(
				"ui_usage__families_open_challenges", null
			);

			adjustService.Track(
				adjustService.AdjustAppConfig.startedAdventureClub
			);
		}

		#endregion

		public void ShowCatPicture()
		{
			catPictureAnimation.gameObject.SetActive(true);
			catPictureAnimation.Play();
		}

		/// <summary>
		/// Does nothing when the timer or one of its parents is inactive.
		/// </summary>
		public void ScrollToUnlimitedEnergyTimerIfVisible()
		{
			if (unlimitedEnergyTimerView.gameObject.activeInHierarchy)
			{
				RectTransform unlimitedEnergyTimerRect = unlimitedEnergyTimerView.GetComponent<RectTransform>();
				snappableScrollRect.ScrollToCenterOf(unlimitedEnergyTimerRect, SnappableScrollRect.LerpCubicEaseOut, 0.5f);
			}
		}

		#region state machine callback implementations

		/// <summary>
		/// Every Get method follows this pattern: it records state.CurrentState as a user of the
		/// view and returns the serialized reference.
		/// </summary>
		public AdventureClubsTLQProgressBarView GetProgressBarView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, progressBarView);
		}

		public AdventureClubsTLQHelpButton GetHelpButtonView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, helpButton);
		}

		public AdventureClubsTLQTasksView GetTasksView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, tasksView);
		}

		public AdventureClubsTLQMemberListView GetMembersBarView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, membersBarView);
		}

		public AdventureClubsTLQOverallContributionView GetOverallContributionView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, overallContributionView);
		}

		public AdventureClubTLQTimerView GetTimeLeftView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, timeLeftView);
		}

		public AdventureClubsTLQBaseComponentView GetPrequestTopText(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, prequestTopText);
		}

		public AdventureClubsTLQBaseComponentView GetQuestFinishedContentView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, questFinishedContentView);
		}

		public AdventureClubsTLQBaseComponentView GetPreloaderView(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, preloaderView);
		}

		public AdventureClubsTLQBaseComponentView GetQuestFinishedTopText(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, questFinishedTopText);
		}

		public AdventureClubsTLQUnlimitedEnergyTimerView GetUnlimitedEnergyTimer(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, unlimitedEnergyTimerView);
		}

		public AdventureClubsTLQBaseComponentView GetTopBarPreloader(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, topBarPreloaderView);
		}

		public AdventureClubsTLQBaseComponentView GetTasksPreloader(ATLQBaseState state)
		{
			return MarkViewAsUsedByStateAndReturn(state.CurrentState, tasksPreloaderView);
		}

		#endregion
		
		/// <summary>
		/// Records the state against the view so the exit of that state can release it, then
		/// returns the view unchanged so the Get methods can return it.
		/// </summary>
		private T MarkViewAsUsedByStateAndReturn<T>(State state, T view) where T : AdventureClubsTLQBaseComponentView
		{
			statesUsingContainerMap.GetValueOrCreateAndAdd(view).AddIfNotAlreadyPresent(state);
			return view;
		}

		/// <summary>
		/// Views that no state has requested are not in the map and are never hidden here. A view
		/// whose list is already empty gets Hide called again on each state exit.
		/// </summary>
		public void HideAllViewsUsedByState(State state)
		{
			foreach (AdventureClubsTLQBaseComponentView container in statesUsingContainerMap.Keys)
			{
				UnmarkViewAsUsedByState(state, container);
			}
		}

		/// <summary>
		/// The ContainsKey check always passes when called from HideAllViewsUsedByState, which
		/// iterates the map's own keys.
		/// </summary>
		private void UnmarkViewAsUsedByState(State state, AdventureClubsTLQBaseComponentView view)
		{
			if (statesUsingContainerMap.ContainsKey(view))
			{
				statesUsingContainerMap[view].Remove(state);

				// hide view if it is not referenced in any state anymore
				if (statesUsingContainerMap[view].Count == 0)
				{
					view.Hide();
				}
			}
		}

		public void Init()
		{
			tasksView.Init(stateMachine);
			helpButton.Init(stateMachine);
			progressBarView.Init(stateMachine);
		}

		/// <summary>
		/// Has an effect only in states that permit NewQuestAvailable (Update,
		/// QuestFinishedShowingTimer and QuestRunningIdle). Elsewhere the trigger is logged and
		/// ignored.
		/// </summary>
		private void HandleNewQuestAvailable()
		{
			stateMachine.Fire(Trigger.NewQuestAvailable);
		}

		/// <summary>
		/// Turns on the blockInput object; UnblockInput turns it off again.
		/// </summary>
		public void BlockInput()
		{
			blockInput.gameObject.SetActive(true);
		}

		public void UnblockInput()
		{
			blockInput.gameObject.SetActive(false);
		}

		#region IAdventureClubsTLQCoroutineRunner implementation

		/// <summary>
		/// The service's coroutines run on this component, so they stop when it is destroyed or its
		/// GameObject is deactivated.
		/// </summary>
		Coroutine IAdventureClubsTLQCoroutineRunner.StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		/// <summary>
		/// Stops every coroutine on this component, including any not started by the service.
		/// </summary>
		void IAdventureClubsTLQCoroutineRunner.StopAllCoroutines()
		{
			StopAllCoroutines();
		}

		#endregion
	}
}
