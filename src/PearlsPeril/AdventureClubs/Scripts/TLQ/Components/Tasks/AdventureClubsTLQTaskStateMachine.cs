/*
 * Drives one task widget through a Stateless machine. The states are init, prequest, normal, claim
 * and wait. The machine's states and triggers come from enums, and a state factory maps each state
 * value to a state object. The Stateless entry and exit hooks forward to those objects: entry
 * passes along the task carried by a parameterised trigger, and exit passes a reentry flag.
 * Callers move the widget only through the Fire overloads and the public trigger objects. Fire a
 * trigger a state does not permit and Stateless throws, as it does by default.
 */
using System;
using System.Collections.Generic;
using Stateless;
using PearlsPeril.Shared;
using PearlsPeril.AdventureClubs;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.Backend;
using State = PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.State;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public class AdventureClubsTLQTaskStateMachine
	{
		/// <summary>
		/// The machine is constructed in this state, and StartFSM enters it by hand.
		/// </summary>
		private const State initialState = State.TaskInit;

		private readonly AdventureClubsTLQTaskView tasksView;
		public StateMachine<State, AdventureClubsTaskTrigger> statelessFsm;
		public AdventureClubsTLQTaskStateFactory stateFactory;

		/// <summary>
		/// Parameterised trigger objects that carry the task into the entry handler. Each one wraps
		/// the trigger enum value bound to it in ConfigureTriggers.
		/// </summary>
		public StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<AdventureClubsTlqTask> ShowTaskTrigger;
		public StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<AdventureClubsTlqTask> ShowPrequestTaskTrigger;
		public StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<AdventureClubsTlqTask> ShowNormalTaskTrigger;
		public StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<AdventureClubsTlqTask> ShowClaimTaskTrigger;
		public StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<AdventureClubsTlqTask> ShowWaitTaskTrigger;

		/// <summary>
		/// The order of these calls matters. ConfigureFSM creates the Stateless machine that
		/// ConfigureTriggers registers on, and the trigger objects must exist before
		/// ConfigureStates hands them to OnEntryFrom.
		/// </summary>
		public AdventureClubsTLQTaskStateMachine(AdventureClubsTLQTaskView view, Alsanor.MinMVC.IContext context)
		{
			tasksView = view;

			ConfigureFSM(context);
			ConfigureTriggers();
			ConfigureStates();

			StartFSM();
		}

		private void ConfigureTriggers()
		{
			ShowTaskTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqTask>(AdventureClubsTaskTrigger.InitTask);
			ShowPrequestTaskTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqTask>(AdventureClubsTaskTrigger.ShowTaskPrequest);
			ShowNormalTaskTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqTask>(AdventureClubsTaskTrigger.ShowTaskNormal);
			ShowClaimTaskTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqTask>(AdventureClubsTaskTrigger.ShowTaskClaim);
			ShowWaitTaskTrigger = statelessFsm.SetTriggerParameters<AdventureClubsTlqTask>(AdventureClubsTaskTrigger.ShowTaskWait);
		}

		private void ConfigureFSM(Alsanor.MinMVC.IContext context)
		{
			// The factory receives this machine and the context, so it can hand state objects both
			// the machine and the view.
			stateFactory = new AdventureClubsTLQTaskStateFactory(tasksView, this, context);
			statelessFsm = new StateMachine<State, AdventureClubsTaskTrigger>(initialState);
		}

		private void ConfigureStates()
		{
			statelessFsm.OnTransitioned(HandleOnTransitioned);
			// Every exit from any state goes through ExitState, so each state object's OnExit runs
			// without being configured per state.
			statelessFsm.ForEveryOnExit(ExitState);

			// TaskInit is the only state that permits reentry. Firing InitTask with a task while
			// already here runs OnExit with isReentry true, then the entry handler again. From
			// here the flow can branch to prequest or normal.
			statelessFsm.Configure(State.TaskInit)
						.OnEntryFrom(ShowTaskTrigger, (task, t) => EnterState(task, State.TaskInit), "entering TaskInit with ShowTaskTrigger")
						.PermitReentry(AdventureClubsTaskTrigger.InitTask)
						.Permit(AdventureClubsTaskTrigger.ShowTaskPrequest, State.TaskPrequest)
						.Permit(AdventureClubsTaskTrigger.ShowTaskNormal, State.TaskNormal);
						
			// A prequest task can only go back to init.
			statelessFsm.Configure(State.TaskPrequest)
						.OnEntryFrom(ShowPrequestTaskTrigger, (task, t) => EnterState(task, State.TaskPrequest), "entering TaskPrequest with ShowPrequestTaskTrigger")
						.Permit(AdventureClubsTaskTrigger.InitTask, State.TaskInit);

			// TaskNormal is the one state that leads to wait or claim. Like all the other states,
			// it can also return to init.
			statelessFsm.Configure(State.TaskNormal)
						.OnEntryFrom(ShowNormalTaskTrigger, (task, t) => EnterState(task, State.TaskNormal), "entering TaskNormal with ShowNormalTaskTrigger")
						.Permit(AdventureClubsTaskTrigger.ShowTaskWait, State.TaskWait)
						.Permit(AdventureClubsTaskTrigger.ShowTaskClaim, State.TaskClaim)
						.Permit(AdventureClubsTaskTrigger.InitTask, State.TaskInit);

			statelessFsm.Configure(State.TaskClaim)
						.OnEntryFrom(ShowClaimTaskTrigger, (task, t) => EnterState(task, State.TaskClaim), "entering TaskClaim with ShowClaimTaskTrigger")
						.Permit(AdventureClubsTaskTrigger.InitTask, State.TaskInit);

			statelessFsm.Configure(State.TaskWait)
						.OnEntryFrom(ShowWaitTaskTrigger, (task, t) => EnterState(task, State.TaskWait), "entering TaskWait with ShowWaitTaskTrigger")
						.Permit(AdventureClubsTaskTrigger.InitTask, State.TaskInit);
		}

		/// <summary>
		/// Stateless runs no entry action for the state the machine is built in, so the initial
		/// state's parameterless OnEntry is called here instead. The cast throws if that state
		/// object does not implement ITLQState.
		/// </summary>
		private void StartFSM()
		{
			((ITLQState)stateFactory.GetImplementationForState(initialState)).OnEntry();
		}

		private void HandleOnTransitioned(StateMachine<State, AdventureClubsTaskTrigger>.Transition transition)
		{
		}

		private void ExitState(State state, StateMachine<State, AdventureClubsTaskTrigger>.Transition transition)
		{
			ITLQBaseState implementation = stateFactory.GetImplementationForState(state);
			// The flag is true only for a transition from TaskInit back to TaskInit, the one
			// reentry configured.
			var isReentry = transition.Source == transition.Destination;
			implementation.OnExit(isReentry);
		}

		private void EnterState(State state)
		{
			ITLQBaseState implementation = stateFactory.GetImplementationForState(state);
			
			if (implementation is ITLQState tlqState)
			{
				tlqState.OnEntry();
			}
			else
			{
				throw new Exception($"Implementation for state {state} does not implement ITLQState");
			}
		}

		/// <summary>
		/// Used by every OnEntryFrom lambda. The task argument reaches the state object only when
		/// that object implements ITLQState for the argument's type; otherwise this throws, which
		/// stops a mismatched state object from running silently.
		/// </summary>
		private void EnterState<T>(T arg, State state)
		{
			ITLQBaseState implementation = stateFactory.GetImplementationForState(state);

			if (implementation is ITLQState<T> tlqState)
			{
				tlqState.OnEntry(arg);
			}
			else
			{
				throw new Exception($"Implementation for state {state} does not implement ITLQState<{arg.GetType()}>");
			}
		}

        /// <summary>
        /// These overloads expose the Stateless firing API so that callers never touch statelessFsm
        /// to move the widget.
        /// </summary>
        public void Fire(AdventureClubsTaskTrigger trigger) => statelessFsm.Fire(trigger);
		public void Fire<TArg0>(StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<TArg0> trigger, TArg0 arg0) => statelessFsm.Fire(trigger, arg0);
		public void Fire<TArg0, TArg1>(StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<TArg0, TArg1> trigger, TArg0 arg0, TArg1 arg1) => statelessFsm.Fire(trigger, arg0, arg1);
		public void Fire<TArg0, TArg1, TArg2>(StateMachine<State, AdventureClubsTaskTrigger>.TriggerWithParameters<TArg0, TArg1, TArg2> trigger, TArg0 arg0, TArg1 arg1, TArg2 arg2) => statelessFsm.Fire(trigger, arg0, arg1, arg2);

		public bool IsInState(State state) => statelessFsm.IsInState(state);
		public bool CanFire(AdventureClubsTaskTrigger trigger) => statelessFsm.CanFire(trigger);

		/// <summary>
		/// Current state as Stateless reports it. It changes as soon as a transition's entry
		/// actions run.
		/// </summary>
		public State State => statelessFsm.State;
		public IEnumerable<AdventureClubsTaskTrigger> PermittedTriggers => statelessFsm.PermittedTriggers;
    }
}
