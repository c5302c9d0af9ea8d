/*
 * Builds and caches one task state object per State value for a single task view and its state
 * machine. A state is created on first request, initialised with the machine, the view and its
 * State, and then passed to the context for injection. Later requests return that same cached
 * object. Dispose empties the cache, so states asked for afterwards are built again.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.Backend;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
    public class AdventureClubsTLQTaskStateFactory
    {
        private readonly AdventureClubsTLQTaskView view;
        private readonly AdventureClubsTLQTaskStateMachine taskStateMachine;
        private readonly IContext context;

        private readonly Dictionary<State, ATLQTaskBaseState> stateInstances = new Dictionary<State, ATLQTaskBaseState>();
        
        public AdventureClubsTLQTaskStateFactory(AdventureClubsTLQTaskView view, AdventureClubsTLQTaskStateMachine taskStateMachine, IContext context)
        {
            this.view = view;
            this.taskStateMachine = taskStateMachine;
            this.context = context;
        }

        public ITLQBaseState GetImplementationForState(State state)
        {
            // If creation throws, the assignment never happens and nothing is cached for that
            // state.
            if (!stateInstances.ContainsKey(state))
            {
                stateInstances[state] = CreateImplementationForState(state);
                // Init comes before injection, so the state is injected only after it holds its
                // machine, view and State.
                stateInstances[state].Init(taskStateMachine, view, state);
                context.Inject(stateInstances[state]);
            }

            return stateInstances[state];
        }

        private ATLQTaskBaseState CreateImplementationForState(State state)
        {
            switch (state)
            {
                case State.TaskInit:
                    return new AdventureClubsTLQTaskInitState();
                case State.TaskPrequest:
                    return new AdventureClubsTLQTaskPrequestState();
                case State.TaskNormal:
                    return new AdventureClubsTLQTaskNormalState();
                case State.TaskClaim:
                    return new AdventureClubsTLQTaskClaimState();
                case State.TaskWait:
                    return new AdventureClubsTLQTaskWaitState();
                default:
                    // A State without a case here throws, and the exception reaches the caller of
                    // GetImplementationForState.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        public void Dispose()
        {
            stateInstances.Clear();
        }
    }
}
