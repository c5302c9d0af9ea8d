using MinMVC;
using PearlsPeril.Environment;
using PearlsPeril.Magic8Ball;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Runs the Magic 8 Ball backend init as a trigger step, so predictions get fetched again for
    /// each new session.
    /// </summary>
    public class InitializeMagic8BallTrigger : ATrigger
    {
        [Inject]
        public PearlsPeril.GameStateServices.IGameStateService gameStateService;

        [Inject]
        public IMagic8BallBackendService magic8BallBackendService;

        [Inject]
        public PearlsPeril.Shared.SessionService sessionService;

        [Inject]
        public IEnvironment environmentModel;

        /// <summary>
        /// The trigger is not counted toward the trigger manager's count.
        /// </summary>
        public override bool IncreasesCount
        {
            get
            {
                return false;
            }
        }

        public override bool IsPending
        {
            // We need the new user id to init magic 8 ball, as it can be set and reset many times in the same session.
            // Because that's really hard to detect we make sure we run this trigger every time a new session happens
            // including when the client is coming back from the background
            get
            {
                // Skipped on CI configs, and skipped once the island has been seen this session.
                bool isPending = !sessionService.islandSeen && !environmentModel.Config.IsCI;

                return isPending;
            }
        }

        public override void Trigger()
        {
            magic8BallBackendService.Init();
            // Completes right after Init, without waiting for the backend to answer.
            CompletedSignal.Dispatch();
        }
    }
}
