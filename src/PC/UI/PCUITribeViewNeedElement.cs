/*
 * Draws one row of a tribe's needs panel: an icon, a tooltip and, by mode, either the citizen
 * count for a high need or the active statuses of a status category with how many citizens have
 * each. A refresh first drops the handlers attached for the previous tribe, stores the tribe and
 * id, redraws, then attaches to the tribe's citizen-count event and to each current citizen's
 * status added and removed events, so the row redraws itself on change. The stored HighNeed flag
 * decides which path RefreshMainNeedContent and the status handler take.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PC.Citizens.Needs;
using PC.Citizens;
using TMPro;
using Zenject;
using PC.Extensions;
using PC;
using VM;

namespace PC.UI
{

    public class PCUITribeViewNeedElement : PCUIView
    {
	    [Inject] PCUICitizenNeedsVisualDefinition NeedsVisualDefinition;
	    
        //Main Need Or Status Category
        [Header("Main Need or Status Category")]
        [SerializeField] Image MainIcon;
        [SerializeField] Image Background; //Identifies if the Main Need is at least critically low
        [SerializeField] TextMeshProUGUI MainValueLabel;
        [SerializeField] PCUIBasicLabel MainCategoryLabel;
        [SerializeField] Slider MainSlider;
        [SerializeField] Image SliderBackground;
        [SerializeField] VMFixedTooltip MainTooltip;

        [Header("High Need")]
        [SerializeField] Image BackgroundFrame; //Identifies if the Secondary Need is high

        [Header("Need statuses")]
        [SerializeField] Image StatusIconPrefab;
        [SerializeField] PCUIBasicLabel StatusPrefab;
        [SerializeField] RectTransform StatusRoot;
        [SerializeField] RectTransform Spacer; //Used so the required space can stack up normally without overlapping
        List<Image> StatusIcons = new List<Image>();
        List<PCUIBasicLabel> Statuses = new List<PCUIBasicLabel>();


        [SerializeField] CanvasGroup MyCanvasGroup;
        [SerializeField] PCCitizenTribe Tribe;
        /// <summary>
        /// The need id in high-need mode, otherwise the status category id; the status handler
        /// compares events against it.
        /// </summary>
        string MainElementID;
        bool HighNeed;

        /// <summary>
        /// HighNeed is not set here, so events afterwards follow the mode last set by the other
        /// overload, with statusId as the element id.
        /// </summary>
        public void Refresh(PCCitizenTribe tribe, string statusId, int count)
        {
	        RemoveSubscriptions();
            Tribe = tribe;
            MainElementID = statusId;

            PCCitizenStatusAsset statusAsset = Tribe.GetNeedsDataManager.StatusAssetSet.GetCategory(statusId);
            MainIcon.sprite = statusAsset.GetIcon;
            MainSlider.gameObject.SetActive(false);

            MainTooltip.Content<VMDescriptiveTooltipContent>().Setup(statusAsset.Data.NameKey.GetTranslationFromId(), description: statusAsset.Data.DescriptionKey.GetTranslationFromId());

            AddSubscriptions();
        }

        //Used for either using a need with the NeedsDatabase or an Status category. Used for both High and Needs
        public void Refresh(PCCitizenTribe tribe, bool highNeed, string elementID)
        {
			RemoveSubscriptions();
            Tribe = tribe;
            MainElementID = elementID;
            HighNeed = highNeed;
            RefreshMainNeedContent();

            if (HighNeed)
            {
                MainIcon.sprite = Tribe.GetNeedsDataManager.NeedAssetSet.GetCategory(elementID).GetIcon;
                // High-need rows show no status icons, so any icons already in the list are passed
                // to Deactivate.
                if (StatusIcons.Count > 0)
                    Deactivate(StatusIcons, 0);
            }
            else
            {
                MainIcon.sprite = Tribe.GetNeedsDataManager.StatusCategoriesAssetSet.GetCategory(elementID).GetIcon;
				RefreshStatusIcons();
            }
            AddSubscriptions();
        }

        void RefreshStatusIcons()
        {
            if (StatusIconPrefab.gameObject.activeSelf)
			    StatusIconPrefab.gameObject.SetActive(false);

			int iconUsed = 0;
            List<string> statuses = Tribe ? Tribe.TribeCitizensManager.GetAllActivatedStatusesForCategory(MainElementID) : new List<string>();
            // A null or empty result is treated as an empty category.
            if (statuses == null || statuses.Count == 0)
            {
                //Category is empty
                var statusCatAsset = Tribe.GetNeedsDataManager.StatusCategoriesAssetSet.GetCategory(MainElementID);
                string category = statusCatAsset.Data.NameKey.GetTranslationFromId();
                statuses = new List<string>();
                MainCategoryLabel.gameObject.SetActive(true);
                // An empty category is dimmed to half opacity and labeled with its translated name
                // and a dash; the empty list is still passed to GameObjectPopulate below.
                MyCanvasGroup.alpha = 0.5f;
                MainCategoryLabel.Set(category, "-");
            }
            else
            {
                MainCategoryLabel.gameObject.SetActive(false);
                MyCanvasGroup.alpha = 1f;
            }

            GameObjectPopulate(StatusPrefab, StatusRoot, statuses, Statuses, SetupStatusLabel);
            // iconUsed is never raised, so Deactivate receives every status icon from index 0.
            Deactivate(StatusIcons, iconUsed);

			// Keeps the spacer after every label so the space it takes stacks below them.
			Spacer.transform.SetAsLastSibling();
        }

        void SetupStatusLabel(PCUIBasicLabel statusLabel, string Id)
        {
            var statusInstance = Tribe.GetNeedsDataManager.GetStatusInstanceByID(Id);
            //Display mortality last as usual
            if (statusInstance.CategoryAsset == Tribe.GetNeedsDataManager.StatusCategoriesAssetSet.MortalityCategory)
                return;
            
            // Labels for statuses no citizen currently has are left unfilled, like the mortality
            // case above.
            int citizensWithStatus = Tribe.TribeCitizensManager.GetTotalCitizensWithActiveStatus(statusInstance);
            if (citizensWithStatus == 0)
                return;
            
            statusLabel.Set(statusInstance.LocalizedName, citizensWithStatus.ToString());

            Color tierColor = NeedsVisualDefinition.GetProblemTierColor(statusInstance);
            statusLabel.SetTitleColor(tierColor);
            statusLabel.SetValueColor(tierColor);
            statusLabel.gameObject.SetActive(true);
            // Moving each filled label to the end lays labels out in the order they are set; the
            // spacer is moved back to last afterwards.
            statusLabel.transform.SetSiblingIndex(statusLabel.transform.parent.childCount - 1); // reposition

        }

        void RefreshMainNeedContent()
        {
            PCCitizenTribeCitizensManager citizensManager = Tribe.TribeCitizensManager;
            // Category rows always count as unlocked; a high need counts only once citizens have
            // it unlocked, and its count is 0 until then.
            bool isHighNeedUnlocked = !HighNeed || Tribe.DoCitizensHaveUnlockedNeed(MainElementID);
            // For a high need the tracked status is the second item of the need's first threshold
            // entry; for a category the id itself is used.
            var conditionId = HighNeed ? Tribe.GetNeedsDataManager.GetState().NeedsAssetsByID[MainElementID].Data.StatusesThreshold[0].Item2 : MainElementID;
            // High need: citizens with that status, or 0 while locked. Category: citizens with any
            // active status in the category.
            int activeStatuses = HighNeed ? isHighNeedUnlocked ? citizensManager.GetTotalCitizensWithActiveStatus(conditionId) : 0 : citizensManager.GetTotalCitizensWithActiveStatusCategory(MainElementID);
            int totalCitizens = citizensManager.GetTotalCitizensCount();

            MainSlider.minValue = 0;
            // The slider spans 0 to the tribe's citizen count, so 7 of 20 citizens fills it to 35
            // percent.
            MainSlider.maxValue = totalCitizens;
            MainSlider.value = activeStatuses;

            string visualName = HighNeed ? Tribe.GetNeedsDataManager.GetState().NeedsAssetsByID[MainElementID].Data.Name : (string) Tribe.GetNeedsDataManager.StatusCategoriesAssetSet.GetCategory(MainElementID).Data.NameKey.GetTranslationFromId();

            if (HighNeed)
            {
	            // The red warning is prepended when any citizen has a status of Critical_Problem
	            // tier; the description is only set while the need is unlocked.
	            string criticalString = citizensManager.AnyActiveStatusWithTierType(PCDataCitizenStatusesTuple.ETier.Critical_Problem) ? $"<color=\"red\">Starving, Sick or otherwise suffering Citizens are unable to fulfill their Needs</color>\n" : string.Empty;

                if (isHighNeedUnlocked)
                {
	                MainTooltip.Content<VMDescriptiveTooltipContent>().Setup(visualName, description: $"{criticalString}{activeStatuses}/{totalCitizens} citizens have this condition fulfilled!");
                }
            }
            else
            {
                List<string> activeStatusList = Tribe ? citizensManager.GetAllActivatedStatusesForCategory(MainElementID) : null;

                string criticalString = string.Empty;

                string desc = criticalString;

                if (!activeStatusList.IsNullOrEmpty())
                {
                    foreach (string s in activeStatusList)
                    {
	                    PCCitizenStatusInstance statusInstance = Tribe.GetNeedsDataManager.GetStatusInstanceByID(s);
                        int amount = citizensManager.GetTotalCitizensWithActiveStatus(statusInstance);
                        desc += $"{amount} citizens are {statusInstance.LocalizedName}\n";
                    }
                }
            }

            // In both modes the tooltip text ends up as the need or category name.
            MainTooltip.SetText(visualName);
        }

        void AddSubscriptions()
        {
	        if (Tribe)
	        {
		        // Status handlers attach only to the citizens in the tribe at this moment.
		        Tribe.TribeCitizensManager.CitizenCountUpdated += RefreshMainNeedContent;
		        foreach (PCCitizen citizen in Tribe.Citizens)
		        {
			        citizen.StatusManager.EventStatusAdded += OnStatusActivityChangedAction;
			        citizen.StatusManager.EventStatusRemoved += OnStatusActivityChangedAction;
				}
	        }
        }

		/// <summary>
		/// Must see the same tribe and citizens as the matching AddSubscriptions, which is why both
		/// Refresh overloads call it before replacing Tribe.
		/// </summary>
		public void RemoveSubscriptions()
        {
	        if (Tribe)
	        {
		        Tribe.TribeCitizensManager.CitizenCountUpdated -= RefreshMainNeedContent;
		        foreach (PCCitizen citizen in Tribe.Citizens)
		        {
			        citizen.StatusManager.EventStatusAdded -= OnStatusActivityChangedAction;
			        citizen.StatusManager.EventStatusRemoved -= OnStatusActivityChangedAction;
				}
	        }
        }

        void OnStatusActivityChangedAction(PCCitizenStatusManager a, PCCitizenStatusInstance statusInstance)
        {
            // High-need rows redraw on any status change; category rows only on statuses of their
            // own category, and they also rebuild their status labels.
            if (HighNeed || statusInstance.Data.StatusCategory == MainElementID)
            {
                RefreshMainNeedContent();
                if (!HighNeed)
                    RefreshStatusIcons();
            }
        }
    }
}
