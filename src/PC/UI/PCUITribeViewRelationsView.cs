/*
 * Shows which active tribes the current tribe counts as allies or enemies by filling two fixed
 * emblem lists and giving each emblem a tooltip built from inspector text templates. Refresh swaps
 * the tribe, redraws and subscribes RefreshRelations to the injected relation manager's
 * recalculation event, removing the earlier handler first so repeated refreshes do not stack it.
 * Emblems left over in either list are dimmed and their tooltips turned off.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using PC.Citizens;
using VM;

namespace PC.UI
{
    public class PCUITribeViewRelationsView : PCUIView
    {
	    [Inject] PCCitizenTribeRelationManager TribeRelationManager;
	    [SerializeField] TextMeshProUGUI HeaderLabel;
        
        [Header("Allies")]
        [SerializeField] TextMeshProUGUI AlliesLabel;
        [SerializeField] List<PCUICitizenTribeIdeologyEmblem> AlliesEmblems = new List<PCUICitizenTribeIdeologyEmblem>();

        [Header("Enemies")]
        [SerializeField] TextMeshProUGUI EnemiesLabel;
        [SerializeField] List<PCUICitizenTribeIdeologyEmblem> EnemiesEmblems = new List<PCUICitizenTribeIdeologyEmblem>();

        [Header("Tooltip")]
        [SerializeField, TextArea] string TooltipHeader;
        [SerializeField, TextArea] string TooltipText;

        /// <summary>
        /// Caches each emblem's tooltip once it has been filled, so the list-based DeactivateEmblem
        /// only touches tooltips of emblems shown at least once.
        /// </summary>
        Dictionary<PCUICitizenTribeIdeologyEmblem, VMFixedTooltip> EmblemsToTooltips = new Dictionary<PCUICitizenTribeIdeologyEmblem, VMFixedTooltip>();
        PCCitizenTribe Tribe;

        public void Initialize()
        {
            HeaderLabel.SetText("Relations");
            AlliesLabel.SetText("Allies");
            EnemiesLabel.SetText("Enemies");

        }

        public void Refresh(PCCitizenTribe tribe)
        {
	        RemoveSubscriptions();
            Tribe = tribe;
            RefreshRelations();
            // Without an injected manager no handler is attached, and the view changes only on the
            // next Refresh.
            if (TribeRelationManager)
            {
	            TribeRelationManager.EventRelationsCalculate += RefreshRelations;
            }
        }

        public void RefreshRelations()
        {
            int alliesCount = 0;
            int enemiesCount = 0;

            // Inactive tribes are skipped and use no emblem slot.
            foreach (KeyValuePair<PCCitizenTribe, PCCitizenTribeRelation> tribeRelationPair in Tribe.GetRelations())
            {
                if (tribeRelationPair.Key.IsActive())
                {
                    PCUICitizenTribeIdeologyEmblem emblem = null;
                    // A value of 50 or more counts as an ally, 49.9 as an enemy; emblems are
                    // indexed directly, so each list must hold at least as many emblems as allies
                    // or enemies found.
                    if (tribeRelationPair.Value.GetValue() >= 50f)
                    {
	                    emblem = AlliesEmblems[alliesCount];
	                    alliesCount++;
                    }
                    else
                    {
	                    emblem = EnemiesEmblems[enemiesCount];
	                    enemiesCount++;
                    }

                    // The value is cast to int for the text, so 72.8 shows as 72.
                    RefreshTooltip(Tribe, tribeRelationPair.Key, (int) tribeRelationPair.Value.GetValue(), emblem);

                }
            }
            DeactivateEmblem(AlliesEmblems, alliesCount);
            DeactivateEmblem(EnemiesEmblems, enemiesCount);
        }

        void RefreshTooltip(PCCitizenTribe fromTribe, PCCitizenTribe toTribe, int relationshipValue, PCUICitizenTribeIdeologyEmblem emblemToRefresh)
        {
	        // An emblem's own tooltip is stored the first time it is refreshed.
	        // [XTribe] and [YTribe] are replaced with the two tribe names, [X] with the relation
	        // value and [Y] with 100.
	        if (!EmblemsToTooltips.ContainsKey(emblemToRefresh))
		        EmblemsToTooltips[emblemToRefresh] = emblemToRefresh.Tooltip;
	        EmblemsToTooltips[emblemToRefresh].Content<VMDescriptiveTooltipContent>().Setup()
                .SetHeader(TooltipHeader.Replace("[XTribe]", fromTribe.GetName()).Replace("[YTribe]", toTribe.GetName()).Replace("[X]", relationshipValue.ToString()).Replace("[Y]", "100"))
                .SetDescription(TooltipText.Replace("[XTribe]", fromTribe.GetName()).Replace("[YTribe]", toTribe.GetName()).Replace("[X]", relationshipValue.ToString()).Replace("[Y]", "100"));

			// The tooltip text is the other tribe's name, and the tooltip is re-enabled because an
			// earlier pass may have turned it off.
			EmblemsToTooltips[emblemToRefresh].SetText(toTribe.GetName());
			EmblemsToTooltips[emblemToRefresh].enabled = true;
			EmblemsToTooltips[emblemToRefresh].SetTextInGame();
        }

        /// <summary>
        /// Dims every emblem from index onward; index is the count used this pass, so 3 allies out
        /// of 5 emblems leaves emblems 3 and 4 dimmed.
        /// </summary>
        void DeactivateEmblem(List<PCUICitizenTribeIdeologyEmblem> list, int index)
        {
	        PCUICitizenTribeIdeologyEmblem emblem = null;
            for (; index < list.Count; index++)
            {
	            emblem = list[index];
	            DeactivateEmblem(emblem);
                if (EmblemsToTooltips.ContainsKey(emblem))
                    EmblemsToTooltips[emblem].enabled = false;
            }
        }

        public void DeactivateEmblem(PCUICitizenTribeIdeologyEmblem emblem)
        {
            emblem.SetBackgroundAlpha(.05f);
            emblem.DeactivateEmblem();
        }

        /// <summary>
        /// Removes only the recalculation handler; Refresh calls it before switching tribes.
        /// </summary>
        public void RemoveSubscriptions()
        {
	        if (TribeRelationManager)
	        {
		        TribeRelationManager.EventRelationsCalculate -= RefreshRelations;
	        }
        }
    }

}
