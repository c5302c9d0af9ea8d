/*
 * Sends one tracking event per session once prestige has risen by at least 100 since the session
 * started, using a session flag to avoid repeats.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Shared.Services.Tracking
{
    public class TrackPrestigeGainInSession
    {
        [Inject]
        public ISessionService sessionService;
            
        [Inject]
        public IAdjustService adjustService;
        
        private const string ALREADY_SENT_PRESTIGE_GAIN_CALL = "already_sent_100_prestige_gain_in_session_call";
        /// <summary>
        /// Example: with prestige 250 at session start, the event fires at 350 or more but not at
        /// 349. A drop in prestige never fires it.
        /// </summary>
        private const int REQUIRED_PRESTIGE_SESSION_DELTA = 100;
        
        public void Execute(int newPrestigeValue)
        {
            // Checked first, so the event is sent at most once per session.
            if (sessionService.HasSessionFlag(ALREADY_SENT_PRESTIGE_GAIN_CALL))
            {
                return;
            }

            if (ShouldTrackPrestigeGain(newPrestigeValue))
            {
                adjustService.Track(adjustService.AdjustAppConfig.gained100PestigeInOneSession);
                sessionService.SetSessionFlag(ALREADY_SENT_PRESTIGE_GAIN_CALL);
            }
        }

        private bool ShouldTrackPrestigeGain(int newPrestigeValue)
        {
            var prestigeSessionDelta = newPrestigeValue - sessionService.PrestigeOnSessionStart;
            var satisfiesRequiredPrestigeValue = prestigeSessionDelta >= REQUIRED_PRESTIGE_SESSION_DELTA;

            return satisfiesRequiredPrestigeValue;
        }
    }
}
