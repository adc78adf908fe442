/*
 * Wraps the emblem view in a clickable button. Initialize routes clicks to ClickAction and then
 * SimpleClickAction, and prepares the tooltip. SetTribeEmblem must come before SetTooltip, since
 * the tooltip reads the stored emblem's tribe.
 */
using PC.Citizens;
using UnityEngine;
using UnityEngine.UI;
using VM;

namespace PC.UI
{
	public class PCUICitizenTribeIdeologyEmblemButton : MonoBehaviour
	{
		PCCitizenTribeIdeologyEmblem Emblem;
		IWorkforceProvider WorkforceProvider;
		[SerializeField] Button Button;
		[SerializeField] PCUICitizenTribeIdeologyEmblem UIEmblem;
		[SerializeField] public VMFixedTooltip Tooltip;
		[HideInInspector] public System.Action<PCUICitizenTribeIdeologyEmblemButton> ClickAction;
		public System.Action SimpleClickAction;

		public void SetTooltip(IWorkforceProvider workforce)
        {
			WorkforceProvider = workforce;
			var cutContent = Tooltip.Content<PCUITooltipContentWorkforceCitizen>();
			cutContent.SetupForTribe(Emblem.GetTribe, WorkforceProvider);
			Tooltip.SetActions(cutContent.ForcedCalbacksCall, null);
		}

		public void Initialize()
        {
			// Clearing first leaves exactly one click listener after repeated Initialize calls.
			Button.onClick.RemoveAllListeners();
			Button.onClick.AddListener(OnButtonClick);

			Tooltip.Content<PCUITooltipContentWorkforceCitizen>().Initialize();
		}

		void OnButtonClick()
		{
			ClickAction?.Invoke(this);
			SimpleClickAction?.Invoke();
		}

		public void SetTribeEmblem(PCCitizenTribeIdeologyEmblem emblem, bool isOn)
		{
			Emblem = emblem;
			// Passes isOn straight through, with justBackground left at its default of false.
			UIEmblem.SetTribeEmblem(Emblem, isOn);
		}

		public PCCitizenTribeIdeologyEmblem GetTribeEmblem()
        {
			return Emblem;
        }

		public void SetInteractable(bool interactable)
        {
			Button.interactable = interactable;
        }
	}
}
