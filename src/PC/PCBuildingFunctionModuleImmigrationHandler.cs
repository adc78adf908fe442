/*
 * Runs an immigration loop as a status machine over a production submodule whose points come from
 * the workforce. The submodule ticks only while the status is searching, walking or finishing
 * creation. Each finished cycle moves the status on: a search yields a group and a joining
 * request, a walk yields an entry request, and a finished creation adds the group's citizens and
 * resources. The accept and decline methods restart the cycle and set the next status, so the
 * request statuses hold until one of them is called.
 */
using System.Linq;
using PC.Citizens;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A radio station's search for newcomers: its operators' points fill a cycle, then a group
    /// asks to join (or to march in); accepted, the group arrives after another cycle and its
    /// citizens join the settlement; declined, the search goes on.
    /// </summary>
    public class PCBuildingFunctionModuleImmigrationHandler : PCBuildingFunctionModuleAbstract
    {
        public enum ImmigrantsStatus
        {
            Searching,
            JoiningRequest,
            ThreatRequest,
            MarchReceived,
            Walking,
            EntryRequested,
            CreationEnding
        }

        /// <summary>
        /// A group asking to join: its tribe, how many they are and what they bring.
        /// </summary>
        public class ImmigrantGroup
        {
            public PCCitizenTribe Tribe;
            public int CitizensCount;
            public PCResourceSet Resources;
        }

        private PCBuildingFunctionModuleProductionSubmodule ProductionSubmodule;

        public PCCitizenWorkforce Workforce { get; private set; }
        public ImmigrantGroup IncomingGroup { get; private set; }

        /// <summary>
        /// The status is stored as an int in the base module and cast here.
        /// </summary>
        public ImmigrantsStatus CurrentStatus => (ImmigrantsStatus)CurrentModuleStatus;

        public void Initialize(PCCitizenWorkforce workforce, int productionPoints)
        {
            Workforce = workforce;
            ProductionSubmodule = CreateInstance<PCBuildingFunctionModuleProductionSubmodule>();
            ProductionSubmodule.SetRootFunction(RootFunction);
            // The supplier gives 0 points without a workforce, so the cycle makes no progress
            // until one is set.
            ProductionSubmodule.Initialize(productionPoints, this, () => Workforce ? Workforce.GetCalculatedProductionPoints() : 0);
            ProductionSubmodule.EventFinishedProductionCycle += OnCycleFinished;
        }

        public PCBuildingFunctionModuleProductionSubmodule GetProductionSubmodule() => ProductionSubmodule;

        /// <summary>
        /// The months left of the current cycle.
        /// </summary>
        public float ConvertTimeToMonths()
        {
            var cycle = ProductionSubmodule.ProductionCycle;
            var defaults = RootFunction.BuildingInstance.Building.Manager.Defaults;
            // Points left divided by ticks per milestone: 120 cycle points with 30 done and 45
            // ticks per milestone give 90 / 45 = 2. Casting to float first avoids integer
            // division, and Max(1, ...) keeps a zero setting from dividing by zero.
            return (float)(cycle.ProductionPoints - cycle.GetCurrentProductionPoints()) / Mathf.Max(1, defaults.BaseTicksPerMilestone);
        }

        public override void OnTick()
        {
            // Request statuses do not tick, so the cycle waits for an accept or decline call.
            if (CurrentStatus == ImmigrantsStatus.Searching || CurrentStatus == ImmigrantsStatus.Walking || CurrentStatus == ImmigrantsStatus.CreationEnding)
            {
                ProductionSubmodule.OnTick();
            }
        }

        private void OnCycleFinished()
        {
            switch (CurrentStatus)
            {
                case ImmigrantsStatus.Searching:
                    IncomingGroup = FindGroup();
                    // When no group is found, the status stays Searching.
                    if (IncomingGroup != null)
                    {
                        SetModuleStatus((int)ImmigrantsStatus.JoiningRequest);
                    }
                    break;
                case ImmigrantsStatus.Walking:
                    SetModuleStatus((int)ImmigrantsStatus.EntryRequested);
                    break;
                case ImmigrantsStatus.CreationEnding:
                    Arrive();
                    break;
            }
        }

        private ImmigrantGroup FindGroup()
        {
            var citizenManager = RootFunction.BuildingInstance.Building.Manager.CitizenManager;
            var tribes = citizenManager ? citizenManager.GetTribes() : null;
            if (tribes == null || tribes.Count == 0)
            {
                return null;
            }
            // Prefers the first tribe that is not active, otherwise picks one at random; the upper
            // bound of the integer Random.Range is excluded.
            var tribe = tribes.FirstOrDefault(t => !t.IsActive()) ?? tribes[Random.Range(0, tribes.Count)];
            // The count is the function's capacity, at least 1, so a capacity of 0 still brings
            // one citizen; the resources start as an empty set.
            return new ImmigrantGroup { Tribe = tribe, CitizensCount = Mathf.Max(1, RootFunction.Function.Capacity), Resources = PCResourceSet.Create() };
        }

        private void Arrive()
        {
            var citizenManager = RootFunction.BuildingInstance.Building.Manager.CitizenManager;
            var cluster = RootFunction.BuildingInstance.ClusterInfo.Cluster;
            // The citizens join the cluster's citizen manager when the building has a cluster,
            // otherwise null is passed.
            citizenManager.AddCitizens(IncomingGroup.Tribe, IncomingGroup.CitizensCount, cluster ? cluster.ClusterCitizenManager : null);
            // The group's resources go to the resource manager before the group is cleared and
            // searching starts again.
            RootFunction.BuildingInstance.Building.Manager.ResourceManager.ReturnResources(IncomingGroup.Resources.ValueByResource);
            IncomingGroup = null;
            SetModuleStatus((int)ImmigrantsStatus.Searching);
        }

        public void AcceptEntryRequest()
        {
            // Accepting works only while a joining, threat or entry request is waiting; any other
            // status ignores the call.
            if (CurrentStatus == ImmigrantsStatus.JoiningRequest || CurrentStatus == ImmigrantsStatus.ThreatRequest || CurrentStatus == ImmigrantsStatus.EntryRequested)
            {
                ProductionSubmodule.ProductionCycle.Run();
                SetModuleStatus((int)ImmigrantsStatus.CreationEnding);
            }
        }

        /// <summary>
        /// Declining has no status check: from any status it clears the group, restarts the cycle
        /// and returns to Searching.
        /// </summary>
        public void DeclineEntryRequest()
        {
            IncomingGroup = null;
            ProductionSubmodule.ProductionCycle.Run();
            SetModuleStatus((int)ImmigrantsStatus.Searching);
        }

        public void AcceptMarchRequest()
        {
            // A march can be accepted only while MarchReceived; the status then becomes Walking,
            // and the end of that cycle asks for entry.
            if (CurrentStatus == ImmigrantsStatus.MarchReceived)
            {
                ProductionSubmodule.ProductionCycle.Run();
                SetModuleStatus((int)ImmigrantsStatus.Walking);
            }
        }

        /// <summary>
        /// Declining a march does the same as declining entry and returns to Searching.
        /// </summary>
        public void DeclineMarchRequest() => DeclineEntryRequest();
    }
}
