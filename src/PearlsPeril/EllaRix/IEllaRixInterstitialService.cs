using System;

namespace PearlsPeril.EllaRix
{
    public interface IEllaRixInterstitialService
    {
        /// <summary>
        /// Raised when the interstitial closes and the game gets control back.
        /// </summary>
        event Action OnReturnControl;
        /// <summary>
        /// Carries the new IsClickable value.
        /// </summary>
        event Action<bool> OnClickableStateChange;
        // This periodic interstitial is dismissed (no loaded ad or some error) and shouldn't be shown
        bool IsDismissed { get; }
        bool IsClickable { get; set; }

        /// <summary>
        /// Request first, then show once it has loaded; if IsDismissed is true, nothing should be
        /// shown.
        /// </summary>
        void RequestInterstitial();
        void ShowInterstitial();
    }
}
