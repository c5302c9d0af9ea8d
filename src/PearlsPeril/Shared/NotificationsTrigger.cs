/*
 * Schedules the game's set of local notifications when triggered and then reports completion.
 */
using Alsanor.TriggerManager;
using PearlsPeril.GameStateServices;
using PearlsPeril.BoosterTokens;

namespace PearlsPeril.Shared
{
    public class NotificationsTrigger : APendingTrigger
    {
        [Alsanor.MinMVC.Inject] public SessionService SessionService;
        [Alsanor.MinMVC.Inject] public FacebookService FacebookService;
        [Alsanor.MinMVC.Inject] public INotificationService NotificationService;
        [Alsanor.MinMVC.Inject] public IGameStateService gameDataService;
        [Alsanor.MinMVC.Inject] public IBoosterTokenService boosterTokenService;

        public override bool IncreasesCount
        {
            get
            {
                return false;
            }
        }

        public override void Trigger()
        {
            ScheduleNotifications();
        }

        private void ScheduleNotifications()
        {
            // Which daily puzzle notifications are added depends on whether the active day in the
            // stored daily puzzle data is still playable.
            NotificationService.AddDailyPuzzleNotifications(DailyPuzzle.DailyPuzzleModel.ActiveDayPlayable(gameDataService.GameData.daily_puzzle));

            // Exactly one of three is added: the quit-after-tutorial one in a first session, else
            // one-day retention if FacebookService has user data, else the not-connected one. The
            // three- and seven-day ones below are added in every case.
            if (SessionService.IsFirstSession)
                NotificationService.AddQuitAfterTutorialNotification();
            else if (FacebookService.HasUserData)
                NotificationService.AddOneDayRetentionNotification();
            else
                NotificationService.AddNotConnectedToFacebookNotification();

            NotificationService.AddThreeDayRetentionNotification();
            NotificationService.AddSevenDayRetentionNotification();

            // While unlimited energy runs, its expiry notice is timed to TokenTimerFinishedAt;
            // otherwise an offer is scheduled instead.
            if (boosterTokenService.HasUnlimitedEnergyRunning)
            {
                NotificationService.AddUnlimitedEnergyExpiresNotification(boosterTokenService.TokenTimerFinishedAt);
            }
            else
            {
                NotificationService.AddUnlimitedEnergyOfferNotification();
            }

	    // Completion is dispatched synchronously, after every notification has been added.
	    CompletedSignal.Dispatch();
        }
    }
}
