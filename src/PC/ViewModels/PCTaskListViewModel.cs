using System;
using System.Collections.Generic;
using System.Linq;
using PC.Notifications;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the task list: the entries of the notification log, which of them the player
    /// has not seen yet, and an event when the list runs empty.
    /// </summary>
    public class PCTaskListViewModel : MVVMGenericDefaultViewModel<PCNotificationManager>
    {
        private readonly HashSet<PCNotificationManager.Notification> SeenNotifications = new HashSet<PCNotificationManager.Notification>();

        public event Action EventTaskListEmpty;

        /// <summary>
        /// The open tasks: one log model for each entry of the notification log.
        /// </summary>
        [MVVMBiding] public List<NotificationsLogModel> Tasks => Model != null ? Model.Notifications.Select(n => new NotificationsLogModel(n)).ToList() : new List<NotificationsLogModel>();

        [MVVMBiding] public int UnseenTasksCount => Model != null ? Model.Notifications.Count(n => !SeenNotifications.Contains(n)) : 0;

        public override void Set(PCNotificationManager model)
        {
            if (Model != null)
            {
                Model.EventNotificationAdded -= OnNotificationAdded;
                Model.EventNotificationRemoved -= OnNotificationRemoved;
            }
            if (model != null)
            {
                model.EventNotificationAdded += OnNotificationAdded;
                model.EventNotificationRemoved += OnNotificationRemoved;
            }
            base.Set(model);
        }

        public void SetAllElementAsSeenByPlayer()
        {
            if (Model == null)
            {
                return;
            }
            SeenNotifications.UnionWith(Model.Notifications);
            Refresh();
        }

        private void OnNotificationAdded(PCNotificationManager.Notification notification)
        {
            Refresh();
        }

        private void OnNotificationRemoved(PCNotificationManager.Notification notification)
        {
            SeenNotifications.Remove(notification);
            Refresh();
            if (Model.Notifications.Count == 0)
            {
                EventTaskListEmpty?.Invoke();
            }
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventNotificationAdded -= OnNotificationAdded;
                Model.EventNotificationRemoved -= OnNotificationRemoved;
            }
        }
    }
}
