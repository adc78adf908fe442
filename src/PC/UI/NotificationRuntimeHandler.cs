/*
 * Hands the injected notification manager to the runtime notifications view model when Initialize
 * is called.
 */
using PC.Notifications;
using UnityEngine;
using VM.MVVM;
using Zenject;
using PC.ViewModels;

namespace PC.UI
{

    public class NotificationRuntimeHandler : MonoBehaviour
    {
        [Inject] PCNotificationManager LogManager;

        public NotificationsRuntimeViewModel RuntimeNotificationsViewModel;

        public void Initialize()
        {
            RuntimeNotificationsViewModel.Set(LogManager);
        }
    }
}
