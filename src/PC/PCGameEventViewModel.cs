using PC.GameEvents;
using VM.MVVM;

namespace PC
{
    /// <summary>
    /// View model of the game event shown in the event window.
    /// </summary>
    public class PCGameEventViewModel : MVVMGenericDefaultViewModel<PCGameEventInstance>
    {
        public PCGameEventInstance Event => Model;

        public bool IsUnlockElectricity => Model && Model.HubAsset.Data.IsUnlockElectricity;

        public bool IsNewClanEvent => Model && Model.HubAsset.Data.IsNewClanEvent;
    }
}
