/*
 * Requests the interstitial when every display condition holds. IsPending combines the feature
 * flag, the Flyin config for the current platform and game progress: last unlocked chapter at
 * least 2, energy below 2, at least 2 island visits, and no dismissal since the interstitial
 * service last ran Cleanup. Trigger only starts the request and signals completion at once,
 * without waiting for the ad to load.
 */
using PearlsPeril.Shared;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using Alsanor.TriggerManager;
using PearlsPeril.Environment;
using Alsanor.MinMVC;

namespace PearlsPeril.EllaRix
{
	public class EllaRixTrigger : ATrigger
	{
		[Inject]
		public IFeaturesService featuresService;

		[Inject]
		public SessionService session;

		[Inject]
		public ISceneService scenes;

		[Inject]
		public EnergyManager energy;

		[Inject]
		public IConfigService configs;

        [Inject]
        public IEllaRixInterstitialService ellaRix;

        [Inject]
        public IEnvironment environmentModel;

		public override bool IsFinal {
			get {
				return true;
			}
		}

		public override bool IsPending {
			get
            {
                // The && chain stops at the first false condition, so the config is only read when
                // the feature flag is on.
                return IsFeatureEnabled()
                    && ConfigAllowDisplay()
                    && scenes.LastUnlockedChapterNumber >= 2
                    && energy.CurrentEnergy < 2
                    && session.IslandVisits >= 2
                    && !ellaRix.IsDismissed;
            }
		}

        private bool IsFeatureEnabled()
        {
            return featuresService.IsFeatureEnabled(FeatureType.ELLARIX);
        }

        private bool ConfigAllowDisplay()
        {
            var ellaRixConfig = configs.Get<EllaRixConfig>();
            return ellaRixConfig.ShouldShowEllaRix(EllaRixConfig.EntryPoint.Flyin, environmentModel.Config.platform);
        }

        public override void Trigger()
        {
            ellaRix.RequestInterstitial();
            CompletedSignal.Dispatch();
        }
    }
}
