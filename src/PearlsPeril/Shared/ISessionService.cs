/*
 * Declares per-session state: ids, launch source, first-session and install-age info, prestige at
 * session start, and string flags that are set and queried by name. DidBuyTargetedOffer and
 * OverrideNecessaryRestart are writable.
 */
using PearlsPeril.Tracking;

namespace PearlsPeril.Shared
{
    public interface ISessionService
    {
        bool DidBuyTargetedOffer { get; set; }
        bool IsFirstSession { get; }
        
        int DaysSinceInstall { get; }

        string SessionId { get; set; }
        string DeviceUId { get; set; }

        bool OverrideNecessaryRestart { get; set; }

        AppLaunchSource SessionLaunchSource { get; set; }

        int PrestigeOnSessionStart { get; }

        void SetSessionFlag(string flag);
        
        bool HasSessionFlag(string flag);
    }
}
