/*
 * Marks a final trigger as pending only when three things hold: the interstitials feature is on,
 * the service's policy allows an ad, and an ad is loaded. Triggering shows the ad and dispatches
 * completion at once, without waiting for the ad to close.
 */
using PearlsPeril.Interstitials;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;
using DG.Tweening;
using PearlsPeril.Logging;

namespace PearlsPeril.EllaRix {
	
	public class InterstitialTrigger : ATrigger {

		[Inject] public IFeaturesService featuresService;
		[Inject] public IInterstitialsService interstitialsService;
		[Inject] public Environment.IEnvironment environment;
		[Inject] public ILog log;
		
		public override bool IsFinal
		{
			get { return true; }
		}

		public override bool IsPending
		{
			get
			{
				bool should = IsFeatureEnabled() && interstitialsService.ShouldShowInterstitials() && interstitialsService.IsInterstitialLoaded();
				
				// In CI and staging configs, the three conditions are queried again and logged
				// separately to show which one kept the trigger idle.
				if (environment.Config.IsCI || environment.Config.IsStaging)
				{
					log.Info("InterstitialTrigger - Enable: " + IsFeatureEnabled() 
					                                          + " Should Show: " + interstitialsService.ShouldShowInterstitials()
					                                          + " Loaded: " + interstitialsService.IsInterstitialLoaded());
				}
				
				return should;
			}
		}

		private bool IsFeatureEnabled()
		{
			return featuresService.IsFeatureEnabled(FeatureType.INTERSTITIALS);
		}

		public override void Trigger()
		{
			interstitialsService.Show();
			
			CompletedSignal.Dispatch();
		}
	}
}
