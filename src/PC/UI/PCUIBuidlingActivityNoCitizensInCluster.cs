/*
 * Button handler that opens the clusters view: the serialized button's click, wired once in Awake,
 * calls Show on the lazily injected clusters view.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIBuidlingActivityNoCitizensInCluster : MonoBehaviour
    {
        [SerializeField] private Button ClusterViewButton;

        [Inject(Id = EViewType.Clusters)] private LazyInject<IView> ViewClusters;

        private void Awake()
        {
            ClusterViewButton.onClick.AddListener(ShowClusterView);
        }

        private void ShowClusterView()
        {
            ViewClusters.Value.Show();
        }
    }
}
