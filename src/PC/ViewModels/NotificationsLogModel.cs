using PC.Notifications;

namespace PC.ViewModels
{
    /// <summary>
    /// One entry of the notification log as the notifications stack shows it.
    /// </summary>
    public class NotificationsLogModel
    {
        public PCNotificationManager.Notification Notification { get; }

        public NotificationsLogModel(PCNotificationManager.Notification notification)
        {
            Notification = notification;
        }
    }
}
