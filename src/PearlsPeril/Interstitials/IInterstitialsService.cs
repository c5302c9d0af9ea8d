/*
 * Declares interstitial ad handling: setup from StartResponseData, request and show calls, checks
 * for whether to show one and whether one is loaded, and a settable eligibility flag.
 */
namespace PearlsPeril.Interstitials
{
    using GameState;

    public interface IInterstitialsService
    {
        void Init(StartResponseData startResponseData);

        void Request();

        void Show();

        bool ShouldShowInterstitials();

        bool IsInterstitialLoaded();

        bool EligibleForInterstitial { get; set; }
    }
}
