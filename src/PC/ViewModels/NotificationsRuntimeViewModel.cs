/*
 * Mirrors the notification manager's list as log models for binding. Set moves the added and
 * removed subscriptions from the old manager to the new one and then rebuilds. Every subscribed
 * change, whatever the notification, triggers a full rebuild, and OnDestroy drops the
 * subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Notifications;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the notifications shown while playing: one log model per entry of the
    /// notification manager, kept in step with it. Each change gives a new list, so a view
    /// assigned the list rebuilds its stack.
    /// </summary>
    public class NotificationsRuntimeViewModel : MVVMGenericDefaultViewModel<PCNotificationManager>
    {
        /// <summary>
        /// This cache lets a notification keep the same log model across rebuilds; only entries
        /// still in the manager stay in it.
        /// </summary>
        private readonly Dictionary<PCNotificationManager.Notification, NotificationsLogModel> LogModels = new Dictionary<PCNotificationManager.Notification, NotificationsLogModel>();

        [MVVMBiding] public List<NotificationsLogModel> ActiveNotificationLogs { get; private set; } = new List<NotificationsLogModel>();

        public override void Set(PCNotificationManager model)
        {
            if (Model != null)
            {
                Model.EventNotificationAdded -= OnNotificationsChanged;
                Model.EventNotificationRemoved -= OnNotificationsChanged;
            }
            if (model != null)
            {
                model.EventNotificationAdded += OnNotificationsChanged;
                model.EventNotificationRemoved += OnNotificationsChanged;
            }
            base.Set(model);
            // Rebuilt even for a null model, which empties the logs.
            RebuildLogs();
        }

        private void OnNotificationsChanged(PCNotificationManager.Notification notification)
        {
            RebuildLogs();
        }

        private void RebuildLogs()
        {
            var notifications = Model != null ? Model.Notifications : new List<PCNotificationManager.Notification>();
            // Stale keys are copied out with ToList first, since removing from the dictionary
            // while enumerating its keys would throw.
            foreach (var gone in LogModels.Keys.Where(n => !notifications.Contains(n)).ToList())
            {
                LogModels.Remove(gone);
            }
            foreach (var notification in notifications.Where(n => !LogModels.ContainsKey(n)))
            {
                LogModels[notification] = new NotificationsLogModel(notification);
            }
            // The list follows the manager's order and is a new instance each time, then announced
            // by property name.
            ActiveNotificationLogs = notifications.Select(n => LogModels[n]).ToList();
            NotifyPropertyChanged(nameof(ActiveNotificationLogs));
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventNotificationAdded -= OnNotificationsChanged;
                Model.EventNotificationRemoved -= OnNotificationsChanged;
            }
        }
    }
}
