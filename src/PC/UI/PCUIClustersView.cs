/*
 * Runs the districts overlay that sits behind two injected views: the clusters view and the
 * needs-filter statuses view. Initialize subscribes to both views, so showing either one picks the
 * cluster nearest the camera target and shows this overlay, and hiding either one hides it. The
 * window model keeps a left (base) cluster and a right (transfer target) cluster. In transfer
 * mode, each change to either side is wrapped in a transfer-closed and transfer-ready event pair.
 * Show and Hide add and remove the district-divide key handler, and they zoom the camera out and
 * back unless OnStatusesModeToggled is swapping views. Unbind detaches every subscription.
 */
using System.Linq;
using PC.ViewModels;
using PC.TerrainGrid;
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.MVVM;
using Zenject;
using System.Collections;
using PC.Laws;

namespace PC.UI
{
    public class PCUIClustersView : PCUIViewOverlay
	{
		[Inject] private PCClusterManager ClusterManager = default;
		[Inject] private PCLawManager LawManager = default;
		[Inject(Id = EViewType.Clusters)] private LazyInject<IView> ViewClusters = default;
		[Inject(Id = EViewType.NeedsFilter)] private LazyInject<IView> ViewFilters = default;
		[Inject] private PCBuildingManager BuildingManager = default;
		[Inject] private PCTerrainGridSelectionController GridSelectionController = default;
		[Inject] private LazyInject<PCClusterController> ClusterController;
		[Inject] protected PCUICursorSimulator CursorSimulator = default;
		[Inject] private PCClusterDivideSelectionController ClusterDivideSelectionController = default;
		[Inject] public IUIController UIController;

		[SerializeField] public PCClustersWindowViewModel WindowStateViewModel;

		public VMEventVoid EventClusterTransferReady;
		public VMEventVoid EventClusterTransferClosed;

		[SerializeField] private PCUIEventPCCluster ClusterSelectedEvent = default;
		[SerializeField] private PCUIEventPCCluster SecondaryClusterSelectedEvent = default;

		[SerializeField] private Toggle BoundariesToggle= default;
		[SerializeField] private Toggle StatusesToggle= default;

		[SerializeField] private PCDistrictViewModel BaseClusterViewModel = default;
		[SerializeField] private PCDistrictViewModel SecondaryClusterViewModel = default;

		[SerializeField, HideInInspector] private PCUINeedFilterView NeedsFilterViewPanel= default;
		[SerializeField] private GameObject EpidemicStatusForTransferPopup = default;

		private PCClustersWindowModel WindowStateModel = new PCClustersWindowModel();
		[SerializeField] private PCUIClusterTransferController TransferController = default;

		/// <summary>
		/// True only while OnStatusesModeToggled switches between the two views. While it is set,
		/// the camera zoom-out and the zoom restore are skipped.
		/// </summary>
		private bool ViewTypeChanged = false;

		private void SelectClosestClusterAndShowView()
		{
			// Selection goes through the serialized event rather than the model directly, so its
			// listeners decide how the base cluster is applied.
			SetBaseCluster(GetClosestCluster());
			ShowClustersView();
		}

		private void ShowClustersView()
		{
			Show();
			
			if (ViewTypeChanged)
			{
				return;
			}

			var camera = GridSelectionController.Get_Main_RTS_Camera;
			// Zooms out to the camera's maxZoom. Hide later restores the previous zoom.
			camera.SetTargetZoomPosition(camera.maxZoom, camera.LockCameraControll);

		}

		public bool StatusesActive => WindowStateModel.StatusesActive;

