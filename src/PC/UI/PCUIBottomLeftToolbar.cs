/*
 * Wires the bottom-left toolbar's toggles to the task list, cluster info, storage tasks and
 * needs-filter panels, and keeps each toggle in step with its panel. Initialize must run before
 * use, because it supplies the needs-filter panel, initializes the toggles and the task list view,
 * and subscribes the handlers. Turning a toggle on or off shows or hides its panel. When a panel
 * reports a change through ToggleView, the toggle is set without firing its own change event,
 * which avoids a show/hide loop. The needs filter is driven both through the lazily resolved view
 * and through the panel, from category clicks and from the filters input key.
 */
using UnityEngine;
using VM;
using PC.PCInput;
using PC.Citizens.Needs;
using PC.Citizens;
using Zenject;

namespace PC.UI
{
	public class PCUIBottomLeftToolbar : MonoBehaviour
	{
		[SerializeField]
		private VMEventVoid SwitchToTribesOnTollbar;

		[SerializeField]
		private PCUIBasicToggle TaskListViewToggle;

		[SerializeField]
		private PCUIBasicToggle ClusterInfoViewToggle;

		[SerializeField]
		private PCUIBasicToggle StorageTasksInfoToggle;

		/// <summary>
		/// Resolved on the first access to Value.
		/// </summary>
		[Inject(Id = EViewType.NeedsFilter)]
		private LazyInject<IView> ViewNeedsFilter;

		/// <summary>
		/// Not set in the inspector; Initialize assigns it.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private PCUINeedFilterView NeedsFilterViewPanel;

		[SerializeField]
		private PCUITaskListView TaskListView;

		[SerializeField]
		private PCUIClusterInfoSidePanelView ClusterInfoPanelView;

		[SerializeField]
		private PCUIStorageTasksView StorageTasksInfoPanelView;

		[SerializeField]
		private PCBottomLeftToolbarViewModel BottomLeftToolbarViewModel;

		[Inject]
		private IInputManager InputManager;

		public void Initialize(PCUINeedFilterView needsFilterViewPanel)
		{
			NeedsFilterViewPanel = needsFilterViewPanel;
			TaskListViewToggle.Initialize();
			ClusterInfoViewToggle.Initialize();
			StorageTasksInfoToggle.Initialize();
			TaskListView.Initialize();
			BottomLeftToolbarViewModel.Initialize(TaskListView.TaskListViewModel);
			NeedsFilterViewPanel.OnTogglesValueChangedAction -= NeedsFilterViewToggleValueChanged;
			NeedsFilterViewPanel.OnTogglesValueChangedAction += NeedsFilterViewToggleValueChanged;
			TaskListViewToggle.OnValueChangedAction -= TaskListViewToggled;
			TaskListViewToggle.OnValueChangedAction += TaskListViewToggled;
			TaskListView.ToggleView += TaskListViewToggleWithoutNotify;
			ClusterInfoViewToggle.OnValueChangedAction -= ClusterInfoViewToggled;
			ClusterInfoViewToggle.OnValueChangedAction += ClusterInfoViewToggled;
			ClusterInfoPanelView.ToggleView += ClusterInfoViewToggleWithoutNotify;
			StorageTasksInfoToggle.OnValueChangedAction -= StorageTasksInfoToggled;
			StorageTasksInfoToggle.OnValueChangedAction += StorageTasksInfoToggled;
			StorageTasksInfoPanelView.ToggleView += StorageTasksInfoToggleWithoutNotify;
			InputManager.EventToggleFiltersButtonDown -= OnToggleFiltersButtonDown;
			InputManager.EventToggleFiltersButtonDown += OnToggleFiltersButtonDown;
		}

