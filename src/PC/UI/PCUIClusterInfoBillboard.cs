/*
 * Places a screen-space label over one district, or over the tile where a building is about to go,
 * and keeps its position, visibility and sort order current every frame. The Initialize overload
 * that is called picks the mode: the cluster overload binds the district and follows its active
 * state, while the building overload shows a fixed new-district title and stops taking clicks.
 * LateUpdate projects an anchor point plus Offset through the main RTS camera into the content
 * canvas, hides the canvas when that point is behind the camera, then updates scale and sorting.
 * Both overloads subscribe to construction mode events that switch raycasting off and on, and
 * OnDestroy removes every subscription.
 */
using PC.Extensions;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIClusterInfoBillboard : MonoBehaviour
    {
        [Inject]
        private PC.PCInput.IInputManager InputManager;

        [SerializeField]
        private TextMeshProUGUI TitleLabel;
        [SerializeField]
        private TextMeshProUGUI ActiveLabel;
        [SerializeField]
        private Canvas ContentCanvas;
        [SerializeField]
        private Button InfoButton;
        [SerializeField]
        private Toggle TransferToggle;
        [SerializeField]
        private GraphicRaycaster BillboardRaycastTarget;

        /// <summary>
        /// Added to the distance-based order from PCUIBillboardHandler.GetSortingOrder; the default
        /// -1 puts the billboard one step below that order.
        /// </summary>
        [SerializeField]
        private int SortingOrderMod = -1;

        [SerializeField]
        [Inject]
        private PCBillboardDefaultsAsset BillboardDefaults;

        [SerializeField]
        [Inject]
        private TerrainGrid.PCTerrainGridSelectionController GridSelectionController;

        [SerializeField]
        [Inject]
        private PCClusterController ClusterController;

        [Inject]
        [SerializeField]
        private PCBuildingManager BuildingManager;

        /// <summary>
        /// Set only by the cluster overload of Initialize; while it is set, LateUpdate and
        /// GetDistanceToCamera take the cluster branch and BuildingToConstruct is not read.
        /// </summary>
        [SerializeField]
        private PCCluster _Cluster;

        public PCCluster Cluster => _Cluster;

        /// <summary>
        /// Looked up in LateUpdate from the controller's SelectedClusters and cached once found;
        /// until then the billboard is not moved, rescaled or resorted.
        /// </summary>
        [SerializeField]
        private WorldView.PCWorldViewCluster ClusterWorldView;

        /// <summary>
        /// Set only by the building overload of Initialize and used only while _Cluster is unset.
        /// </summary>
        [SerializeField]
        private PCBuilding BuildingToConstruct;

        /// <summary>
        /// Read from the x scale in Initialize and reapplied to x and y every frame, with z held at
        /// 1.
        /// </summary>
        private float DefaultScale;

        /// <summary>
        /// World-space offset added to the anchor point both for screen placement and for the
        /// camera distance.
        /// </summary>
        [SerializeField]
        private Vector3 Offset;

        [SerializeField]
        private ViewModels.PCDistrictViewModel DistrictViewModel;

        [SerializeField]
        private List<GameObject> ObjectsToDisableOnBuildingNewStorage;

        /// <summary>
        /// Refresh runs only after the cluster Initialize has called Set on the view model; the
        /// title is read again so an enable shows the cluster's current name.
        /// </summary>
        private void OnEnable()
        {
            if (DistrictViewModel && DistrictViewModel.IsSet)
            {
                DistrictViewModel.Refresh();
            }

            // Removing before adding leaves exactly one subscription however many times the object
            // is enabled.
            InputManager.ActivateClusterToTransferButtonDown -= OnActivateClusterToTransferButtonDown;
            InputManager.ActivateClusterToTransferButtonDown += OnActivateClusterToTransferButtonDown;

            if (_Cluster)
            {
                TitleLabel.SetText(Cluster.GetClusterName());
            }
        }

        /// <summary>
        /// Sets the title, records the scale, then subscribes RefreshClusterInfo and calls it once
        /// so the label is right before the first active-changed event.
        /// </summary>
        public void Initialize(PCCluster cluster)
        {
            _Cluster = cluster;

            TitleLabel.SetText(cluster.GetClusterName());
            DefaultScale = transform.localScale.x;
            _Cluster.EventNonSerializedClusterActiveChanged += RefreshClusterInfo;
            RefreshClusterInfo(_Cluster);

            DistrictViewModel.Set(_Cluster);

            BuildingManager.GetState().EventNonSerializedConstructionModeOn += OnConstructionModeOn;
            BuildingManager.GetState().EventNonSerializedConstructionModeOff += OnConstructionModeOff;
        }

        /// <summary>
        /// Preview mode: the info button and the billboard raycaster are turned off so pointer
        /// input passes through to the placement underneath.
        /// </summary>
        public void Initialize(PCBuilding buildingToConstruct)
        {
            BuildingToConstruct = buildingToConstruct;

            TitleLabel.SetText(
                LocalizationStaticKeys.CLUSTERSVIEW_NewDistrictLabel.GetTranslationFromId());
            DefaultScale = transform.localScale.x;
            RefreshClusterInfo(BuildingToConstruct);

            InfoButton.interactable = false;
            InfoButton.targetGraphic.raycastTarget = false;

            if (BillboardRaycastTarget)
            {
                BillboardRaycastTarget.enabled = false;
            }

            BuildingManager.GetState().EventNonSerializedConstructionModeOn += OnConstructionModeOn;
            BuildingManager.GetState().EventNonSerializedConstructionModeOff += OnConstructionModeOff;
        }

        /// <summary>
        /// Raycasting comes back on when construction mode ends, which also re-enables a preview
        /// billboard that is still alive.
        /// </summary>
        private void OnConstructionModeOff()
        {
            if (BillboardRaycastTarget)
            {
                BillboardRaycastTarget.enabled = true;
            }
        }

        private void OnConstructionModeOn(PCBuilding building, PCBuildingInstance buildingInstance)
        {
            if (BillboardRaycastTarget)
            {
                BillboardRaycastTarget.enabled = false;
            }
        }

        /// <summary>
        /// An existing district shows the active text, or the inactive text for a district without
        /// storage.
        /// </summary>
        private void RefreshClusterInfo(PCCluster cluster)
        {
            ActiveLabel.SetText(
                cluster.Active
                    ? LocalizationStaticKeys.CLUSTERSVIEW_ActiveDistrictLabel.GetTranslationFromId()
                    : LocalizationStaticKeys.CLUSTERSVIEW_InactiveDistrictNoStorageLabel.GetTranslationFromId());
        }

        /// <summary>
        /// Hides the listed objects and forces the label on; a warehouse preview reads as an active
        /// district, any other building as an inactive one.
        /// </summary>
        private void RefreshClusterInfo(PCBuilding building)
        {
            foreach (var item in ObjectsToDisableOnBuildingNewStorage)
            {
                item.SetActive(false);
            }

            ActiveLabel.gameObject.SetActive(true);

            ActiveLabel.SetText(
                building.IsWarehouse()
                    ? LocalizationStaticKeys.CLUSTERSVIEW_ActiveDistrictLabel.GetTranslationFromId()
                    : LocalizationStaticKeys.CLUSTERSVIEW_InactiveDistrictLabel.GetTranslationFromId());
        }

        public void LateUpdate()
        {
            if (_Cluster)
            {
                if (!ClusterWorldView)
                {
                    // A cluster that is not among SelectedClusters leaves the world view unset,
                    // and the early return skips scale and sorting for this frame too.
                    ClusterWorldView = ClusterController.SelectedClusters.FirstOrDefault(c => c.Cluster == _Cluster);

                    if (!ClusterWorldView)
                    {
                        return;
                    }

                    ClusterWorldView.CalculatePosition();
                }

                Vector3 position = ClusterWorldView.transform.position + Offset;

                // Projects the same point stored in position, turning world space into screen
                // space with the grid controller's camera.
                RefreshPosition(
                    GridSelectionController.Get_Main_RTS_Camera.GetThisCamera.WorldToScreenPoint(
                        ClusterWorldView.transform.position + Offset));

                ContentCanvas.enabled = !CheckIsBehindCamera(position);
            }
            else if (BuildingToConstruct)
            {
                // Anchors on the tile of the building being upgraded when there is one, otherwise
                // on the centre tile of the planned structure.
                var refTile = ClusterController.BuildingInstanceToUpgrade
                    ? ClusterController.BuildingInstanceToUpgrade.LogisticPoint.Tile
                    : GridSelectionController.GetCenterTileForStructureToBuild();

                // Hidden over an overlap with an existing district, or over deep water with no
                // structure on the tile; returning early also skips scale and sorting.
                if (ClusterController.BuildingToConstructOverlappingWithCluster ||
                    refTile.IsDeepWater() && !refTile.Content.IsSomeStructure())
                {
                    ContentCanvas.enabled = false;
                    return;
                }

                Vector3 position = refTile.CenterPosition + Offset;

                RefreshPosition(
                    GridSelectionController.Get_Main_RTS_Camera.GetThisCamera.WorldToScreenPoint(position));

                ContentCanvas.enabled = CheckIsBehindCamera(position) == false;
            }

            UpdateScaleAndSorting();
        }

        /// <summary>
        /// Projects the camera-to-point vector onto the camera's last forward; zero or less means
        /// at or behind the camera plane. With the camera at the origin facing +z, a point at z =
        /// -5 gives -5 and is hidden.
        /// </summary>
        private bool CheckIsBehindCamera(Vector3 position)
        {
            return Vector3.Dot(
                       position - WorldView.RTS_Camera.Instance.LastPosition,
                       WorldView.RTS_Camera.Instance.LastForward) <=
                   0;
        }

        /// <summary>
        /// Converts the screen point into the canvas rect's local space using the canvas camera,
        /// then back to world space so the billboard's own transform sits on it.
        /// </summary>
        private void RefreshPosition(Vector3 screenPosition)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                ContentCanvas.transform as RectTransform,
                screenPosition,
                ContentCanvas.worldCamera,
                out Vector2 coord);

            transform.position = ContentCanvas.transform.TransformPoint(coord);
        }

        /// <summary>
        /// Scale is reset to DefaultScale whatever the distance; only the sorting order depends on
        /// distance, and it is written only when it changes.
        /// </summary>
        private void UpdateScaleAndSorting()
        {
            float distanceToCamera = GetDistanceToCamera();

            float f = DefaultScale;
            transform.localScale = new Vector3(f, f, 1);

            int sortingOrder = PCUIBillboardHandler.GetSortingOrder(distanceToCamera) + SortingOrderMod;

            if (ContentCanvas.sortingOrder != sortingOrder)
            {
                ContentCanvas.sortingOrder = sortingOrder;
            }
        }

        /// <summary>
        /// The cluster branch runs only after LateUpdate has found ClusterWorldView. The building
        /// branch always measures from the centre tile, even when LateUpdate anchored on an
        /// upgraded building's tile; a null tile gives 0.
        /// </summary>
        private float GetDistanceToCamera()
        {
            if (_Cluster)
            {
                return (ClusterWorldView.transform.position + Offset - GridSelectionController
                    .Get_Main_RTS_Camera.LastPosition).magnitude;
            }
            else if (BuildingToConstruct)
            {
                var centerTile = GridSelectionController.GetCenterTileForStructureToBuild();
                if (centerTile != null)
                {
                    return (centerTile.CenterPosition + Offset - GridSelectionController.Get_Main_RTS_Camera
                        .LastPosition).magnitude;
                }
            }

            return 0;
        }

        /// <summary>
        /// Each source is checked first because Unity objects can already be destroyed during
        /// teardown.
        /// </summary>
        private void OnDestroy()
        {
            if (BuildingManager && BuildingManager.GetState())
            {
                BuildingManager.GetState().EventNonSerializedConstructionModeOn -= OnConstructionModeOn;
                BuildingManager.GetState().EventNonSerializedConstructionModeOff -= OnConstructionModeOff;
            }

            if (_Cluster)
            {
                _Cluster.EventNonSerializedClusterActiveChanged -= RefreshClusterInfo;
            }

            if (InputManager != null)
            {
                InputManager.ActivateClusterToTransferButtonDown -= OnActivateClusterToTransferButtonDown;
            }
        }

        /// <summary>
        /// When the transfer input fires while the info button is selected, a synthetic pointer
        /// click flips TransferToggle as a real click would.
        /// </summary>
        private void OnActivateClusterToTransferButtonDown()
        {
            if (EventSystem.current.currentSelectedGameObject == InfoButton.gameObject)
            {
                TransferToggle.OnPointerClick(new PointerEventData(EventSystem.current));
            }
        }
    }
}
