/*
 * Plays UnityEvents on a structure view that match the state of a building's transmission handler
 * module. BindToViewBase attaches to a structure view and primes the state, then follows the
 * structure's content changes. Each content change drops old listeners and, if the new content is
 * a building providing a transmission handler, subscribes to its state and workforce changes.
 * Every such change fires the event registered for the current status.
 */
using VM;
using PC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PC.Citizens;

namespace PC.WorldView
{
    public class PCWorldViewTransmissionHandler : MonoBehaviour, IVisibleObjectWithFunctionModule<PCBuildingFunctionModuleTransmissionHandler>, IVisibleObjectComponentFromPrefabInstance
    {
        /// <summary>
        /// One UnityEvent per transmission status; only the entry matching the module's current
        /// status is invoked.
        /// </summary>
        public SerializableDictionary<PCBuildingFunctionModuleTransmissionHandler.TransmissionStatus, UnityEvent> Events;

        private PCWorldViewStructure WorldViewStructure;

        private PCBuildingFunctionModuleTransmissionHandler TransmissionHandler;

        public void Initialize()
        {

        }

        /// <summary>
        /// Rebinding to the same view does nothing. A view that is not a PCWorldViewStructure
        /// clears the binding and logs an error. The content handler runs once before subscribing,
        /// so the current state applies at once.
        /// </summary>
        public void BindToViewBase(PCWorldViewBase viewBase)
        {
            if (viewBase is PCWorldViewStructure structure)
            {

                if (WorldViewStructure != viewBase)
                {
                    UnbindFromViewBase();

                    WorldViewStructure = structure;

                    OnContentChangedEvent(null, null);

                    WorldViewStructure.Structure.EventNonSerializedContentChanged += OnContentChangedEvent;

                }
            }
            else
            {
                UnbindFromViewBase();

                Debug.LogError(this + " BindToViewBase failed");
            }
        }

        public void UnbindFromViewBase()
        {

            RemoveListeners();

            if (WorldViewStructure && WorldViewStructure.Structure)
            {
                WorldViewStructure.Structure.EventNonSerializedContentChanged -= OnContentChangedEvent;
            }

            WorldViewStructure = null;
        }


        /// <summary>
        /// Listeners are always removed first, so a content swap never leaves subscriptions on the
        /// old handler or workforce, nor doubles them on the new one.
        /// </summary>
        private void OnContentChangedEvent(PCStructureContent prevContent, PCStructureContent newContent)
        {
            RemoveListeners();

            if (!WorldViewStructure)
            {
                Debug.LogError("No WorldViewStructure");
                return;
            }

            if (WorldViewStructure.Structure.GetStructureType() == EStructureType.Building)
            {
                var inst = (WorldViewStructure.Structure.GetStructureContent() as PCBuildingInstance);

                var handlerProvider = inst.GetFunctionInstanceByType<IPCBuildingFunctionModuleTransmissionHandlerProvider>();
                if (handlerProvider != null)
                {
                    TransmissionHandler = handlerProvider.TransmissionHandlerModule;

                    TransmissionHandler.EventTransmissionStateChanged += HandleHandlerStatus;

                    var workforce = TransmissionHandler.GetWorkforce();
                    if (workforce)
                    {
                        workforce.EventWorkforceValueChanged += OnWorkforceChanged;
                    }

                    HandleHandlerStatus();
                }
            }


        }

        private void OnWorkforceChanged(PCCitizenWorkforce handler)
        {
            HandleHandlerStatus();
        }

        /// <summary>
        /// Casts the module's current status to TransmissionStatus and invokes the first matching
        /// event. With no matching key, nothing happens.
        /// </summary>
        private void HandleHandlerStatus()
        {
            foreach (var evt in Events)
            {
                if (evt.Key == (PCBuildingFunctionModuleTransmissionHandler.TransmissionStatus)TransmissionHandler.CurrentModuleStatus)
                {
                    evt.Value?.Invoke();

                    break;
                }
            }
        }

        private void RemoveListeners()
        {
            if (TransmissionHandler)
            {
                TransmissionHandler.EventTransmissionStateChanged -= HandleHandlerStatus;

                var workforce = TransmissionHandler.GetWorkforce();
                if (workforce)
                {
                    workforce.EventWorkforceValueChanged -= OnWorkforceChanged;
                }

                TransmissionHandler = null;
            }
        }

        /// <summary>
        /// Cleanup is skipped while the game is reloading or quitting.
        /// </summary>
        private void OnDestroy()
        {
            if (!PCGameController.gameReloadingOrQuitting)
            {
                RemoveListeners();

                UnbindFromViewBase();
            }
        }

    }
}
