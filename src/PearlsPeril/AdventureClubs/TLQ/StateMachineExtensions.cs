/*
 * Extension for Stateless machines that attaches one exit action to every state of an enum TState,
 * passing the state being left along with the transition. Each call adds another action per state.
 */
using System;
using Stateless;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public static class StateMachineExtensions
	{
		public static void ForEveryOnExit<TState, TTrigger>(this StateMachine<TState, TTrigger> fsm, Action<TState, StateMachine<TState, TTrigger>.Transition> exitAction)
		{
			foreach (TState state in Enum.GetValues(typeof(TState)))
			{
				fsm.Configure(state).OnExit(transition => exitAction(state, transition));
			}
		}
	}
}
