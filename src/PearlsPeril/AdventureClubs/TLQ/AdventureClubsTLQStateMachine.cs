/*
 * Wraps a Stateless state machine that drives the TLQ screen: each State value maps to an
 * implementation object from AdventureClubsTLQStateFactory, and the entry and exit hooks look that
 * object up and call its OnEntry or OnExit. Parameterised triggers are registered once in the
 * constructor so callers can pass tasks, task views, rewards or world positions into the state
 * being entered. Before a state's OnExit runs, the view hides any component views that no
 * remaining state still claims. Firing goes through the public Fire overloads, which do nothing
 * after Dispose. Constructing a Stateless machine does not run the initial state's entry action,
 * so the constructor calls the Init implementation's OnEntry directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.Backend;
using PearlsPeril.Logging;
using Stateless;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQStateMachine : IDisposable
	{
		#region public fields

		/// <summary>
		/// Maps each State value to its implementation object. It is built with the view, this
		/// machine and the context, so state objects can reach all three.
		/// </summary>
		public readonly AdventureClubsTLQStateFactory StateFactory;

		#endregion

		#region dependencies

		/// <summary>
		/// The [Inject] fields are filled by Context.Inject after construction, because the view
		/// injects right after calling new. They are still null while the constructor runs.
		/// </summary>
		[Inject]
		public IAdventureClubsTLQService tlqService;

		[Inject]
		public ILog log;

		#endregion

		#region public triggers

		/// <summary>
		/// Typed trigger handles returned by SetTriggerParameters. Fire must be given these
		/// handles, not the plain Trigger values, so that the OnEntryFrom handlers receive the
		/// arguments. ClaimTask leads to PrequestClaimTask or QuestRunningClaimTask, depending on
		/// the current state.
		/// </summary>
		public readonly StateMachine<State, Trigger>.TriggerWithParameters<AdventureClubsTlqTask, AdventureClubsTLQTaskView> ClaimTaskTrigger;
		public readonly StateMachine<State, Trigger>.TriggerWithParameters<Quest> QuestRunningTrigger;
		public readonly StateMachine<State, Trigger>.TriggerWithParameters<Quest> FinishedQuestTrigger;
		/// <summary>
		/// Carries the tapped reward and its world position into
		/// QuestRunningShowProgressionRewardTooltip.
		/// </summary>
		public readonly StateMachine<State, Trigger>.TriggerWithParameters<AdventureClubsTlqProgressionReward, Vector3> ProgressionRewardTappedTrigger;
		public readonly StateMachine<State, Trigger>.TriggerWithParameters<AdventureClubsTlqProgressionReward> ProgressionRewardReachedTrigger;
		/// <summary>
		/// Carries the tapped world position into QuestRunningShowIsoTooltip.
		/// </summary>
		public readonly StateMachine<State, Trigger>.TriggerWithParameters<Vector3> ProgressBarIsoRewardTappedTrigger;

		#endregion

		#region fields

		private readonly AdventureClubsTLQView view;
		/// <summary>
		/// This field is private, so the Fire overloads below are the only way to fire triggers,
		/// and they respect wasDisposed.
		/// </summary>
		private readonly StateMachine<State, Trigger> statelessFsm;
		/// <summary>
		/// Set by Dispose. It only blocks firing; State, IsInState and CanFire keep answering
		/// afterwards.
		/// </summary>
		private bool wasDisposed;

		#endregion

		public AdventureClubsTLQStateMachine(AdventureClubsTLQView view, IContext context)
		{
			State initialState = State.Init;

			StateFactory = new AdventureClubsTLQStateFactory(view, this, context);
			statelessFsm = new StateMachine<State, Trigger>
			(
				initialState
			);
			this.view = view;

			// These handles must exist before the Configure calls below, because OnEntryFrom in
			// the substate setup refers to these fields.
			ClaimTaskTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqTask, AdventureClubsTLQTaskView>(Trigger.ClaimTask);
			QuestRunningTrigger = statelessFsm.SetTriggerParameters<Quest>(Trigger.QuestRunning);
			FinishedQuestTrigger = statelessFsm.SetTriggerParameters<Quest>(Trigger.FinishedQuest);
			ProgressionRewardTappedTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqProgressionReward, Vector3>(Trigger.ProgressionRewardTapped);
			ProgressionRewardReachedTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqProgressionReward>(Trigger.ProgressionRewardReached);
			ProgressBarIsoRewardTappedTrigger = statelessFsm.SetTriggerParameters<Vector3>(Trigger.IsoRewardTapped);

			// OnUnhandledTrigger replaces Stateless' default of throwing with a trace log. As a
			// result, a trigger that the current state does not permit is silently ignored.
			statelessFsm.OnTransitioned(HandleOnTransitioned);
			statelessFsm.ForEveryOnExit(ExitState);
			statelessFsm.OnUnhandledTrigger(HandleOnUnhandledTrigger);

			// Init
			statelessFsm.Configure(State.Init)
				.Permit(Trigger.InitComplete, State.Update)
				.OnEntry(t => EnterState(State.Init));

			// Update 
			statelessFsm.Configure(State.Update)
				.Permit(Trigger.PrequestShownFirstTime, State.PrequestHelp)
				.Permit(Trigger.PrequestShown, State.Prequest)
				.Permit(Trigger.FinishedQuestIsoRewardCollectable, State.QuestFinishedCollectReward)
				.Permit(Trigger.FinishedQuest, State.QuestFinishedShowingTimer)
				.Permit(Trigger.NewQuestAvailable, State.NewQuestAvailable)
				.Permit(Trigger.QuestRunningAndShowFirstTimeToday, State.QuestRewardPopup)
				.Permit(Trigger.ProgressionRewardReached, State.CollectProgressionReward)
				.Permit(Trigger.QuestRunning, State.QuestRunningIdle)
				.OnEntry(t => EnterState(State.Update));

			// The substates use SubstateOf. Entering PrequestHelp from Update therefore runs the
			// Prequest implementation's OnEntry first and then PrequestHelp's. Leaving both states
			// runs ExitState once for each of them.
			ConfigurePrequestState();
			ConfigurePrequestSubstates();
			ConfigureQuestRunningState();

			// NewQuestAvailable
			statelessFsm.Configure(State.NewQuestAvailable)
				.Permit(Trigger.FlowFinished, State.QuestRunningIdle)
				.OnEntry(t => EnterState(State.NewQuestAvailable));

			// QuestFinishedCollectReward
			statelessFsm.Configure(State.QuestFinishedCollectReward)
				.Ignore(Trigger.HelpRequested)
				.OnEntry(t => EnterState(State.QuestFinishedCollectReward));

			// QuestFinishedShowingTimer
			statelessFsm.Configure(State.QuestFinishedShowingTimer)
				.Permit(Trigger.NewQuestAvailable, State.NewQuestAvailable)
				.OnEntry(t => EnterState(State.QuestFinishedShowingTimer));

			// start initial state
			((ITLQState)StateFactory.GetImplementationForState(initialState)).OnEntry();
		}

		#region IDisposable implementation

		/// <summary>
		/// Only sets the flag. The Stateless machine and its hooks stay in place, but later Fire
		/// calls are dropped.
		/// </summary>
		public void Dispose()
		{
			wasDisposed = true;
		}

		#endregion

		/// <summary>
		/// From Prequest, HelpRequested opens the help substate and ClaimTask opens the claim
		/// substate.
		/// </summary>
		private void ConfigurePrequestState()
		{
			statelessFsm.Configure(State.Prequest)
				.Permit(Trigger.HelpRequested, State.PrequestHelp)
				.Permit(Trigger.ClaimTask, State.PrequestClaimTask)
				.OnEntry(t => EnterState(State.Prequest));
		}

		/// <summary>
		/// PrequestClaimTask's entry action is bound to ClaimTaskTrigger, so the state expects to
		/// be entered with a task and its view. RequestStateUpdate sends control back to Update,
		/// where the next trigger chooses the following state.
		/// </summary>
		private void ConfigurePrequestSubstates()
		{
			// Prequest.Help
			statelessFsm.Configure(State.PrequestHelp)
				.SubstateOf(State.Prequest)
				.Permit(Trigger.UserActionContinue, State.Prequest)
				.OnEntry(t => EnterState(State.PrequestHelp));

			// Prequest.ClaimTask
			statelessFsm.Configure(State.PrequestClaimTask)
				.SubstateOf(State.Prequest)
				.Permit(Trigger.RequestStateUpdate, State.Update)
				.OnEntryFrom(ClaimTaskTrigger, (task, taskView, fsm) => EnterState(task, taskView, State.PrequestClaimTask));
		}

		/// <summary>
		/// No trigger shown targets QuestRunning itself. Its OnEntry runs when one of its substates
		/// is entered from outside; for example, Update with QuestRunning enters QuestRunning and
		/// then QuestRunningIdle.
		/// </summary>
		private void ConfigureQuestRunningState()
		{
			statelessFsm.Configure(State.QuestRunning)
				.OnEntry(t => EnterState(State.QuestRunning));

			// QuestRunningIdle
			statelessFsm.Configure(State.QuestRunningIdle)
				.SubstateOf(State.QuestRunning)
				.Permit(Trigger.NewQuestAvailable, State.NewQuestAvailable)
				.Permit(Trigger.HelpRequested, State.QuestRunningHelp)
				.Permit(Trigger.IsoRewardTapped, State.QuestRunningShowIsoTooltip)
				.Permit(Trigger.ProgressionRewardTapped, State.QuestRunningShowProgressionRewardTooltip)
				.Permit(Trigger.ClaimTask, State.QuestRunningClaimTask)
				.OnEntry(t => EnterState(State.QuestRunningIdle));

			// QuestRunningHelp
			statelessFsm.Configure(State.QuestRunningHelp)
				.SubstateOf(State.QuestRunning)
				.Permit(Trigger.UserActionContinue, State.Update)
				.OnEntry(t => EnterState(State.QuestRunningHelp));

			// QuestRunningShowIsoTooltip
			statelessFsm.Configure(State.QuestRunningShowIsoTooltip)
				.SubstateOf(State.QuestRunning)
				.Permit(Trigger.UserActionContinue, State.Update)
				.OnEntryFrom(ProgressBarIsoRewardTappedTrigger, (Vector3 worldPosition) => EnterState(worldPosition, State.QuestRunningShowIsoTooltip));

			// QuestRunningShowProgressionRewardTooltip
			statelessFsm.Configure(State.QuestRunningShowProgressionRewardTooltip)
				.SubstateOf(State.QuestRunning)
				.Permit(Trigger.UserActionContinue, State.Update)
				.OnEntryFrom(ProgressionRewardTappedTrigger, (progressionReward, worldPosition) => EnterState(progressionReward, worldPosition, State.QuestRunningShowProgressionRewardTooltip));

			// QuestRunningClaimTask
			statelessFsm.Configure(State.QuestRunningClaimTask)
				.SubstateOf(State.QuestRunning)
				.PermitIf(Trigger.RequestStateUpdate, State.Update, IsNewQuestAvailable)
				.Permit(Trigger.FlowFinished, State.Update)
				.OnEntryFrom(ClaimTaskTrigger, (task, taskView) => EnterState(task, taskView, State.QuestRunningClaimTask));

			// Reached from Update through ProgressionRewardReachedTrigger, which carries the
			// reward. RequestStateUpdate returns to Update.
			statelessFsm.Configure(State.CollectProgressionReward)
				.SubstateOf(State.QuestRunning)
				.Permit(Trigger.RequestStateUpdate, State.Update)
				.OnEntryFrom(ProgressionRewardReachedTrigger, (reward) => EnterState(reward, State.CollectProgressionReward));
		}

		/// <summary>
		/// Guards RequestStateUpdate in QuestRunningClaimTask. When the service returns false, the
		/// trigger is unhandled, so it is only logged and the machine stays in the claim state.
		/// FlowFinished still leaves that state unconditionally.
		/// </summary>
		private bool IsNewQuestAvailable()
		{
			return tlqService.IsNewQuestAvailable();
		}

		/// <summary>
		/// Logs once per transition with source, destination and trigger.
		/// </summary>
		private void HandleOnTransitioned(StateMachine<State, Trigger>.Transition transition)
		{
			log.Trace($"Transitioning from {transition.Source} to {transition.Destination} because of trigger {transition.Trigger}");
		}

		private void HandleOnUnhandledTrigger(State state, Trigger trigger)
		{
			log.Trace($"Ignoring unhandled trigger {trigger} while in state {state}");
		}

		/// <summary>
		/// Runs for every state being exited. Leaving QuestRunningClaimTask for Update exits both
		/// that state and QuestRunning, so this method runs twice with the same transition. The
		/// view's hiding step runs before the state's own OnExit.
		/// </summary>
		private void ExitState(State state, StateMachine<State, Trigger>.Transition transition)
		{
			ITLQBaseState stateObj = StateFactory.GetImplementationForState(state);

			// Compares the whole transition, so every ExitState call for one transition gets the
			// same flag.
			bool isReentry = transition.Source == transition.Destination;

			// do some logging
			log.Trace($"Exiting state {state} (isReentry: {isReentry})");

			// hide views that were instantiated/configured by previous state
			if (view != null)
			{
				// Hides only the views for which this state was the last remaining user.
				view.HideAllViewsUsedByState(state);
			}

			// call the state's overridden OnExit() method
			stateObj.OnExit(isReentry);
		}

		/// <summary>
		/// The implementation must implement ITLQState. Otherwise the exception is thrown from
		/// inside the entry action and reaches whoever called Fire.
		/// </summary>
		private void EnterState(State state)
		{
			ITLQBaseState stateObj = StateFactory.GetImplementationForState(state);
			ITLQState stateObjAsITLQState = stateObj as ITLQState;

			log.Trace($"Entering state {state}");

			if (stateObjAsITLQState != null)
			{
				stateObjAsITLQState.OnEntry();
			}
			else
			{
				throw new Exception($"Implementation for state {state} does not implement ITLQState");
			}
		}

		/// <summary>
		/// T is inferred from the OnEntryFrom lambda, for example Vector3 for
		/// QuestRunningShowIsoTooltip. The implementation must therefore implement ITLQState of
		/// that type.
		/// </summary>
		private void EnterState<T>(T arg, State state)
		{
			ITLQBaseState stateObj = StateFactory.GetImplementationForState(state);
			ITLQState<T> stateObjAsITLQState = stateObj as ITLQState<T>;

			log.Trace($"Entering state {state} with {arg}");

			if (stateObjAsITLQState != null)
			{
				stateObjAsITLQState.OnEntry(arg);
			}
			else
			{
				throw new Exception($"Implementation for state {state} does not implement ITLQState<{arg.GetType()}>");
			}
		}

		/// <summary>
		/// Used for ClaimTask (task and task view) and ProgressionRewardTapped (reward and world
		/// position).
		/// </summary>
		private void EnterState<TArg0, TArg1>(TArg0 arg0, TArg1 arg1, State state)
		{
			ITLQBaseState stateObj = StateFactory.GetImplementationForState(state);
			ITLQState<TArg0, TArg1> stateObjAsITLQState = stateObj as ITLQState<TArg0, TArg1>;

			log.Trace($"Entering state {state} with {arg0} and {arg1}");

			if (stateObjAsITLQState != null)
			{
				stateObjAsITLQState.OnEntry(arg0, arg1);
			}
			else
			{
				throw new Exception($"Implementation for state {state} does not implement ITLQState<{arg0.GetType()},{arg1.GetType()}>");
			}
		}

		#region public API

		/// <summary>
		/// The current innermost state; for example QuestRunningIdle rather than QuestRunning.
		/// </summary>
		public State State
		{
			get
			{
				return statelessFsm.State;
			}
		}

		public IEnumerable<Trigger> PermittedTriggers
		{
			get
			{
				return statelessFsm.PermittedTriggers;
			}
		}

		/// <summary>
		/// Dropped after Dispose. If the current state does not permit the trigger, it goes to
		/// HandleOnUnhandledTrigger.
		/// </summary>
		public void Fire(Trigger trigger)
		{
			if (!wasDisposed)
			{
				statelessFsm.Fire(trigger);
			}
		}

		/// <summary>
		/// Pass one of the public trigger fields so the target state's OnEntryFrom receives arg0.
		/// </summary>
		public void Fire<TArg0>(StateMachine<State, Trigger>.TriggerWithParameters<TArg0> trigger, TArg0 arg0)
		{
			if (!wasDisposed)
			{
				statelessFsm.Fire(trigger, arg0);
			}
		}

		public void Fire<TArg0, TArg1>(StateMachine<State, Trigger>.TriggerWithParameters<TArg0, TArg1> trigger, TArg0 arg0, TArg1 arg1)
		{
			if (!wasDisposed)
			{
				statelessFsm.Fire(trigger, arg0, arg1);
			}
		}

		public void Fire<TArg0, TArg1, TArg2>(StateMachine<State, Trigger>.TriggerWithParameters<TArg0, TArg1, TArg2> trigger, TArg0 arg0, TArg1 arg1, TArg2 arg2)
		{
			if (!wasDisposed)
			{
				statelessFsm.Fire(trigger, arg0, arg1, arg2);
			}
		}

		/// <summary>
		/// Stateless also returns true for superstates, so while in QuestRunningIdle,
		/// IsInState(QuestRunning) is true.
		/// </summary>
		public bool IsInState(State state)
		{
			return statelessFsm.IsInState(state);
		}

		/// <summary>
		/// Evaluates guards as well. RequestStateUpdate in QuestRunningClaimTask depends on
		/// tlqService.IsNewQuestAvailable.
		/// </summary>
		public bool CanFire(Trigger trigger)
		{
			return statelessFsm.CanFire(trigger);
		}

		#endregion
	}
}
