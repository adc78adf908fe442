/*
 * Abstract base for assets that open a UI destination from a hyperlink. Every public entry point
 * first checks IsExecutable: the subclass's content lock type must be inactive and no event window
 * may be open. PrepareExecution then hides open windows and view panels, and only after that does
 * the subclass's Execute receive the child destination and targets. The Try methods return false
 * when blocked and true once Execute has been called.
 */
using PC.ContentLock;
using PC.Extensions;
using PC.Hyperlinks;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
	public abstract class PCUIHyperlinkExecutor : VMSerializableScriptableObject
	{
		[Inject]
		private PCContentLockManager ContentLockManager;

		[Inject]
		private IUIController UIController;

		public abstract PCDataHyperlinksTuple.EDestination Target { get; }

		protected abstract PCContentLockManagerState.EContentLockType ContentLockTypeTarget { get; }

		protected abstract void Execute(PCDataHyperlinksTuple.EChildDestination destination, params string[] childTargets);

		public bool HasContentLock()
		{
			return ContentLockManager.IsLockTypeActive(ContentLockTypeTarget);
		}

		/// <summary>
		/// A non-empty contextChildId replaces the asset's own ChildId as the single child target.
		/// </summary>
		public virtual bool TryExecuteHyperlinkByAsset(PCHyperlinkAsset hyperlink, string contextChildId = null)
		{
			if (!IsExecutable())
			{
				return false;
			}
			PrepareExecution();
			Execute(hyperlink, contextChildId.IsNullOrEmpty() ? hyperlink.ChildId : contextChildId);
			return true;
		}

		/// <summary>
		/// Forwards contextChildIds unchanged, without falling back to the asset's ChildId.
		/// </summary>
		public virtual bool TryExecuteHyperlinkByAsset(PCHyperlinkAsset hyperlink, string[] contextChildIds = null)
		{
			if (!IsExecutable())
			{
				return false;
			}
			PrepareExecution();
			Execute(hyperlink, contextChildIds);
			return true;
		}

		public virtual bool TryExecuteHyperlinkByDestination(PCDataHyperlinksTuple.EChildDestination destination, string[] childTargets)
		{
			if (!IsExecutable())
			{
				return false;
			}
			PrepareExecution();
			Execute(destination, childTargets);
			return true;
		}

		public bool IsExecutable()
		{
			return !HasContentLock() && !UIController.EventWindowActive();
		}

		/// <summary>
		/// Tech tree and law tree executors keep their own window type visible while the other
		/// windows are hidden. Any other executor passes the enum's default value.
		/// </summary>
		private void PrepareExecution()
		{
			IUIController.EWindowTypeToNotHide eWindowTypeToHide = default(IUIController.EWindowTypeToNotHide);
			if (this is PCUIHyperlinkExecutorTechTree)
			{
				eWindowTypeToHide = IUIController.EWindowTypeToNotHide.Technologies;
			}
			else if (this is PCUIHyperlinkExecutorLawTree)
			{
				eWindowTypeToHide = IUIController.EWindowTypeToNotHide.Laws;
			}
			if (UIController.AnyWindowActive())
			{
				UIController.HideWindows(eWindowTypeToHide);
			}
			UIController.HideViewPanels();
		}

		/// <summary>
		/// Takes the child destination from the asset and forwards to the subclass's abstract
		/// Execute.
		/// </summary>
		private void Execute(PCHyperlinkAsset hyperlink, params string[] childTargets)
		{
			Execute(hyperlink.ChildDestination, childTargets);
		}

		/// <summary>
		/// A destination not listed here returns an unlocalized placeholder built from the enum
		/// name.
		/// </summary>
		public string GetTargetLocalizedName()
		{
			return Target switch
			{
				PCDataHyperlinksTuple.EDestination.PC_TechTreeView => LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_TechTreeViewHeader.GetTranslationFromId(), 
				PCDataHyperlinksTuple.EDestination.PC_BuildingMenuView => LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_HyperlinkGeneratedTarget_BuildingMenu.GetTranslationFromId(), 
				PCDataHyperlinksTuple.EDestination.PC_LawTreeView => LocalizationStaticKeys.LAW_LawWindowTitle.GetTranslationFromId(), 
				PCDataHyperlinksTuple.EDestination.PC_StorageTaskView => LocalizationStaticKeys.BUILDINGPANEL_ShowStorageTaskListButtonLabel.GetTranslationFromId(), 
				_ => "To localize: " + Target, 
			};
		}
	}
}
