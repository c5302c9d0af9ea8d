/*
 * Declares an event tracker with init, named-event and purchase tracking, and its per-platform app
 * config.
 */
using PearlsPeril.Config;

namespace PearlsPeril.Shared
{
    public interface IAdjustService
    {
        void Init();
        void Track(string name);
        void TrackPurchase(double amount, string currencyCode);

        AdjustConfig.PlatformSpecificConfig AdjustAppConfig { get; }
    }
}
