/*
 * Wires up and relays commands to the pieces of the bottom toolbar. Initialize hands the UI
 * controller to the buildings toolbar and the tribe buttons, and initializes the game functions
 * toolbar. The other calls either forward to those pieces or show and hide panels while a window
 * is open. Uninstall clears the tribe leader list and tears down the buildings toolbar.
 */
using System.Collections.Generic;
using PC.ViewModels;
using UnityEngine;

namespace PC.UI
{
	public class PCUIBottomToolbarController : MonoBehaviour
	{
		[SerializeField] private PCUIBuildingsToolbarView BuildingsToolbarView = default;
		[SerializeField] private PCUIGameFunctionsToolbar GameFunctionsToolbar = default;
		[SerializeField] private PCUIHUDTribeButtonsView HUDTribeButtons = default;
		[SerializeField] private List<GameObject> TribeLeadersComponents = new List<GameObject>();
		[SerializeField] private GameObject BottomPanel = default;

		[SerializeField] private GameObject CommentsHistoryGameObject = default;
		[SerializeField] private PCCitizenLeaderCommentViewModel LeaderCommentViewModel = default;
		[SerializeField] public PCUILeadersContextCommentsManager ContextCommentsManager = default;
		[SerializeField] public RectTransform HyperlinkContainer = default;
		[SerializeField] public PCUIHyperlink Hyperlink = default;

		public void Initialize(PCUIController uiController)
		{
			BuildingsToolbarView.Initialize(uiController);
			GameFunctionsToolbar.Initialize();
			HUDTribeButtons.Initialize(uiController);
		}

		/// <summary>
		/// The tribe leader list becomes null here, so DisableTribeLeadersComponentsOnWindowActive
		/// must not be called after Uninstall.
		/// </summary>
		public void Uninstall()
		{
			TribeLeadersComponents = null;
			BuildingsToolbarView.Uninstall();
		}

		public bool AnyTransitionWindowToggleActive => GameFunctionsToolbar.AnyTransitionWindowToggleActive;

		public void TutorialLockOnNotification(bool state)
		{
			GameFunctionsToolbar.TutorialLockOnNotification(state);
		}

		/// <summary>
		/// The flag is inverted: passing true, meaning a window is open, hides the panel.
		/// </summary>
		public void DisableBottomPanelOnWindowActive(bool active)
		{
			BottomPanel.SetActive(!active);
		}
	
		/// <summary>
		/// Each listed object is hidden while a window is active and shown again when the flag is
		/// false.
		/// </summary>
		public void DisableTribeLeadersComponentsOnWindowActive(bool active)
		{
			foreach (GameObject tribeLeaderComponents in TribeLeadersComponents)
			{
				tribeLeaderComponents.SetActive(!active);
			}
		}

		public bool GetIsCommentsHistoryActiveSelf()
		{
			return CommentsHistoryGameObject.activeSelf;
		}

		public void SetLeaderCommentModel(PCCitizenLeaderCommentModel commentModel)
		{
			LeaderCommentViewModel.Set(commentModel);
		}
	}
}
