/*
 * Base class for services. Each instance creates its own AwaitSignal for initialisation, and Reset
 * does nothing unless overridden.
 */
namespace Alsanor.UnityFramework
{
    public abstract class AService : IService
    {
        protected AService() {
            OnInitialisedSignal = new Alsanor.Signals.AwaitSignal();
        }

        public Alsanor.Signals.AwaitSignal OnInitialisedSignal {
            get;
            private set;
        }

        public virtual void Reset() {
        }
    }
}
