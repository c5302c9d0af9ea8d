using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.Signals;
using DG.Tweening;
using PearlsPeril.Logging;

namespace PearlsPeril.Interstitials {
	/// <summary>
	/// No-op service that reports no ad loaded and never wants to show one, so triggers that depend
	/// on it stay idle.
	/// </summary>
	public class NullInterstitialService : IInterstitialsService{

		public NullInterstitialService()
		{
			
		}
		public void Init(StartResponseData startResponseData)
		{
			
		}

		public void Request()
		{
			
		}

		public void Show()
		{
			
		}
		
		public bool ShouldShowInterstitials()
		{
			return false;
		}

		public bool IsInterstitialLoaded()
		{
			return false;
		}

		public bool EligibleForInterstitial { get; set; }
	}
}
