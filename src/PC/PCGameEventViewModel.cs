using System;
using System.Collections.Generic;
using PC.GameEvents;
using VM.MVVM;
using Zenject;

namespace PC
{
    /// <summary>
    /// View model of the game event shown in the event window: set to each event as it opens to
    /// the player; its choices are shown through a collection binding.
    /// </summary>
    public class PCGameEventViewModel : MVVMGenericDefaultViewModel<PCGameEventInstance>
    {
        private PCGameEventsManager GameEventsManager;

        public PCGameEventInstance Event => Model;

        public bool IsUnlockElectricity => Model && Model.HubAsset.Data.IsUnlockElectricity;

        public bool IsNewClanEvent => Model && Model.HubAsset.Data.IsNewClanEvent;

        [MVVMBiding] public string Title => Model ? Model.HubAsset.Data.TitleKey.GetTranslationFromId() : string.Empty;

        [MVVMBiding] public IReadOnlyList<PCGameEventChoiceAsset> Choices => Model ? Model.HubAsset.ChoicesReadOnly : Array.Empty<PCGameEventChoiceAsset>();

        [Inject]
        private void Initialize(PCGameEventsManager gameEventsManager)
        {
            GameEventsManager = gameEventsManager;
            GameEventsManager.GetState().EventGameEventActivated += Set;
        }

        private void OnDestroy()
        {
            if (GameEventsManager)
            {
                GameEventsManager.GetState().EventGameEventActivated -= Set;
            }
        }
    }
}
