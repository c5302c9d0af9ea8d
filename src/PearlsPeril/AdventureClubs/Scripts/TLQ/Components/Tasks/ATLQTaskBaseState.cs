/*
 * Base class for the task state objects. It keeps the task state machine, the task view and the
 * state value that each state's code works with, plus injected services.
 */
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.Localization;
using PearlsPeril.AdventureClubs.Scripts.TLQ;
using PearlsPeril.AdventureClubs.TLQ;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public class ATLQTaskBaseState : ITLQBaseState
	{
		[Inject] public IAdventureClubsTLQService tlqService;
		[Inject] public ILocalizationService localization;
		[Inject] public IWooroutineRunner wooroutineRunner;
		[Inject] public Alsanor.UnityFramework.ISceneManager sceneManager;

		protected AdventureClubsTLQTaskStateMachine fsm;
		protected AdventureClubsTLQTaskView view;
		protected State currentState;

		/// <summary>
		/// Stores the owning state machine, the shared task view and this object's state value.
		/// Subclasses use these when entered.
		/// </summary>
		public virtual void Init(AdventureClubsTLQTaskStateMachine fsm, AdventureClubsTLQTaskView view, State state)
		{
			this.fsm = fsm;
			this.view = view;
			this.currentState = state;
		}

		/// <summary>
		/// No-op by default. A subclass overrides it when it has to undo what its entry added.
		/// </summary>
		public virtual void OnExit(bool isReentry)
		{

		}
	}
}
