/*
 * Keeps the buildings' state that the construction flow shares and turns each change into an
 * event: the structures placed so far, the categories still locked and whether construction mode
 * is on. Every method that changes state updates it first and raises its event after, so a
 * listener reading this object from inside a handler already sees the new value. The Raise methods
 * change nothing and only pass a command on to the listeners of its event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The buildings' part of the game state: the structures in the world, the construction
    /// mode, the categories still locked; raises the events of constructions and demolitions
    /// started and ended, of constructions taking their materials, and of moving buildings setting off.
    /// </summary>
    public class PCBuildingManagerState : ScriptableObject
    {
        public PCStructuresCollection CreatedStructures { get; } = new PCStructuresCollection();

        /// <summary>
        /// Whether constructions finish as soon as they are placed.
        /// </summary>
        public bool InstantConstruction;

        /// <summary>
        /// Categories leave this list only through UnlockBuildingCategory; nothing here adds to it.
        /// </summary>
        public List<PCBuildingUiCategoryAsset> LockedBuildingCategories { get; } = new List<PCBuildingUiCategoryAsset>();

        /// <summary>
        /// Written only by the two Notify methods below, which set it before raising their events.
        /// </summary>
        public bool IsConstructionModeOn { get; private set; }

        public event Action<PCBuildingUiCategoryAsset> EventBuildingCategoryUnlocked;
        public event Action<PCBuildingInstance> EventBuildingInstanceCreated;
        public event Action<PCBuilding, PCBuildingInstance> EventNonSerializedConstructionModeOn;
        public event Action EventNonSerializedConstructionModeOff;
        public event Action<PCConstructionCommand> EventConstructionCommandCreated;
        public event Action<PCConstructionCommand> EventConstructionCommandDisposed;
        public event Action<PCConstructionCommand> EventConstructionMaterialsTaken;
        public event Action<PCDeconstructionCommand> EventDeconstructionCommandCreated;
        public event Action<PCDeconstructionCommand> EventDeconstructionCommandDisposed;
        public event Action<PCMovingBuildingInstance, Positions.PCAbstractPositionChangeCommand> EventMovingBuildingPositionChangeStarted;

        /// <summary>
        /// The player is placing the building (or the upgrade of the instance).
        /// </summary>
        public void NotifyConstructionModeOn(PCBuilding building, PCBuildingInstance upgradedInstance)
        {
            // Turning the mode on while it is already on raises the event again; unlike
            // UnlockBuildingCategory there is no check against the current value.
            IsConstructionModeOn = true;
            EventNonSerializedConstructionModeOn?.Invoke(building, upgradedInstance);
        }

        public void NotifyConstructionModeOff()
        {
            IsConstructionModeOn = false;
            EventNonSerializedConstructionModeOff?.Invoke();
        }

        public void UnlockBuildingCategory(PCBuildingUiCategoryAsset category)
        {
            // List.Remove returns false for a category that was never locked or is already
            // unlocked, so repeated unlocks raise the event only once.
            if (LockedBuildingCategories.Remove(category))
            {
                EventBuildingCategoryUnlocked?.Invoke(category);
            }
        }

        public void AddBuildingInstance(PCBuildingInstance building)
        {
            // Stored before the event, so a handler looking the new instance up in
            // CreatedStructures finds it.
            CreatedStructures.AddBuildingInstance(building);
            EventBuildingInstanceCreated?.Invoke(building);
        }

        /// <summary>
        /// With no listener attached these calls do nothing.
        /// </summary>
        public void RaiseConstructionCommandCreated(PCConstructionCommand command) => EventConstructionCommandCreated?.Invoke(command);

        public void RaiseConstructionCommandDisposed(PCConstructionCommand command) => EventConstructionCommandDisposed?.Invoke(command);

        public void RaiseConstructionMaterialsTaken(PCConstructionCommand command) => EventConstructionMaterialsTaken?.Invoke(command);

        public void RaiseDeconstructionCommandCreated(PCDeconstructionCommand command) => EventDeconstructionCommandCreated?.Invoke(command);

        public void RaiseDeconstructionCommandDisposed(PCDeconstructionCommand command) => EventDeconstructionCommandDisposed?.Invoke(command);

        public void RaiseMovingBuildingPositionChangeStarted(PCMovingBuildingInstance building, Positions.PCAbstractPositionChangeCommand command) =>
            EventMovingBuildingPositionChangeStarted?.Invoke(building, command);
    }
}
