/*
 * Keeps a building panel section in step with the construction or deconstruction command behind
 * the current structure. Refresh(structure), fed by MainView, swaps the tracked structure and
 * reads its content to pick the command and the cancel text. It then subscribes to the command's
 * events, which call back into the other Refresh overloads. Subscriptions are dropped when the
 * structure changes, the command finishes or the view hides, and a cancel click goes to MainView
 * with the chosen type.
 */
using System;
using PC.Extensions;
using PC.Logistics;
using Zenject;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
    [Serializable]
    public class FloatUnityEvent : UnityEvent<float> {}
    
    public class PCUIBuildingActivityConstructionView : PCUIView
    {
        public enum ECancelType
        {
            CancelConstruction,
            CancelDeconstruction
        }

        [SerializeField]
        private PCUIBuildingDetailsView MainView;

        [SerializeField]
        private PCUIBasicButton CancelButton;

        [SerializeField]
        public FloatUnityEvent EventProgressRefresh;

        private IConstructionProductionCycleProvider ConstructionCommand;
        /// <summary>
        /// True while this view holds subscriptions on ConstructionCommand; it stops a second Bind
        /// from adding the handlers twice.
        /// </summary>
        private bool RegisteredToEvents;
        private PCStructureInstance StructureInstance;
        private ECancelType CancelType;

        /// <summary>
        /// Called by Zenject after injection: hooks MainView and the cancel button, then starts the
        /// view hidden.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            if (MainView)
            {
                MainView.EventRefresh += Refresh;
            }

            CancelButton.Initialize();
            CancelButton.SimpleClickAction += CancelConstructionClick;

            Hide();
        }

        private void CheckStructureInstance(PCStructureInstance structureInstance)
        {
            // Unbinding runs before the field changes, while ConstructionCommand still points at
            // the old structure's command, so that command's events stop reaching this view.
            if (structureInstance != StructureInstance)
            {
                UnbindFromStructureInstance();
                StructureInstance = structureInstance;
            }
        }
        
        public void Refresh(PCStructureInstance structureInstance)
        {
            // With a MainView that is hidden nothing is updated; without a MainView the refresh
            // always proceeds.
            if (MainView && !MainView.IsShown) return;
            
            CheckStructureInstance(structureInstance);
            Refresh();
            BindToStructureInstance();
        }

        public void Refresh(IPCConstructionRequestsProvider _)
        {
            // Handler for EventConstructionRunned: drops the old subscriptions, re-reads the
            // content (it may now be a different command) and subscribes to whichever command is
            // current.
            UnbindFromStructureInstance();
            Refresh();
            BindToStructureInstance();
        }

        public void Refresh(PCLogisticRequestProvider _)
        {
            Refresh();
        }

        private void ConstructionFinished(IPCConstructionRequestsProvider _)
        {
            // The finished command is unsubscribed and the content re-read, but nothing is rebound
            // here, so a new command gets its handlers only on a later Refresh with a structure.
            UnbindFromStructureInstance();
            Refresh();
        }

        public void Refresh()
        {
            if (StructureInstance == null) return;

            if (StructureInstance.GetStructureContent() is PCConstructionProductionCycleCommand constructionCommand)
            {
                ConstructionCommand = constructionCommand;
                SetCancelButton(ECancelType.CancelConstruction);
            }
            else if (StructureInstance.GetStructureContent() is PCDeconstructionProductionCycleCommand deconstructionCommand)
            {
                ConstructionCommand = deconstructionCommand;
                SetCancelButton(ECancelType.CancelDeconstruction);
            }
            else
            {
                // Neither command type: with a null command Bind does nothing, and the cancel text
                // is left as it was.
                ConstructionCommand = null;
            }
        }

        private void SetCancelButton(ECancelType cancelType)
        {
            CancelType = cancelType;
            
            // A construction command with the upgrade flag reads cancel-downgrade when its cycle
            // is reverted, else cancel-upgrade. Without the flag, a reverted cycle reads
            // cancel-deconstruction, else cancel-construction. A deconstruction command always
            // reads cancel-deconstruction.
            switch (CancelType)
            {
                case ECancelType.CancelConstruction:
                    if (ConstructionCommand.IsUpgradeCommand)
                    {
                        if(ConstructionCommand.GetProductionCycle().IsReverted)
                            CancelButton.SetText(LocalizationStaticKeys.BUILDINGPANEL_Building_CancelDowngrade_Button.GetTranslationFromId());
                        else
                            CancelButton.SetText(LocalizationStaticKeys.BUILDINGPANEL_Building_CancelUpgrade_Button.GetTranslationFromId());
                        break;
                    }

                    if (ConstructionCommand.GetProductionCycle().IsReverted)
                        CancelButton.SetText(LocalizationStaticKeys.BUILDINGPANEL_Building_CancelDeconstruction_Button.GetTranslationFromId());
                    else
                        CancelButton.SetText(LocalizationStaticKeys.BUILDINGPANEL_Building_CancelConstruction_Button.GetTranslationFromId());
                    break;
                case ECancelType.CancelDeconstruction:
                    CancelButton.SetText(LocalizationStaticKeys.BUILDINGPANEL_Building_CancelDeconstruction_Button.GetTranslationFromId());
                    break;
            }
        }
        
        private void CancelConstructionClick()
        {
            // Without a MainView the click does nothing; MainView carries out the cancel using the
            // type picked in SetCancelButton.
            if (MainView)
            {
                MainView.CancelButtonClick(CancelType);
            }
        }

        private void BindToStructureInstance()
        {
            if (RegisteredToEvents || ConstructionCommand == null) return;

            RegisteredToEvents = true;

            ConstructionCommand.EventConstructionRunned += Refresh;
            ConstructionCommand.EventConstructionFinished += ConstructionFinished;
            ConstructionCommand.ConstructionRequestProvider.EventNonSerializedStateChanged += Refresh;
        }

        private void UnbindFromStructureInstance()
        {
            // The flag is cleared even when there is no command, so a later Bind is never blocked.
            RegisteredToEvents = false;

            if (ConstructionCommand == null) return;

            ConstructionCommand.EventConstructionRunned -= Refresh;
            ConstructionCommand.EventConstructionFinished -= ConstructionFinished;
            ConstructionCommand.ConstructionRequestProvider.EventNonSerializedStateChanged -= Refresh;
        }

        public override void Hide()
        {
            // Unsubscribing on hide keeps command events from refreshing a panel that is not
            // visible.
            base.Hide();
            UnbindFromStructureInstance();
        }
    }
}
