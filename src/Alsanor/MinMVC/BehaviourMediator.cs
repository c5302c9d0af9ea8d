using MinMVC;

namespace Alsanor.MinMVC
{
    /// <summary>
    /// A base class for brain less mediators. Uses the common Mediator communication scheme but specialized for the usage with MonoBehaviour views.
    /// </summary>
    public abstract class BehaviourMediator<T> : Mediator<T> where T : class, IMediatedBehaviour
    {
		protected BehaviourMediator()
		{
		}

		protected override void Register()
		{
			// Base registration runs first. Then the view's enable and disable signals are routed
			// to the overridable hooks below.
			base.Register();
			RegisterSignal(mediated.OnEnabled, OnEnabled);
			RegisterSignal(mediated.OnDisabled, OnDisabled);
		}

        protected virtual void OnEnabled() { }
        protected virtual void OnDisabled() { }
    }
}
