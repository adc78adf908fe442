using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the districts window: whether the district controller is in migration
    /// (transfer) mode and whether a transfer between two chosen districts is open.
    /// </summary>
    public class PCClustersWindowViewModel : MVVMGenericDefaultViewModel<PCClustersWindowModel>
    {
        [Inject] private LazyInject<PCClusterController> ClusterController;

        public bool MigrationsActive => ClusterController != null && ClusterController.Value && ClusterController.Value.IsInTransferMode;

        /// <summary>
        /// A transfer is open while migrations are active with a district on each side.
        /// </summary>
        public bool IsInTransferMode => MigrationsActive && Model != null && Model.LeftSideCluster && Model.RightSideCluster;
    }
}
