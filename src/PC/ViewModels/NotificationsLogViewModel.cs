using UnityEngine.Events;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one notification in the stack; raises the events its animations play on.
    /// </summary>
    public class NotificationsLogViewModel : MVVMGenericDefaultViewModel<NotificationsLogModel>
    {
        [MVVMBiding] public string Text => Model != null ? Model.Notification.TextKey.GetTranslationFromId() : string.Empty;

        public UnityEvent EventBeginAppearAnimation = new UnityEvent();

        /// <summary>
        /// Moves the notification to the given y in the stack.
        /// </summary>
        public UnityEvent<float> EventSmoothPositionTransition = new UnityEvent<float>();

        public UnityEvent EventKillCurrentAnimation = new UnityEvent();

        /// <summary>
        /// Reads the same notification again.
        /// </summary>
        public void RefreshViewModel()
        {
            Set();
        }

        public void InvokeEventBeginAppearAnimation()
        {
            EventBeginAppearAnimation.Invoke();
        }

        public void InvokeEventSmoothPositionTransition(float targetY)
        {
            EventSmoothPositionTransition.Invoke(targetY);
        }

        public void InvokeEventKillCurrentAnimation()
        {
            EventKillCurrentAnimation.Invoke();
        }
    }
}