		private void SelectClosestClusterAndShowStatusesView()
		{
			SelectClosestClusterAndShowView();
			
			// The toggle may be unassigned. SetIsOnWithoutNotify keeps OnStatusesModeToggled from
			// firing again through the toggle.
			if (StatusesToggle)
			{
				StatusesToggle.SetIsOnWithoutNotify(true);
			}

			WindowStateModel.ActiveCategoryMode = PCClustersWindowModel.EClustersWindowMode.Statuses;
			NeedsFilterViewPanel.SetFiltersAndShow(null);
		}
		public void Initialize(PCUINeedFilterView needsFilterViewPanel)
		{
			NeedsFilterViewPanel = needsFilterViewPanel;

			// Each handler is removed before it is added, so calling Initialize more than once
			// leaves exactly one subscription per event.
			ViewClusters.Value.EventHide -= Hide;
			ViewClusters.Value.EventHide += Hide;
			ViewClusters.Value.EventShow -= SelectClosestClusterAndShowView;
			ViewClusters.Value.EventShow += SelectClosestClusterAndShowView;

			ViewFilters.Value.EventHide -= Hide;
			ViewFilters.Value.EventHide += Hide;
			ViewFilters.Value.EventShow -= SelectClosestClusterAndShowStatusesView;
			ViewFilters.Value.EventShow += SelectClosestClusterAndShowStatusesView;

			ClusterController.Value.EventTransferModeChanged -= HandleEventTransferModeChanged;
			ClusterController.Value.EventTransferModeChanged += HandleEventTransferModeChanged;

			WindowStateViewModel.Set(WindowStateModel);
		}

		private void SetBaseCluster(PCCluster cluster)
		{
			ClusterSelectedEvent?.Invoke(cluster);
		}

		/// <summary>
		/// Prefers the cluster whose range holds the camera's target tile, and otherwise falls back
		/// to the first cluster. The result is null when no clusters exist.
		/// </summary>
		private PCCluster GetClosestCluster()
		{
			if (GridSelectionController.GetCameraTargetTile() == null)
			{
				return ClusterManager.GetClusters().FirstOrDefault();
			}

			var cluster = ClusterManager.GetClusterWithTileInRange(GridSelectionController.GetCameraTargetTile());

			if (!cluster)
			{
				cluster = ClusterManager.GetClusters().FirstOrDefault();
			}

			return cluster;
		}

		private void HandleEventTransferModeChanged(bool active)
		{
			// When transfer mode turns off, the secondary selection is cleared by raising the
			// event with null.
			if (!active)
			{
				SecondaryClusterSelectedEvent?.Invoke(null);
			}
		}

		/// <summary>
		/// The swap waits on the transfer controller's callback. If that controller is inactive by
		/// then, nothing changes, including RightSideCluster. Passing null clears the right side.
		/// </summary>
		private void CloseOrChangeRightSideCluster(PCCluster cluster)
		{
			TransferController.WaitForSecondaryContainerFadeInAnimation(() =>
			 {
				 if (!TransferController.gameObject.activeInHierarchy)
				 {
					 return;
				 }

				 if(WindowStateViewModel.IsInTransferMode)
				 {
					 EventClusterTransferClosed?.Invoke();
				 }
				
				 WindowStateModel.RightSideCluster = cluster;
				 SecondaryClusterViewModel.Set(cluster);

				 if (WindowStateViewModel.IsInTransferMode)
				 {
					 EventClusterTransferReady?.Invoke();
				 }

			 });
		}

		private void CloseOrChangeLeftSideCluster(PCCluster cluster)
		{
			if (WindowStateViewModel.IsInTransferMode)
			{
				EventClusterTransferClosed?.Invoke();
			}

			WindowStateModel.LeftSideCluster = cluster;
			BaseClusterViewModel.Set(cluster);

			if (WindowStateViewModel.IsInTransferMode)
			{
				EventClusterTransferReady?.Invoke();
			}
		}

