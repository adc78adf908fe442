using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the tribes window: the tribe it is about, the content it shows and the tribe
    /// picked for comparison.
    /// </summary>
    public class PCTribeRelationsViewModel : MVVMGenericDefaultViewModel<PCCitizenTribe>
    {
        private WindowState _WindowState;

        public PCCitizenTribe TribeModel => Model;

        public WindowState WindowState
        {
            get => _WindowState;
            set
            {
                _WindowState = value;
                Refresh();
            }
        }

        public bool TribeInfoWindowEnabled => WindowState == WindowState.TRIBE_INFO;

        public bool TribeRelationsWindowEnabled => WindowState == WindowState.RELATIONS;

        public bool ChangeLeaderWindowEnabled => WindowState == WindowState.LEADERCHANGE;

        /// <summary>
        /// The other tribe whose relation with <see cref="TribeModel"/> is shown in detail, or null.
        /// </summary>
        public PCCitizenTribe TribeSelectedForInfo { get; set; }
    }
}
