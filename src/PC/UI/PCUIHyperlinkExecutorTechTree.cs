/*
 * Hyperlink executor for the tech tree view, blocked by the tech tree content lock. Only perk
 * destinations do anything: the first child target is looked up as a perk id, and the tech tree
 * opens focused on that perk.
 */
using PC.ContentLock;
using PC.TechTree;
using UnityEngine;
using VM;
using Zenject;
using static PC.ContentLock.PCContentLockManagerState;
using static PCDataHyperlinksTuple;

namespace PC.UI
{
	[CreateAssetMenu(fileName = "PCUIHyperlinkExecutorTechTree", menuName = "PC/UI/Hyperlink/Executor/TechTree")]
	public class PCUIHyperlinkExecutorTechTree : PCUIHyperlinkExecutor
	{
		[Inject]
		private PCTechTreeManager TechTreeManager;

		[Inject]
		private PCUITechTreeManager UITechTreeManager;

		public override EDestination Target => EDestination.PC_TechTreeView;

		protected override EContentLockType ContentLockTypeTarget => EContentLockType.TechlTreeView;

		protected override void Execute(EChildDestination destination, params string[] childTargets)
		{
			if (destination == EChildDestination.PC_Perk)
			{
				// Requires at least one child target.
				PCTechTreePerk perkById = TechTreeManager.GetPerkById(childTargets[0]);
				UITechTreeManager.ShowTechTreeWithPerkFocus(perkById);
			}
		}
	}
}
