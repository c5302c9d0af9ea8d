namespace Alsanor.Notifications
{
    /// <summary>
    /// This NotificationService is used if no plattform specific implementation is possible and no FallbackHandler is provided. 
    /// It is basically no-operating.
    /// </summary>
    public class NullNotificationService : INotificationService
    {
        public NullNotificationService()
        {
        }

        public void Schedule(NotificationSettings settings)
        {
            // Only logs the request. Nothing is scheduled, so cancel and clear calls have nothing
            // to act on.
            NotificationLogger.Log(LogLevel.Debug, string.Format("Should fire notification at {0} with body {1}", settings.FireDate, settings.Body));
        }
        public void CancelAll()
        {
        }
        public void ClearAll()
        {
        }
        public void Cancel(int id)
        {
        }
        /// <summary>
        /// Always reports no launch from a notification, with userInfo null.
        /// </summary>
        public bool CheckForLaunchFromNotification(out string userInfo)
        {
            userInfo = null;
            return false;
        }
    }
}
