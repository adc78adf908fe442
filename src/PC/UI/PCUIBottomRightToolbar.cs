/*
 * Wires the bottom-right toolbar's toggles to the law tree, tech tree, districts (clusters) view,
 * tribe relations and scavenge/explore handler, and keeps each toggle in step with what it opens.
 * Initialize subscribes the handlers, removing most of them first so that repeated calls do not
 * add duplicates. Toggle changes show or hide their target. The managers and views report back
 * through ToggleView, EventShow or EventHide, which set the toggle without firing its change
 * event. Keyboard shortcuts act on the targets directly and are ignored while the matching content
 * lock is active. Opening the law or tech tree turns the scavenge toggle off, and opening
 * districts or scavenge raises the switch-to-tribes event. A save-state flag records whether
 * scavenge has been used this session, which hides its notification indicator.
 */
using UnityEngine;
using VM;
using PC.PCInput;
using PC.ContentLock;
using PC.UI.ContentLock;
using PC.SaveLoad;
using Zenject;

namespace PC.UI
{
	public class PCUIBottomRightToolbar : MonoBehaviour
	{
		[SerializeField]
		private PCUIBasicToggle LawTreeViewToggle;

		[SerializeField]
		private PCUIBasicToggle TechTreeViewToggle;

		[SerializeField]
		private PCUIBasicToggle ScavengeOrExploreToggle;

		[SerializeField]
		private PCUIScavengeOrExploreHandler ScavengeOrExploreHandler;

		[SerializeField]
		private PCUIBasicToggle DistrictsViewToggle;

		[SerializeField]
		private PCUIBasicToggle TribeRelationsViewToggle;

		[SerializeField]
		private VMEventVoid OpenTribeRelationsViewEvent;

		[SerializeField]
		private VMEventVoid CloseTribeRelationsViewEvent;

		[SerializeField]
		private VMEventVoid SwitchToTribesOnTollbar;

		[Inject]
		private PCUILawTreeManager LawTreeManager;

		[Inject]
		private PCUITechTreeManager TechTreeManager;

		[Inject]
		private IUIController UIController;

		[Inject]
		private PCUITribesInfoAndRelationsView TribesRelationsView;

		[Inject(Id = EViewType.Clusters)]
		private LazyInject<IView> ViewClusters;

		[Inject]
		private PCClusterManager ClusterManager;

		[Inject]
		private PCSaveSlotsManager SaveSlotsManager;

		[Inject]
		private IInputManager InputManager;

		[Inject]
		private PCContentLockManager ContentLockManager;

		[SerializeField]
		private PCBottomRightToolbarViewModel ButtonsViewModel;

