/*
 * Declares local notifications: Init, Add methods for specific reminders (many take a fire time),
 * and methods to schedule or unschedule everything. AddLocalNotification accepts any
 * LocalNotificationVO, and inServerTime defaults to false.
 */
using System;
using PearlsPeril.Config;
using PearlsPeril.Island;

namespace PearlsPeril.Shared
{
    public interface INotificationService
    {
        void Init();
        void AddEnergyRefillNotification(DateTime fireAt);
        void AddOneDayRetentionNotification();
        void AddQuitAfterTutorialNotification();
        void AddNotConnectedToFacebookNotification();
        void AddThreeDayRetentionNotification();
        void AddSevenDayRetentionNotification();

        void AddAllContractsFinishedNotification(DateTime fireAt);
        void AddBuildingCompleteNotification(DateTime fireAt, IsoItem item);
        void AddUnlimitedEnergyExpiresNotification(DateTime unlimitedEnergyEndDate);
        void AddUnlimitedEnergyOfferNotification();
        void AddDailyPuzzleNotifications(bool todayPlayable);
        /// <summary>
        /// Takes a whole number of hours rather than the DateTime most other Add methods take.
        /// </summary>
        void AddCollectionItemDeliveryNotification(string collectionId, int hoursToDeliver);
        void AddTournamentStartNotification(DateTime tournamentStartTime, string sceneId);
        void AddTournamentEndNotification(DateTime tournamentEndTime);

        /// <summary>
        /// Both event methods take an EventConfigEntry, one for the active event and one for the
        /// upcoming event.
        /// </summary>
        void AddActiveEventNotifications(EventConfigEntry activeEventConfig);
        void AddUpcomingEventNotifications(EventConfigEntry upcomingEventConfig);

        void AddTestNotification();
        
        void AddLocalNotification(LocalNotificationVO notification, bool inServerTime = false);
        
        void ScheduleNotifications();
        void UnscheduleAllLocalNotifications();
        
        string DebugOutput();
    }
}
