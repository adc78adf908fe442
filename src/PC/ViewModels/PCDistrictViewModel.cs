using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a district: the district and one entry per active tribe, in the citizen
    /// manager's order, so two districts list the same tribes at the same places.
    /// </summary>
    public class PCDistrictViewModel : MVVMGenericDefaultViewModel<PCCluster>
    {
        [Inject] private PCCitizenManager CitizenManager;

        public PCCluster ClusterModel => Model;

        [MVVMBiding] public string Name => Model ? Model.GetClusterName() : string.Empty;

        public List<PCCitizenTribeInfoInClusterModel> TribesInDistrict { get; private set; } = new List<PCCitizenTribeInfoInClusterModel>();

        public override void Set(PCCluster model)
        {
            TribesInDistrict = model && CitizenManager
                ? CitizenManager.GetActiveTribes().Select(tribe => new PCCitizenTribeInfoInClusterModel(tribe, model)).ToList()
                : new List<PCCitizenTribeInfoInClusterModel>();
            base.Set(model);
        }

        /// <summary>
        /// Citizens can move between two different districts that both can take them in: each is
        /// active or holds an encampment.
        /// </summary>
        public static bool IsTransferPossible(PCCluster fromCluster, PCCluster toCluster, PCBuildingManager buildingManager)
        {
            return buildingManager && fromCluster && toCluster && fromCluster != toCluster
                   && fromCluster.IsActiveOrHasEncampment && toCluster.IsActiveOrHasEncampment;
        }
    }
}
