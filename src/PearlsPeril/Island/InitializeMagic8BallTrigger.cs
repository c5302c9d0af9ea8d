using MinMVC;
using PearlsPeril.Environment;
using PearlsPeril.Magic8Ball;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Fetches the Magic 8 Ball predictions again as a trigger step, so they are renewed for
    /// each new session.
    /// </summary>
    public class InitializeMagic8BallTrigger : ATrigger
    {
        [Inject]
        public PearlsPeril.GameStateServices.IGameStateService gameStateService;

        [Inject]
        public RetrieveMagic8BallPrediction retrieveMagic8BallPrediction;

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
            retrieveMagic8BallPrediction.Execute<IBuyerSegmentationModel>(Magic8BallConsts.SPENDER_SEGMENTATION_NAME);
            retrieveMagic8BallPrediction.Execute<ITargetedOffersService>(Magic8BallConsts.TARGETED_OFFER_PREDICTION_NAME);
            // Completes right after starting the requests, without waiting for the backend to answer.
            CompletedSignal.Dispatch();
        }
    }
}
