/*
 * Hyperlink executor that opens the tribe info window with a tribe selected, blocked by the tribe
 * panel content lock. The first child target is read either as a tribe id or as a one-based index
 * into the tribe list.
 */
using PC.Citizens;
using PC.ContentLock;
using UnityEngine;
using VM;
using Zenject;
using static PC.ContentLock.PCContentLockManagerState;
using static PCDataHyperlinksTuple;

namespace PC.UI
{
	[CreateAssetMenu(fileName = "PCUIHyperlinkExecutorTribePanel", menuName = "PC/UI/Hyperlink/Executor/TribePanel")]
	public class PCUIHyperlinkExecutorTribePanel : PCUIHyperlinkExecutor
	{
		[Inject]
		private PCUITribesInfoAndRelationsView TribeWindow;

		[Inject]
		private PCCitizenManager CitizenManager;

		public override EDestination Target => EDestination.PC_TribeView;

		protected override EContentLockType ContentLockTypeTarget => EContentLockType.TribePanel;

		protected override void Execute(EChildDestination destination, params string[] childTargets)
		{
			// Requires at least one child target.
			string childTarget = childTargets[0];
			PCCitizenTribe tribe = null;
			switch (destination)
			{
				case EChildDestination.PC_Tribe:
					{
						if (CitizenManager.TryGetTribeById(childTarget, out var foundTribe))
						{
							tribe = foundTribe;
						}
						break;
					}
				case EChildDestination.PC_TribeIndex:
					{
						// The index is one-based: "1" selects the first entry of GetTribes. Text
						// that does not parse leaves tribe null.
						if (int.TryParse(childTarget, out var tribeIndex))
						{
							tribe = CitizenManager.GetTribes()[tribeIndex - 1];
						}
						break;
					}
			}
			// The window opens only for a found, active tribe. Other destinations and failed
			// lookups do nothing.
			if (tribe && tribe.IsActive())
			{
				TribeWindow.ShowTribeInfoWindowWithTribeSelected(tribe);
			}
		}
	}
}