		/// <summary>
		/// If the new main cluster equals the right one, or cannot transfer with it, the right side
		/// is cleared first. For example, with left A and right B, selecting B clears the right
		/// side (deferred) and makes B the left side at once. Reselecting the current left cluster
		/// changes nothing else.
		/// </summary>
		public void OnMainClusterSelected(PCCluster cluster)
		{
			if (WindowStateModel.RightSideCluster)
			{
				if (WindowStateModel.RightSideCluster == cluster ||
				    !PCDistrictViewModel.IsTransferPossible(cluster, WindowStateModel.RightSideCluster, BuildingManager))
				{
					CloseOrChangeRightSideCluster(null);
				}
			}
			
			

			if (cluster == WindowStateModel.LeftSideCluster)
			{
				return;
			}

			CloseOrChangeLeftSideCluster(cluster);
			CheckTransferEpidemicStatusAndEnablePopup();
		}
		

		
		/// <summary>
		/// The given cluster is selected after Show is called, so it is applied after the show
		/// handler's camera-based pick. A null cluster leaves that pick in place.
		/// </summary>
		public void OnOpenMigrationsWithCluster(PCCluster cluster)
		{
			ViewClusters.Value.Show();
			
			if (cluster)
			{
				SetBaseCluster(cluster);
			}
		}

		/// <summary>
		/// Behaves like a toggle. Picking the current right cluster deselects it, picking the left
		/// cluster is ignored, and any other cluster becomes the right side.
		/// </summary>
		public void SelectClusterForTransfer(PCCluster cluster)
		{
			if (WindowStateModel.RightSideCluster == cluster)
			{
				CloseOrChangeRightSideCluster(null);
			}
			else if (WindowStateModel.LeftSideCluster != cluster)
			{
				CloseOrChangeRightSideCluster(cluster);
			}

			CheckTransferEpidemicStatusAndEnablePopup();
		}

		/// <summary>
		/// The popup is visible only in migration mode and only when either side has at least one
		/// sick citizen. A null side counts as having none.
		/// </summary>
		private void CheckTransferEpidemicStatusAndEnablePopup()
		{
			if (!WindowStateViewModel.MigrationsActive)
			{
				EpidemicStatusForTransferPopup.TrySetActive(false);
				return;
			}

			bool leftHasSick = WindowStateModel.LeftSideCluster && 
							   WindowStateModel.LeftSideCluster.ClusterCitizenManager.GetTotalSickCitizens() > 0;
			bool rightHasSick = WindowStateModel.RightSideCluster && 
								WindowStateModel.RightSideCluster.ClusterCitizenManager.GetTotalSickCitizens() > 0;
			
			bool isVisible = leftHasSick || rightHasSick;
			EpidemicStatusForTransferPopup.TrySetActive(isVisible);
		}

		/// <summary>
		/// Transfer state and the left side are cleared before base.Hide runs.
		/// </summary>
		public override void Hide()
		{
			CloseClusterTransferIfNeeded();
			
			WindowStateModel.LeftSideCluster = null;
			CursorSimulator.DeactivateCenteredCursor(gameObject);
			
			if(LawManager.DistrictAdministrationSupported)
			{
				InputManager.ToggleClusterDivideModeButtonDown -= OnToggleClusterDividingModeButtonDown;
			}
			base.Hide();
			
			if (ViewTypeChanged)
			{
				return;
			}

			// The zoom restore is delayed by 0.01 seconds on a timer that ignores time scale, so
			// it still runs while the game is paused.
			LeanTween.delayedCall(
				gameObject, 
				0.01f, 
				RestorePreviousCameraZoomPosition)
				.setIgnoreTimeScale(true);
		}

		private void RestorePreviousCameraZoomPosition()
		{
			var camera = GridSelectionController.Get_Main_RTS_Camera;
			camera.RestorePreviousZoomPosition(false);
		}

		/// <summary>
		/// Unlike CloseOrChangeRightSideCluster, this clears the model's right side immediately and
		/// leaves the secondary view model as it is.
		/// </summary>
		private void CloseClusterTransferIfNeeded()
		{
			if (WindowStateViewModel.IsInTransferMode)
			{
				EventClusterTransferClosed?.Invoke();
			}
			
			WindowStateModel.RightSideCluster = null;
		}
		
