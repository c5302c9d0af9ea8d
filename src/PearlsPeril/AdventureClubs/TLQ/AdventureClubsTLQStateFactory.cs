/*
 * Creates and caches one state object per TLQ State value for the state machine. The first request
 * for a state builds the matching subclass, initializes it with the machine, view and state, and
 * then injects it through the context. Later requests return the same instance, so a state keeps
 * its fields between visits. Dispose empties the cache, so any later request builds fresh
 * instances.
 */
using System;
using System.Collections.Generic;
using Alsanor.MinMVC;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.TLQ;

namespace PearlsPeril.AdventureClubs.TLQ
{
    public class AdventureClubsTLQStateFactory : IDisposable
    {
        private AdventureClubsTLQStateMachine adventureClubsStateMachine;
        private AdventureClubsTLQView view;
        private Dictionary<State, ATLQBaseState> stateInstances = new Dictionary<State, ATLQBaseState>();
        private IContext context;

        public AdventureClubsTLQStateFactory(AdventureClubsTLQView view,
            AdventureClubsTLQStateMachine adventureClubsStateMachine, IContext context)
        {
            this.view = view;
            this.adventureClubsStateMachine = adventureClubsStateMachine;
            this.context = context;
        }

        /// <summary>
        /// For example, two calls with State.Prequest return the same object, and only the first
        /// call runs Init and Inject. Because Init runs before Inject, an Init override cannot use
        /// the injected services.
        /// </summary>
        public ITLQBaseState GetImplementationForState(State state)
        {
            if (!stateInstances.ContainsKey(state))
            {
                stateInstances[state] = CreateImplementationForState(state);
                stateInstances[state].Init(adventureClubsStateMachine, view, state);
                context.Inject(stateInstances[state]);
            }

            return stateInstances[state];
        }

        /// <summary>
        /// Maps each listed State to a new, uninitialized instance; a value with no case here
        /// throws instead of returning null.
        /// </summary>
        private ATLQBaseState CreateImplementationForState(State state)
        {
            switch (state)
            {
                case State.Init:
                    return new AdventureClubsTLQInitState();
                case State.Update:
                    return new AdventureClubsTLQUpdateState();
                case State.NewQuestAvailable:
                    return new AdventureClubsTLQQuestAvailableState();
                case State.QuestRunning:
                    return new AdventureClubsTLQQuestRunningState();
                case State.QuestRunningIdle:
                    return new AdventureClubsTLQQuestRunningIdleState();
                case State.Prequest:
                    return new AdventureClubsTLQPrequestState();
                case State.PrequestHelp:
                    return new AdventureClubsTLQPrequestHelpState();
                case State.PrequestClaimTask:
                    return new ADventureClubsTLQPrequestClaimTaskState();
                case State.QuestRunningShowIsoTooltip:
                    return new AdventureClubsTLQQuestRunningShowIsoTooltipState();
                case State.QuestRunningHelp:
                    return new AdventureClubsTLQQuestRunningHelpState();
                case State.QuestRunningShowProgressionRewardTooltip:
                    return new AdventureClubsTLQQuestRunningShowProgressionRewardTooltipState();
                case State.QuestRunningClaimTask:
                    return new AdventureClubsTLQQuestRunningClaimTaskState();
                case State.QuestFinishedCollectReward:
                    return new AdventureClubsTLQQuestFinishedCollectRewardState();
                case State.CollectProgressionReward:
                    return new AdventureClubsTLQCollectProgressionRewardState();
                case State.QuestFinishedShowingTimer:
                    return new AdventureClubsTLQQuestFinishedShowingTimerState();
                default:
                    throw (new Exception("No implementation known for TLQ state " + state));
            }
        }

        /// <summary>
        /// Only drops the cached references; the state objects themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            stateInstances.Clear();
        }
    }
}
