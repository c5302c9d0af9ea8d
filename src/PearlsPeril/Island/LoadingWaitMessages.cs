/*
 * Two concrete message sources. Wait messages use a fixed key pattern, while hint messages pick
 * their pattern in Init, before the base class loads texts, depending on whether the hints feature
 * is enabled.
 */
namespace PearlsPeril.Island
{
    public class LoadingWaitMessages : LoadingMessages
    {
        private const string PATTERN = "^loading_tips\\.wait_messages";
        
        public LoadingWaitMessages() : base(PATTERN)
        {
        }

    }

    public class LoadingHintMessages : LoadingMessages
    {
        private const string PATTERN = "^loading_tips\\.\\d+";
        private const string AUTO_HINT_PATTERN = "^loading_((hints|tips)\\.auto_hint_toggle|tips\\.\\d+)";

        [Alsanor.MinMVC.Inject]
        public GameScenes.IHintsService hintsService;

        public override void Init()
        {
            // Must be assigned before base.Init, which reads pattern. With the feature on,
            // auto-hint toggle keys are matched as well as the numbered tips.
            pattern = hintsService.IsFeatureEnabled ? AUTO_HINT_PATTERN : PATTERN;
            base.Init();
        }
    }
}
