/*
 * Base for TLQ state implementations: the factory calls Init with the state machine, view and
 * state this object handles, then injects the declared services. An injected service is not set
 * yet while Init runs. OnExit does nothing unless a subclass overrides it.
 */
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using PearlsPeril.AdventureClubs.Components;

namespace PearlsPeril.AdventureClubs.TLQ
{
    public abstract class ATLQBaseState : ITLQBaseState
    {
        [Inject] public IAdventureClubsTLQService tlqService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public ISceneManager sceneManager;

        public State CurrentState { get; private set; }

        protected AdventureClubsTLQStateMachine fsm;
        protected AdventureClubsTLQView view;

        public virtual void Init(AdventureClubsTLQStateMachine fsm, AdventureClubsTLQView view, State state)
        {
            this.fsm = fsm;
            this.view = view;
            this.CurrentState = state;
        }

        public virtual void OnExit(bool isReentry)
        {
        }
    }
}
