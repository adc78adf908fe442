using System;
using System.Collections.Generic;
using PC.Citizens.Needs;
using PC.Positions;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// One citizen: its tribe, district, home and workplace, where it is in the world, its needs,
    /// statuses and health, with events when it dies or its state or workplace changes.
    /// </summary>
    public class PCCitizen : ScriptableObject
    {
        public enum EGender
        {
            Male,
            Female
        }

        public int ID { get; private set; }
        public EGender Gender { get; private set; }
        public PCCitizenTribe Tribe { get; private set; }

        /// <summary>
        /// The model chosen for the citizen, -1 until one is chosen.
        /// </summary>
        public int VisualModelIndex { get; set; } = -1;
        public int[] Inventory { get; private set; }
        public readonly List<PCCitizenVisualInventory> LastActiveVisualInventories = new List<PCCitizenVisualInventory>();
        public Vector3 LastWorldPosition { get; set; }
        public Quaternion LastWorldRotation { get; set; } = Quaternion.identity;

        public PCClusterCitizenManager ClusterCitizenManager { get; private set; }
        public PCBuildingFunctionModuleCitizensHolder Residence { get; private set; }
        public PCCitizenWorkforce Workplace { get; private set; }
        public PCCitizenWorkforce CurrentWorkforce { get; private set; }

        public PCCitizenPositionManager PositionManager { get; private set; }
        public PCCitizenNeedsManager NeedManager { get; private set; }
        public PCCitizenStatusManager StatusManager { get; private set; }
        public PCCitizenDiseaseManager CitizenDiseaseManager { get; private set; }
        public PCCitizenTraitsManager CitizenTraitsManager { get; private set; }

        private bool Alive = true;

        public event Action<PCCitizen> EventDeath;
        public event Action<PCCitizen> EventNonSerializedCitizenStateChanged;
        public event Action EventNonSerializedWorkplaceChanged;

        public bool HasAnyWorkplace => Workplace;

        public static PCCitizen Create(int id, EGender gender, PCCitizenTribe tribe, PCCitizenNeedsDataManager needsDataManager)
        {
            var citizen = CreateInstance<PCCitizen>();
            citizen.name = $"{tribe.GetId()} Citizen {id}";
            citizen.ID = id;
            citizen.Gender = gender;
            citizen.Tribe = tribe;
            citizen.PositionManager = new PCCitizenPositionManager(citizen);
            citizen.StatusManager = new PCCitizenStatusManager(citizen);
            citizen.NeedManager = new PCCitizenNeedsManager(citizen, needsDataManager);
            citizen.CitizenDiseaseManager = new PCCitizenDiseaseManager(citizen, needsDataManager);
            citizen.CitizenTraitsManager = new PCCitizenTraitsManager(citizen);
            return citizen;
        }

        public bool IsAlive() => Alive;

        /// <summary>
        /// Alive, with no workplace.
        /// </summary>
        public bool IsIdle() => Alive && !Workplace;

        /// <summary>
        /// Whether it is at work: at its workplace while the work there goes on.
        /// </summary>
        public bool IsInWorkplace() => Workplace && CurrentWorkforce == Workplace && !Workplace.IsWorkStopped && !PositionManager.IsChangingPosition();

        public bool IsGoingToWorkplace() => Workplace && CurrentWorkforce == Workplace && PositionManager.IsChangingPosition();

        public PCCitizenWorkforce GetCurrentWorkforce() => CurrentWorkforce;

        public void SetInventory(int[] itemCategoryIds) => Inventory = itemCategoryIds;

        public void SetClusterCitizenManager(PCClusterCitizenManager clusterCitizenManager) => ClusterCitizenManager = clusterCitizenManager;

        public void SetResidence(PCBuildingFunctionModuleCitizensHolder residence)
        {
            Residence = residence;
            RaiseStateChanged();
        }

        /// <summary>
        /// Sets the workforce the citizen works in (none when null) and sends it there.
        /// </summary>
        public void SetWorkplace(PCCitizenWorkforce workplace)
        {
            if (Workplace == workplace)
            {
                return;
            }
            Workplace = workplace;
            CurrentWorkforce = workplace;
            EventNonSerializedWorkplaceChanged?.Invoke();
            RaiseStateChanged();
        }

        public void RaiseStateChanged() => EventNonSerializedCitizenStateChanged?.Invoke(this);

        /// <summary>
        /// Ends the citizen's life: it leaves its workplace and its statuses, then the death event is raised.
        /// </summary>
        public void Die()
        {
            if (!Alive)
            {
                return;
            }
            Alive = false;
            if (Workplace)
            {
                Workplace.RemoveCitizen(this);
            }
            PositionManager.CancelPositionChange();
            StatusManager.Clear();
            EventDeath?.Invoke(this);
        }
    }
}