		public void OnMigrationModeToggled(bool active)
		{
			if (!active)
			{
				CloseClusterTransferIfNeeded();
				EpidemicStatusForTransferPopup.TrySetActive(false);
			}
			else
			{
				CheckTransferEpidemicStatusAndEnablePopup();
			}
		}

		/// <summary>
		/// Turning the toggle off only matters while divide editing is active. Otherwise the divide
		/// toggle runs one frame later.
		/// </summary>
		public void OnBoundariesModeToggled(bool active)
		{
			if (!active && !ClusterDivideSelectionController.IsActiveEditing())
				return;
			
			StartCoroutine(OnToggleClusterDividingModeButtonDownFrameDelayed);
		}
		
		/// <summary>
		/// Each read of this property creates a new enumerator that waits one frame and then
		/// toggles divide mode.
		/// </summary>
		private IEnumerator OnToggleClusterDividingModeButtonDownFrameDelayed
		{
			get
			{
				yield return null;
				ClusterDivideSelectionController.OnToggleClusterDividingModeButtonDown();
			}
		}

		/// <summary>
		/// Every Show adds the divide-key handler, so each Show must be matched by a Hide to keep a
		/// single subscription.
		/// </summary>
		public override void Show()
		{
			UIController.HideInfoPanels(gameObject, false);
			CursorSimulator.ActivateCenteredCursor(gameObject);
			
			
			if(LawManager.DistrictAdministrationSupported)
			{
				InputManager.ToggleClusterDivideModeButtonDown += OnToggleClusterDividingModeButtonDown;
			}
			
			base.Show();
			CheckTransferEpidemicStatusAndEnablePopup();
		}

		public void HideClustersView()
		{
			ViewClusters.Value.Hide();
			ViewFilters.Value.Hide();
		}

		/// <summary>
		/// When the toggle is assigned, it is forced on and its listeners are invoked with true, as
		/// if clicked. Without a toggle, the divide controller is called directly.
		/// </summary>
		private void OnToggleClusterDividingModeButtonDown()
		{
			if (!LawManager.GetState().IsAvailableDistrictAdministration)
				return;
			
			if (BoundariesToggle)
			{
				BoundariesToggle.SetIsOnWithoutNotify(true);
				BoundariesToggle.onValueChanged.Invoke(true);
				return;
			}

			ClusterDivideSelectionController.OnToggleClusterDividingModeButtonDown();
		}

		public void OnStatusesModeToggled(bool active)
		{
			ViewTypeChanged = true;
			
			if (active)
			{
				ViewFilters.Value.Show();
				
			}
			else
			{
				
				ViewClusters.Value.Show();
			}

			ViewTypeChanged = false;
		}

		/// <summary>
		/// The filters view is detached inside the clusters-view guard, so it is assumed to be
		/// present whenever the clusters view is.
		/// </summary>
		public override void Unbind()
		{
			if ((ViewClusters!=null) && (ViewClusters.Value != null))
			{
				ViewClusters.Value.EventHide -= Hide;
				ViewClusters.Value.EventShow -= SelectClosestClusterAndShowView;

				ViewFilters.Value.EventHide -= Hide;
				ViewFilters.Value.EventShow -= SelectClosestClusterAndShowStatusesView;
				
			}

			if ((ClusterController!=null) && (ClusterController.Value != null))
			{
				ClusterController.Value.EventTransferModeChanged -= HandleEventTransferModeChanged;
			}

			if (InputManager != null)
			{
				InputManager.ToggleClusterDivideModeButtonDown -= OnToggleClusterDividingModeButtonDown;
			}

			ViewFilters = null;
			ViewClusters = null;
			ClusterController = null;

			UIController = null;

			base.Unbind();
		}

	}
}
