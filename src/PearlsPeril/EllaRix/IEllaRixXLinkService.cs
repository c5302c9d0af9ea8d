/*
 * Contract to request and show an interstitial, with events for returned control and clickability
 * changes.
 */
using System;

namespace PearlsPeril.EllaRix{
    public interface IEllaRixXLinkService {
        event Action OnReturnControl;
        event Action<bool> OnClickableStateChange; 

        bool IsDismissed { get; }
        bool IsClickable { get; set; }
        void RequestXLinkInterstitial();
        void ShowXLinkInterstitial();
    }
}