		public void Initialize()
		{
			// InitializeToolbarState unsubscribes itself, so it runs once per subscription, when
			// the UI is first revealed.
			UIController.EventUiRevealedOnStart += InitializeToolbarState;
			DistrictsViewToggle.Initialize();
			TechTreeViewToggle.Initialize();
			LawTreeViewToggle.Initialize();
			TribeRelationsViewToggle.Initialize();
			ScavengeOrExploreToggle.Initialize();
			DistrictsViewToggle.OnValueChangedAction -= ClusterViewToggled;
			DistrictsViewToggle.OnValueChangedAction += ClusterViewToggled;
			TribeRelationsViewToggle.OnValueChangedAction -= TribeRelationsViewToggled;
			TribeRelationsViewToggle.OnValueChangedAction += TribeRelationsViewToggled;
			ScavengeOrExploreToggle.OnValueChangedAction -= ScavengeOrExploreToggled;
			ScavengeOrExploreToggle.OnValueChangedAction += ScavengeOrExploreToggled;
			// The clusters view is resolved here; its show and hide events are mirrored onto the
			// districts toggle and the buttons view model.
			ViewClusters.Value.EventHide -= ClusterViewHideWithoutNotify;
			ViewClusters.Value.EventHide += ClusterViewHideWithoutNotify;
			ViewClusters.Value.EventShow -= ClusterViewShowWithoutNotify;
			ViewClusters.Value.EventShow += ClusterViewShowWithoutNotify;
			TechTreeViewToggle.OnValueChangedAction -= TechTreeViewToggled;
			TechTreeViewToggle.OnValueChangedAction += TechTreeViewToggled;
			TechTreeManager.ToggleView += TechTreeViewToggleWithoutNotify;
			LawTreeViewToggle.OnValueChangedAction -= LawTreeViewToggled;
			LawTreeViewToggle.OnValueChangedAction += LawTreeViewToggled;
			LawTreeManager.ToggleView += LawTreeViewToggleWithoutNotify;
			TribesRelationsView.ToggleView += TribeRelationsViewToggleWithoutNotify;
			// A show request from the cluster state turns the districts toggle on, and that fires
			// ClusterViewToggled, which shows the view.
			ClusterManager.GetState().EventNonSerializedClusterViewShowRequested -= ClusterViewShow;
			ClusterManager.GetState().EventNonSerializedClusterViewShowRequested += ClusterViewShow;
			ScavengeOrExploreHandler.Initialize();
			InputManager.EventToggleLawTreeButtonDown -= OnToggleLawTreeButtonDown;
			InputManager.EventToggleLawTreeButtonDown += OnToggleLawTreeButtonDown;
			InputManager.EventToggleTechTreeButtonDown -= OnToggleTechTreeButtonDown;
			InputManager.EventToggleTechTreeButtonDown += OnToggleTechTreeButtonDown;
			InputManager.EventToggleDistrictsButtonDown -= OnToggleDistrictsButtonDown;
			InputManager.EventToggleDistrictsButtonDown += OnToggleDistrictsButtonDown;
			// The toggle listens for an unlock only when it carries a content lock component.
			PCUISelectableContentLock component = TribeRelationsViewToggle.GetComponent<PCUISelectableContentLock>();
			if (component)
			{
				component.EventSelectableUnlocked -= ForceRefreshButtonsViewModel;
				component.EventSelectableUnlocked += ForceRefreshButtonsViewModel;
			}
		}

		private void InitializeToolbarState()
		{
			UIController.EventUiRevealedOnStart -= InitializeToolbarState;
			// The indicator stays hidden if scavenge was already used this session.
			ButtonsViewModel.ExplorationScavengeNotificationIndicatorHidden = SaveSlotsManager.GetState().ScavengeUsedThisSession;
		}

		private void ForceRefreshButtonsViewModel()
		{
			if (ButtonsViewModel)
			{
				ButtonsViewModel.Refresh();
			}
			// After the first unlock refresh the handler removes itself, so later unlocks are not
			// handled.
			UnbindFromContentLockButtons();
		}

		private void UnbindFromContentLockButtons()
		{
			PCUISelectableContentLock component = TribeRelationsViewToggle.GetComponent<PCUISelectableContentLock>();
			if (component)
			{
				component.EventSelectableUnlocked -= ForceRefreshButtonsViewModel;
			}
		}

		private void OnDestroy()
		{
			// Unsubscribing is skipped while the game is reloading or quitting.
			if (!PCGameController.gameReloadingOrQuitting)
			{
				DistrictsViewToggle.OnValueChangedAction -= ClusterViewToggled;
				ViewClusters.Value.EventHide -= ClusterViewHideWithoutNotify;
				ViewClusters.Value.EventShow -= ClusterViewShowWithoutNotify;
				TechTreeViewToggle.OnValueChangedAction -= TechTreeViewToggled;
				TechTreeManager.ToggleView -= TechTreeViewToggleWithoutNotify;
				LawTreeViewToggle.OnValueChangedAction -= LawTreeViewToggled;
				LawTreeManager.ToggleView -= LawTreeViewToggleWithoutNotify;
				TribeRelationsViewToggle.OnValueChangedAction -= TribeRelationsViewToggled;
				ScavengeOrExploreToggle.OnValueChangedAction -= ScavengeOrExploreToggled;
				TribesRelationsView.ToggleView -= TribeRelationsViewToggleWithoutNotify;
				InputManager.EventToggleLawTreeButtonDown -= OnToggleLawTreeButtonDown;
				InputManager.EventToggleTechTreeButtonDown -= OnToggleTechTreeButtonDown;
				InputManager.EventToggleDistrictsButtonDown -= OnToggleDistrictsButtonDown;
				ClusterManager.GetState().EventNonSerializedClusterViewShowRequested -= ClusterViewShow;
				UnbindFromContentLockButtons();
			}
		}

