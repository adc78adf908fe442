using PC.ContentLock;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// View model of the bottom-right toolbar's buttons, whose availability follows the content
    /// locks: the scavenge or explore notification, the tutorial lock and whether the districts
    /// view is shown.
    /// </summary>
    public class PCBottomRightToolbarViewModel : MVVMGenericDefaultViewModel<PCContentLockManager>
    {
        private bool _ExplorationScavengeNotificationIndicatorHidden;
        private bool _TutorialLock;

        [MVVMBiding]
        public bool ExplorationScavengeNotificationIndicatorHidden
        {
            get => _ExplorationScavengeNotificationIndicatorHidden;
            set
            {
                _ExplorationScavengeNotificationIndicatorHidden = value;
                NotifyPropertyChanged(nameof(ExplorationScavengeNotificationIndicatorHidden));
            }
        }

        [MVVMBiding]
        public bool TutorialLock
        {
            get => _TutorialLock;
            set
            {
                _TutorialLock = value;
                NotifyPropertyChanged(nameof(TutorialLock));
            }
        }

        [MVVMBiding] public bool IsClustersViewShown { get; private set; }

        [Inject]
        private void Initialize(PCContentLockManager contentLockManager)
        {
            Set(contentLockManager);
        }

        public void OnClustersViewShown(bool isShown)
        {
            IsClustersViewShown = isShown;
            NotifyPropertyChanged(nameof(IsClustersViewShown));
        }
    }
}