		private void OnDestroy()
		{
			if (InputManager != null)
			{
				InputManager.EventToggleFiltersButtonDown -= OnToggleFiltersButtonDown;
			}
			// Casting to object tests the plain reference and skips Unity's destroyed-object
			// check, so cleanup still runs if the component was already destroyed.
			if ((object)TaskListView != null)
			{
				TaskListView.ToggleView -= TaskListViewToggleWithoutNotify;
				TaskListView.Uninstall();
				TaskListView = null;
			}
			if ((object)NeedsFilterViewPanel != null)
			{
				NeedsFilterViewPanel.OnTogglesValueChangedAction -= NeedsFilterViewToggleValueChanged;
				NeedsFilterViewPanel.Uninstall();
				NeedsFilterViewPanel = null;
			}
			// The remaining unsubscriptions are skipped while the game is reloading or quitting.
			if (!PCGameController.gameReloadingOrQuitting)
			{
				TaskListViewToggle.OnValueChangedAction -= TaskListViewToggled;
				ClusterInfoViewToggle.OnValueChangedAction -= ClusterInfoViewToggled;
				ClusterInfoPanelView.ToggleView -= ClusterInfoViewToggleWithoutNotify;
				StorageTasksInfoToggle.OnValueChangedAction -= StorageTasksInfoToggled;
				StorageTasksInfoPanelView.ToggleView -= StorageTasksInfoToggleWithoutNotify;
			}
		}

		public void IssueCategoryClicked(PCCitizenStatusCategoryAsset category)
		{
			// Passes a null tribe, so only the category is applied.
			SetAndShowNeedsFilterView(category, null);
		}

		public void SetAndShowNeedsFilterView(PCCitizenStatusCategoryAsset category, PCCitizenTribe tribe)
		{
			// When the view is already open, clicking the same category closes it, and a different
			// category swaps the filters in place.
			if (ViewNeedsFilter.Value.IsActiveView())
			{
				if (NeedsFilterViewPanel.ActiveCategory == category)
				{
					NeedsFilterViewToggled(active: false);
					return;
				}
				NeedsFilterViewPanel.SetFiltersAndShow(category, tribe);
			}
			else
			{
				ViewNeedsFilter.Value.Show();
				NeedsFilterViewPanel.SetFiltersAndShow(category, tribe);
			}
		}

		private void NeedsFilterViewToggled(bool active)
		{
			if (active)
			{
				ViewNeedsFilter.Value.Show();
				NeedsFilterViewPanel.Show();
				// Opening the filter also raises the event that switches the toolbar to tribes.
				SwitchToTribesOnTollbar.Invoke();
			}
			else
			{
				ViewNeedsFilter.Value.Hide();
				NeedsFilterViewPanel.Hide();
				ViewNeedsFilter.Value.Hide();
			}
		}

		private void NeedsFilterViewToggleValueChanged()
		{
			// A change to any filter toggle makes sure the filter view is shown.
			ViewNeedsFilter.Value.Show();
		}

		private void OnToggleFiltersButtonDown()
		{
			// The choice follows the panel's IsShown, not the view's IsActiveView.
			if (NeedsFilterViewPanel.IsShown)
			{
				ViewNeedsFilter.Value.Hide();
				NeedsFilterViewPanel.Hide();
				ViewNeedsFilter.Value.Hide();
			}
			else
			{
				ViewNeedsFilter.Value.Show();
				NeedsFilterViewPanel.Show();
				SwitchToTribesOnTollbar.Invoke();
			}
		}

		private void TaskListViewToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				TaskListView.Show();
			}
			else
			{
				TaskListView.Hide();
			}
		}

		private void TaskListViewToggleWithoutNotify(bool active)
		{
			// SetIsOnWithoutNotify keeps TaskListViewToggled from calling Show or Hide again.
			TaskListViewToggle.Toggle.SetIsOnWithoutNotify(active);
		}

		private void ClusterInfoViewToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				ClusterInfoPanelView.Show();
			}
			else
			{
				ClusterInfoPanelView.Hide();
			}
		}

		private void ClusterInfoViewToggleWithoutNotify(bool active)
		{
			ClusterInfoViewToggle.Toggle.SetIsOnWithoutNotify(active);
		}

		private void StorageTasksInfoToggled(PCUIBasicToggle a, bool active)
		{
			if (active)
			{
				// Turning the toggle on shows tasks for a null storage instance.
				StorageTasksInfoPanelView.ShowTasksForStorageInstance(null);
			}
			else
			{
				StorageTasksInfoPanelView.Hide();
			}
		}

		private void StorageTasksInfoToggleWithoutNotify(bool active)
		{
			StorageTasksInfoToggle.Toggle.SetIsOnWithoutNotify(active);
		}
	}
}