		public void LawTreeViewToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				LawTreeManager.Show();
				// Setting isOn with notification fires ScavengeOrExploreToggled with false, so the
				// scavenge handler is deselected too.
				ScavengeOrExploreToggle.Toggle.isOn = false;
			}
			else
			{
				LawTreeManager.Hide();
			}
		}

		private void OnToggleLawTreeButtonDown()
		{
			// The law tree key does nothing while the bottom-right buttons are hidden by a content
			// lock.
			if (ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.HideBottomRightButtons))
			{
				return;
			}
			// The key toggles the manager directly rather than the toggle.
			if (LawTreeManager.IsShown)
			{
				LawTreeManager.Hide();
				return;
			}
			LawTreeManager.Show();
			ScavengeOrExploreToggle.Toggle.isOn = false;
		}

		private void ClusterViewHideWithoutNotify()
		{
			DistrictsViewToggle.Toggle.SetIsOnWithoutNotify(value: false);
			ButtonsViewModel.OnClustersViewShown(isShown: false);
		}

		private void ClusterViewShowWithoutNotify()
		{
			DistrictsViewToggle.Toggle.SetIsOnWithoutNotify(value: true);
			ButtonsViewModel.OnClustersViewShown(isShown: true);
		}

		private void ClusterViewShow()
		{
			// Setting isOn with notification fires ClusterViewToggled, which shows the view.
			DistrictsViewToggle.Toggle.isOn = true;
		}

		private void TechTreeViewToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				TechTreeManager.Show();
				ScavengeOrExploreToggle.Toggle.isOn = false;
			}
			else
			{
				TechTreeManager.Hide();
			}
		}

		private void OnToggleTechTreeButtonDown()
		{
			if (ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.NoTechTree))
			{
				return;
			}
			if (TechTreeManager.IsShown)
			{
				TechTreeManager.Hide();
				return;
			}
			TechTreeManager.Show();
			ScavengeOrExploreToggle.Toggle.isOn = false;
		}

		private void TechTreeViewToggleWithoutNotify(bool active)
		{
			TechTreeViewToggle.Toggle.SetIsOnWithoutNotify(active);
		}

		private void LawTreeViewToggleWithoutNotify(bool active)
		{
			LawTreeViewToggle.Toggle.SetIsOnWithoutNotify(active);
		}

		private void TribeRelationsViewToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				OpenTribeRelationsViewEvent.Invoke();
			}
			else
			{
				CloseTribeRelationsViewEvent.Invoke();
			}
		}

		private void TribeRelationsViewToggleWithoutNotify(bool active)
		{
			TribeRelationsViewToggle.Toggle.SetIsOnWithoutNotify(active);
		}

		/// <summary>
		/// The handler is told about both selecting and deselecting.
		/// </summary>
		private void ScavengeOrExploreToggled(PCUIBasicToggle a, bool active)
		{
			ScavengeOrExploreHandler.ScavengeOrExploreSelected(active);
			// The first toggle change of the session, on or off, sets the flag and hides the
			// indicator; every later change skips this block.
			if (!SaveSlotsManager.GetState().ScavengeUsedThisSession)
			{
				SaveSlotsManager.GetState().ScavengeUsedThisSession = true;
				ButtonsViewModel.ExplorationScavengeNotificationIndicatorHidden = true;
			}
			if (active)
			{
				SwitchToTribesOnTollbar.Invoke();
			}
		}

		private void ClusterViewToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				ViewClusters.Value.Show();
				SwitchToTribesOnTollbar.Invoke();
			}
			else
			{
				ViewClusters.Value.Hide();
			}
		}

		private void OnToggleDistrictsButtonDown()
		{
			// Under the NoDistricts lock the key is ignored; otherwise the view is flipped
			// according to IsActiveView.
			if (!ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.NoDistricts))
			{
				if (ViewClusters.Value.IsActiveView())
				{
					ViewClusters.Value.Hide();
					return;
				}
				ViewClusters.Value.Show();
				SwitchToTribesOnTollbar.Invoke();
			}
		}

		public void ToggleToolbarVisibility()
		{
			// The new state comes from activeInHierarchy, so under an inactive parent a call sets
			// this object active rather than inactive.
			base.gameObject.SetActive(!base.gameObject.activeInHierarchy);
		}
	}
}
