using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Logistics;
using PC.Positions;
using UnityEngine;
using VM;
using Zenject;

namespace PC
{
    /// <summary>
    /// A building on the move: packed from where it stood, carried by its travelers with its
    /// day rations, and unpacked where the player sets it down.
    /// </summary>
    public class PCMovingBuildingInstance : VMSerializableScriptableObject, IPCMovableBuilding, IStructureDetailsProvider, IWorkforceProvider
    {
        [Inject] private PCLogisticManager LogisticManager;

        private PCBuildingInstance SourceBuilding;
        private bool Moving;
        private bool Stopped = true;

        public PCBuilding Building => SourceBuilding ? SourceBuilding.Building : null;
        public PCMovingBuildingPositionManager PositionManager { get; private set; }
        public List<PCCitizen> TravelersList { get; } = new List<PCCitizen>();
        public IReadOnlyList<PCCitizen> Travelers => TravelersList;
        public Vector3 VisualPosition { get; set; }
        public bool IsVisible { get; private set; }

        /// <summary>
        /// The rations its travelers carry, in days.
        /// </summary>
        public int DayRations { get; set; }

        /// <summary>
        /// The packing where it stood, while under way.
        /// </summary>
        public PCConstructionCommand DeconstructionCommand { get; private set; }

        /// <summary>
        /// The unpacking where it is set down, while under way.
        /// </summary>
        public PCConstructionCommand ConstructionCommand { get; private set; }

        /// <summary>
        /// Whether it waits for its expedition to be prepared before it can move.
        /// </summary>
        public bool IsInExpeditionPreparationPhase { get; set; }

        /// <summary>
        /// Where the carriers bringing it rations report, given by the logistics manager.
        /// </summary>
        public PCLogisticRequestReceiver LogisticRequestReceiver { get; set; }

        public PCLogisticPoint LogisticPoint => PositionManager != null ? PositionManager.LogisticPoint : null;

        public event Action EventSettingNewTargetCanceled;

        public void Initialize(PCBuildingInstance building, bool initiallyVisible)
        {
            SourceBuilding = building;
            name = building.name;
            IsVisible = initiallyVisible;
            VisualPosition = building.VisualPosition;
            PositionManager = new PCMovingBuildingPositionManager(this);
            TravelersList.Clear();
            TravelersList.AddRange(building.GetWorkforces().SelectMany(w => w.WorkingCitizens));
            Building.Manager.GetState().CreatedStructures.MovingBuildings.Add(this);
        }

        public bool IsDuringConstruction => (ConstructionCommand && ConstructionCommand.IsConstructionRunning) || (DeconstructionCommand && DeconstructionCommand.IsConstructionRunning);

        public bool IsDuringStop => Stopped;

        public bool IsMoving() => Moving;

        public PCCitizenWorkforce GetPrimaryWorkforce() => SourceBuilding ? SourceBuilding.GetPrimaryWorkforce() : null;

        /// <summary>
        /// Sets off to the new place: the unpacking there is the content given. Its travelers
        /// carry it along the path from where it stood, and it stops on arrival.
        /// </summary>
        public void Move(PCStructureContent target)
        {
            ConstructionCommand = target as PCConstructionCommand;
            Moving = true;
            Stopped = false;
            IsVisible = true;
            var from = ProvideStructureInstance;
            var to = target.GetStructureInstance();
            PositionManager.SetTile(from.CenterTile);
            var path = PCLogisticPath.Create(LogisticManager.PathFinding, PCLogisticPoint.Create(from.CenterTile, from), PCLogisticPoint.Create(to.CenterTile, to));
            path.Calculate(null, false);
            var move = PositionManager.ChangePosition(null);
            move.EventCompleted += Stop;
            move.Start(path, path.GetPathGridTiles(), path.GetLogisticValue(), LogisticManager.LogisticPointsPerTick);
            Building.Manager.GetState().RaiseMovingBuildingPositionChangeStarted(this, move);
        }

        /// <summary>
        /// Arrived: it stops where it was set down.
        /// </summary>
        public void Stop()
        {
            Moving = false;
            Stopped = true;
        }

        public void CancelSettingNewTarget()
        {
            ConstructionCommand = null;
            EventSettingNewTargetCanceled?.Invoke();
        }

        public PCBuilding ProvideBuilding => Building;

        public PCBuildingInstance ProvideBuildingInstance => SourceBuilding;

        public PCStructureInstance ProvideStructureInstance => SourceBuilding ? SourceBuilding.GetStructureInstance() : null;

        public PCLogisticRoad ProvideRoad => null;
    }
}
