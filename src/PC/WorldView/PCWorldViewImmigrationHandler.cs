/*
 * Turns the state of a structure's immigration handler module into UnityEvents that view
 * components can react to. BindToViewBase attaches to a structure and listens for its content
 * changes. On each change the listeners on the previous module are dropped, the building's
 * immigration handler provider is looked up, and status and workforce listeners are added. The
 * current status is replayed immediately on binding and on each content change, so the events
 * reflect the state without waiting for a change. UnbindFromViewBase detaches both the module
 * listeners and the content listener.
 */
using Junkhive.Audio;
using PC.Citizens;
using UnityEngine;
using UnityEngine.Events;

namespace PC.WorldView {    
    public class PCWorldViewImmigrationHandler : MonoBehaviour, IVisibleObjectWithFunctionModule<PCBuildingFunctionModuleImmigrationHandler>, IVisibleObjectComponentFromPrefabInstance {
        public UnityEvent EventNoWorker;
        public UnityEvent EventSearchingStarted;    
        public UnityEvent EventMarchRequested;
        public UnityEvent EventMarchingStarted;    
        public UnityEvent EventEntryRequested;

        /// <summary>
        /// Structure currently bound; rebinding the same one is ignored.
        /// </summary>
        PCWorldViewStructure WorldViewStructure;
        /// <summary>
        /// Module whose status and workforce events are subscribed; RemoveListeners clears it.
        /// </summary>
        PCBuildingFunctionModuleImmigrationHandler ImmigrationHandler;

        public void Initialize() {
        }

        public void BindToViewBase(PCWorldViewBase viewBase) {
            var target = viewBase as PCWorldViewStructure;
            if (target != null) {
                // Skipping an identical rebind avoids adding the content-changed handler twice.
                if (WorldViewStructure != viewBase) {
                    UnbindFromViewBase();
                    WorldViewStructure = target;
                    // Called before subscribing so that it picks up the content the structure
                    // already has.
                    OnContentChangedEvent(null, null);
                    WorldViewStructure.Structure
                        .EventNonSerializedContentChanged += OnContentChangedEvent;
                }
            }
            else {
                // Anything other than a structure view leaves this handler unbound.
                UnbindFromViewBase();
                Debug.LogError($"{this} BindToViewBase failed");    
            }
        }
        
        public void UnbindFromViewBase() {
            // Module listeners are removed first, while ImmigrationHandler is still set; the Unity
            // bool checks skip destroyed objects.
            RemoveListeners();
            if (WorldViewStructure && WorldViewStructure.Structure) {
                WorldViewStructure.Structure.EventNonSerializedContentChanged -= OnContentChangedEvent;
            }
            WorldViewStructure = null;    
        }

        private void OnContentChangedEvent(PCStructureContent prevContent, PCStructureContent newContent) {
            // Clears the handlers on the previous module so that a content swap does not leave
            // them attached.
            RemoveListeners();
            if (WorldViewStructure == null) {
                Debug.LogError("No WorldViewStructure");
                return;
            }
            // Only buildings are checked for an immigration handler provider; other structure
            // types end with no module bound.
            if (WorldViewStructure.Structure.GetStructureType() is EStructureType.Building) {
                var function = (WorldViewStructure.Structure.GetStructureContent() as PCBuildingInstance)
                    .GetFunctionInstanceByType<IPCBuildingFunctionModuleImmigrationHandlerProvider>();
                
                if (function != null) {
                    ImmigrationHandler = function.GetImmigrationHandlerModule();
                    ImmigrationHandler.EventNonSerializedModuleStatusChanged += HandleHandlerStatus;
                    // Workforce events are subscribed only if a workforce exists at this moment.
                    if (ImmigrationHandler.Workforce) {
                        ImmigrationHandler.Workforce.EventWorkforceValueChanged += OnWorkforceChanged;
                    }
                    HandleHandlerStatus(ImmigrationHandler);
                }
            }
        }

        private void OnWorkforceChanged(PCCitizenWorkforce handler) {
            HandleHandlerStatus(ImmigrationHandler);
        }

        private void HandleHandlerStatus(PCBuildingFunctionModuleAbstract handlerAbstract) {
            var handler = handlerAbstract as PCBuildingFunctionModuleImmigrationHandler;

            // Statuses not listed raise no status event.
            switch (handler.CurrentStatus) {
                case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.Searching:
                    EventSearchingStarted.Invoke();
                break;
                case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.MarchReceived:
                    EventMarchRequested.Invoke();
                break;
                case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.Walking:
                    EventMarchingStarted.Invoke();
                break;
                case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.EntryRequested:
                    EventEntryRequested.Invoke();
                break;

            }
            
            // Raised in addition to any status event. For example, Searching with no working
            // workforce fires both EventSearchingStarted and EventNoWorker.
            if (handler.Workforce == null || handler.Workforce.GetWorkingWorkforceCount() == 0) {
                EventNoWorker.Invoke();
            }
        }

        private void RemoveListeners() {
            if (ImmigrationHandler) {
                ImmigrationHandler.EventNonSerializedModuleStatusChanged -= HandleHandlerStatus;
                if (ImmigrationHandler.Workforce) {
                    ImmigrationHandler.Workforce.EventWorkforceValueChanged -= OnWorkforceChanged;
                }
                // Clearing the reference makes repeated calls do nothing.
                ImmigrationHandler = null;
            }
        }

        private void OnDestroy() {
            // Cleanup is skipped while the game is reloading or quitting.
            if (!PCGameController.gameReloadingOrQuitting) {
                RemoveListeners();
                UnbindFromViewBase();
            }
        }
    }
}
