/*
 * Floating label that stays over either an existing district or the district a building being
 * placed would form. The cluster overload of Initialize sets the title, tracks the cluster's
 * active-state changes and wires both buttons to toggle the district detail. The building overload
 * disables the info button instead. Each LateUpdate projects the tracked world point into the
 * content canvas, then rescales and re-sorts the canvas by distance to the camera. Initialize must
 * run first, because it records DefaultScale; with nothing bound the computed scale is zero.
 */
using System.Linq;
using I2.Loc;
using TMPro;
using PC.Extensions;
using PC.TerrainGrid;
using PC.ViewModels;
using PC.WorldView;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIClusterInfoTooltipView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI TitleLabel;
        [SerializeField] private TextMeshProUGUI ActiveLabel;
        [SerializeField] private Canvas ContentCanvas;
        [SerializeField] private Button InfoButton;
        [SerializeField] private Button InfoIconButton;

        [SerializeField] [Inject] private PCBillboardDefaultsAsset BillboardDefaults;
        [SerializeField] [Inject] private PCTerrainGridSelectionController GridSelectionController;
        [SerializeField] [Inject] private PCClusterController ClusterController;

        /// <summary>
        /// Stays null for a building-to-construct label, which is how LateUpdate and
        /// GetDistanceToCamera tell the two modes apart.
        /// </summary>
        [SerializeField] private PCCluster _Cluster;
        public PCCluster Cluster
        {
            get { return _Cluster; }
        }

        /// <summary>
        /// Cached world view of the cluster. LateUpdate looks it up lazily among the controller's
        /// selected clusters.
        /// </summary>
        [SerializeField] private PCWorldViewCluster ClusterWorldView;
        [SerializeField] private PCBuilding BuildingToConstruct;

        /// <summary>
        /// Every frame the distance factor multiplies this stored value rather than the current
        /// scale, so the scaling never compounds across frames.
        /// </summary>
        private float DefaultScale;
        [SerializeField] private Vector3 Offset;

        /// <summary>
        /// Added to the distance-based sorting order. With the default of -1, this canvas sorts one
        /// step below what the billboard handler computes for the same distance.
        /// </summary>
        [SerializeField] private int SortingOrderMod = -1;

        public void Initialize(PCCluster cluster)
        {
            _Cluster = cluster;
            TitleLabel.SetText(LocalizationStaticKeys.CLUSTERSVIEW_DistrictLabel.GetTranslationFromId() + " " + cluster.GetClusterName());
            // Read before any LateUpdate rescales the transform, so it captures the prefab's own
            // scale.
            DefaultScale = transform.localScale.x;
            // Removed again in OnDestroy. Whenever the cluster's state changes, the label switches
            // between the active and inactive texts.
            _Cluster.EventNonSerializedClusterActiveChanged += RefreshClusterInfo;
            RefreshClusterInfo(_Cluster);
            InfoButton.onClick.AddListener(OnClick);
            InfoIconButton.onClick.AddListener(OnClick);
            DistrictViewModel.Set(_Cluster);
        }

        public void Initialize(PCBuilding buildingToConstruct)
        {
            BuildingToConstruct = buildingToConstruct;
            TitleLabel.SetText(LocalizationStaticKeys.CLUSTERSVIEW_NewDistrictLabel.GetTranslationFromId());
            DefaultScale = transform.localScale.x;
            // The building label's text depends only on whether the building is a warehouse, and
            // it is not refreshed after this.
            RefreshClusterInfo(BuildingToConstruct);
            // Both flags are cleared so the info button neither reacts nor catches pointer rays.
            // The icon button is hidden separately, in LateUpdate.
            InfoButton.interactable = false;
            InfoButton.targetGraphic.raycastTarget = false;
        }

        private void OnClick()
        {
            ClusterController.InvokeEventToggleClusterDetail(Cluster);
        }

        private void RefreshClusterInfo(PCCluster cluster)
        {
            // A cluster that has an encampment also counts as active.
            ActiveLabel.SetText(cluster.IsActiveOrHasEncampment ? LocalizationStaticKeys.CLUSTERSVIEW_ActiveDistrictLabel.GetTranslationFromId() : LocalizationStaticKeys.CLUSTERSVIEW_InactiveDistrictNoStorageLabel.GetTranslationFromId());
        }

        private void RefreshClusterInfo(PCBuilding building)
        {
            ActiveLabel.SetText(building.IsWarehouse() ? LocalizationStaticKeys.CLUSTERSVIEW_ActiveDistrictLabel.GetTranslationFromId() : LocalizationStaticKeys.CLUSTERSVIEW_InactiveDistrictLabel.GetTranslationFromId());
        }

        [SerializeField] private PCDistrictViewModel DistrictViewModel;

        public void LateUpdate()
        {
            if (_Cluster)
            {
                InfoIconButton.gameObject.SetActive(true);

                if (!ClusterWorldView)
                {
                    // Stays null while the cluster is not among the selected clusters. The early
                    // return then skips positioning and scaling for this frame, which also keeps
                    // GetDistanceToCamera from reading a null view.
                    ClusterWorldView = ClusterController.SelectedClusters.FirstOrDefault(c => c.Cluster == _Cluster);
                    if (!ClusterWorldView)
                        return;
                    // The position is computed once, when the view is first found.
                    ClusterWorldView.CalculatePosition();
                }

                RefreshPosition(GridSelectionController.Get_Main_RTS_Camera.GetThisCamera.WorldToScreenPoint(ClusterWorldView.transform.position + Offset));
            }
            else if (BuildingToConstruct)
            {
                InfoIconButton.gameObject.SetActive(false);
                // When an existing building is being upgraded, its logistic tile is used;
                // otherwise the tile centred under the structure being placed.
                var tileToSpawn = ClusterController.BuildingInstanceToUpgrade
                    ? ClusterController.BuildingInstanceToUpgrade.LogisticPoint.Tile
                    : GridSelectionController.GetCenterTileForStructureToBuild();

                // The && binds tighter than the ||, so the label hides either on any cluster
                // overlap or on deep water with no structure. The early return also skips scaling.
                if (ClusterController.BuildingToConstructOverlappingWithCluster
                    || tileToSpawn.IsDeepWater() && !tileToSpawn.Content.IsSomeStructure())
                {
                    ContentCanvas.enabled = false;
                    return;
                }
                else
                {
                    RefreshPosition(GridSelectionController.Get_Main_RTS_Camera.GetThisCamera.WorldToScreenPoint(tileToSpawn.CenterPosition + Offset));
                    ContentCanvas.enabled = true;
                }
            }

            UpdateScaleAndSorting();
        }

        private void RefreshPosition(Vector3 screenPosition)
        {
            Vector2 localPoint;
            // The screen point is converted into the canvas's local space using the canvas camera,
            // then converted back into world space for the label's position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ContentCanvas.transform as RectTransform, screenPosition, ContentCanvas.worldCamera, out localPoint);

            transform.position = ContentCanvas.transform.TransformPoint(localPoint);


        }

        private void UpdateScaleAndSorting()
        {
            float distanceToCamera = GetDistanceToCamera();

            float distanceScale = PCUIBillboardHandler.GetDistanceScale(distanceToCamera, BillboardDefaults, GridSelectionController.TerrainGridManager.LegacyWorldRescaler);

            float scale = DefaultScale * distanceScale;
            transform.localScale = new Vector3(scale, scale, 1);

            // The assignment is skipped when the order is unchanged, so the canvas is not touched
            // every frame.
            int sortingOrder = PCUIBillboardHandler.GetSortingOrder(distanceToCamera) + SortingOrderMod;
            if (ContentCanvas.sortingOrder != sortingOrder)
            {
                ContentCanvas.sortingOrder = sortingOrder;
            }
        }

        private float GetDistanceToCamera()
        {
            // Uses the same offset point as LateUpdate, measured against the camera's last
            // recorded position.
            if (_Cluster)
                return ((ClusterWorldView.transform.position + Offset) - GridSelectionController.Get_Main_RTS_Camera.LastPosition).magnitude;

            if (BuildingToConstruct)
            {
                var terrainGridTile = GridSelectionController.GetCenterTileForStructureToBuild();
                if (terrainGridTile != null)
                    return ((terrainGridTile.CenterPosition + Offset) - GridSelectionController.Get_Main_RTS_Camera.LastPosition).magnitude;
            }

            // Zero is returned when nothing is bound or when no centre tile exists.
            return 0f;
        }

        private void OnDestroy()
        {
            if (_Cluster)
                _Cluster.EventNonSerializedClusterActiveChanged -= RefreshClusterInfo;
        }
    }
}
