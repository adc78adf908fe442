using System;
using System.Collections.Generic;
using PC.Citizens;
using PC.Logistics;

namespace PC
{
    /// <summary>
    /// The beds of a shelter or home: the citizens living there up to its slots; raises its
    /// events when they change.
    /// </summary>
    public class PCBuildingFunctionModuleCitizensHolder : PCBuildingFunctionModuleAbstract, ICitizensHolder
    {
        public List<PCCitizen> AccommodatedCitizens { get; } = new List<PCCitizen>();
        public int TotalSlots { get; private set; }

        /// <summary>
        /// Whether it is a shelter for the homeless rather than a home.
        /// </summary>
        public bool IsProvidingShelter { get; private set; }

        public int SlotsInUse => AccommodatedCitizens.Count;

        public PCLogisticPoint LogisticPoint => RootFunction.BuildingInstance.LogisticPoint;

        public event Action<PCBuildingFunctionModuleCitizensHolder> EventAccommodatedCitizensValueChanged;
        public event Action<ICitizensHolder, PCCitizen> EventCitizenRemoved;

        public void Initialize(int slots, bool providingShelter)
        {
            TotalSlots = slots;
            IsProvidingShelter = providingShelter;
        }

        public bool HasFreeSlot() => SlotsInUse < TotalSlots;

        public bool AddCitizen(PCCitizen citizen)
        {
            if (!HasFreeSlot() || AccommodatedCitizens.Contains(citizen))
            {
                return false;
            }
            AccommodatedCitizens.Add(citizen);
            citizen.SetResidence(this);
            EventAccommodatedCitizensValueChanged?.Invoke(this);
            return true;
        }

        /// <summary>
        /// Homeless citizens of the building's district move into its free beds.
        /// </summary>
        public override void OnTick()
        {
            var clusterInfo = RootFunction.BuildingInstance.ClusterInfo;
            var district = clusterInfo && clusterInfo.Cluster ? clusterInfo.Cluster.ClusterCitizenManager : null;
            foreach (var citizen in district ? district.HomelessCitizens : new List<PCCitizen>())
            {
                if (!AddCitizen(citizen))
                {
                    break;
                }
            }
        }

        public void RemoveCitizen(PCCitizen citizen)
        {
            if (!AccommodatedCitizens.Remove(citizen))
            {
                return;
            }
            if (citizen.Residence == this)
            {
                citizen.SetResidence(null);
            }
            EventCitizenRemoved?.Invoke(this, citizen);
            EventAccommodatedCitizensValueChanged?.Invoke(this);
        }
    }
}
