/*
 * Shows one notification for a group of citizen statuses. Set stores the group, computes the
 * number displayed, fills in the icon and text, builds the tooltip and restyles the element. For
 * the mortality category, the number is read from the supplied counts. For other categories it is
 * the number of distinct citizens that have any status of the group active. Mortality
 * notifications are drawn enlarged, and a right-click dismisses them and resets the death count.
 * The Button opens the needs filter for the category. Initialize must run before Set because it
 * records the base size used when restyling.
 */
using System.Collections.Generic;
using VM;
using PC.ViewModels;
using System.Linq;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Extensions;
using PC.Traits;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Vector2 = UnityEngine.Vector2;
using Zenject;
using DataNeedsCategory = PCDataCitizenStatusesCategoriesTuple;

namespace PC.UI
{
    public class PCUINotificationElement : PCUIView, IPointerClickHandler
    {
        #region Constants

        /// <summary>
        /// Factor applied to both the size and the content scale of mortality notifications. For
        /// example, a 100×40 element becomes 120×48.
        /// </summary>
        private float CriticalScaleMultiply = 1.2f;

        #endregion
        #region Inspector Fields

        [Inject] private PCCitizenManager CitizenManager;
        [Inject] private PCUIBottomLeftToolbar BottomLeftToolbar;
        [Inject] private PCUICitizenNeedsVisualDefinition NeedsVisualDefinition;
        [Inject] private PCCitizenNeedsDataManager NeedDataManager;
        [Inject] private PCTraitsManager TraitsManager;

        [SerializeField] private Image Background;
        [SerializeField] private Image Icon;
        [SerializeField] private TextMeshProUGUI Text;
        [SerializeField] private Image Frame;
        [SerializeField] private GameObject Content;
        [SerializeField] private Button Button;
        [SerializeField] private VMFixedTooltip Tooltip;

        #endregion

        #region Public Fields

        [HideInInspector]
        public bool IsSet;

        #endregion

        #region Private Fields

        private PCCitizenStatusInstance StatusInstance;
        /// <summary>
        /// The key is the status whose category drives the icon and styling. The value lists the
        /// statuses that are counted and listed in the tooltip.
        /// </summary>
        private KeyValuePair<PCCitizenStatusInstance, List<PCCitizenStatusInstance>> StatusSet;
        /// <summary>
        /// Base size captured in Initialize. Every restyle starts from it, so repeated scaling
        /// never compounds.
        /// </summary>
        private Vector2 OriginalSize;

        #endregion

        #region Public Methods

        public void Initialize()
        {
            Button.onClick.AddListener(ShowFilter);
            OriginalSize = (transform as RectTransform).sizeDelta;
        }

        internal void Set(KeyValuePair<PCCitizenStatusInstance, List<PCCitizenStatusInstance>> statusInstanceSet, Dictionary<PCCitizenStatusInstance, int> statusToCount)
        {
            StatusSet = statusInstanceSet;
            StatusInstance = StatusSet.Key;

            Content.SetActive(value: true);
            Icon.sprite = StatusSet.Key.CategoryAsset.GetIcon;

            var value = 0;
            HashSet<PCCitizen> citizenHashSet = new HashSet<PCCitizen>();

            // For mortality, statusToCount must contain the key status, or the dictionary indexer
            // throws.
            if (StatusInstance.CategoryAsset == NeedDataManager.StatusCategoriesAssetSet.MortalityCategory)
            {
                value = statusToCount[StatusInstance];
            }
            else
            {
                // The hash set removes duplicates across statuses. If citizen A has X and Y active
                // and B has only Y, the count is 2, not 3.
                foreach (var statusInstance in StatusSet.Value)
                {
                    citizenHashSet.AddRange(CitizenManager.GetAllCitizens().Where(citizen => citizen.StatusManager.HasActiveStatus(statusInstance)));
                }
                value = citizenHashSet.Count;
            }

            Text.text = value.ToString();

            IsSet = true;

            SetupTooltip(statusToCount);

            RefreshVisuals();
        }

        /// <summary>
        /// Builds one block per status in the group. Each block has a bold total taken from
        /// statusToCount, which must hold every status in the group, and then one line for each
        /// active tribe. Those tribe lines show deaths for mortality statuses and otherwise the
        /// number of tribe citizens with that status active.
        /// </summary>
        public void SetupTooltip(Dictionary<PCCitizenStatusInstance, int> statusToCount)
        {
            var statusCategoryAsset = StatusSet.Key.CategoryAsset;

            var statusString = "";
            foreach (var statusSetStatus in StatusSet.Value)
            {
                var citizensWithPositiveStatus = statusToCount[statusSetStatus];

                statusString += $"<b>Total {statusSetStatus.LocalizedName}: {citizensWithPositiveStatus}</b>";

                foreach (var tribe in CitizenManager.GetActiveTribes())
                {
                    if (statusSetStatus.CategoryAsset == NeedDataManager.StatusCategoriesAssetSet.MortalityCategory)
                    {
                        statusString += $"\nTribe {tribe.GetName()}: {tribe.TribeCitizensManager.CitizenDeathsCountForNotification}";
                    }
                    else
                    {
                        statusString += $"\nTribe {tribe.GetName()}: {tribe.TribeCitizensManager.GetTotalCitizensWithActiveStatus(statusSetStatus)}";
                    }
                }

                // Adds a line break only between blocks. For three statuses, the blocks at
                // positions 0 and 1 get one and the last does not.
                if (StatusSet.Value.Count > StatusSet.Value.IndexOf(statusSetStatus) + 1)
                {
                    statusString += "\r\n";
                }
            }

            // Trait information about the category is appended to the tooltip's description text.
            var traitsFormatted = NeedDataManager.GetTraitsAffectingStatusCategoryInfo(statusCategoryAsset);

            Tooltip.Content<VMDescriptiveTooltipContent>().Setup(statusCategoryAsset.Data.NameKey.GetTranslationFromId(),
                "",
                $"{statusCategoryAsset.Data.DemandDescripionKey.GetTranslationFromId()}{traitsFormatted}",
                statusString);
        }

        #endregion

        #region Private Methods

        private void RefreshVisuals()
        {
            // The enlarged mortality styling is chosen only when a status is set. Otherwise the
            // tier colour and base size are used.
            if (StatusInstance && StatusInstance.CategoryAsset == NeedDataManager.StatusCategoriesAssetSet.MortalityCategory)
            {
                Icon.color = Color.white;
                Background.color = NeedsVisualDefinition.GetMortailityProblemColor();
                (transform as RectTransform).sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y) * CriticalScaleMultiply;
                Content.transform.localScale = Vector3.one * CriticalScaleMultiply;
            }
            else
            {
                Icon.color = Color.black;
                Background.color = NeedsVisualDefinition.GetProblemTierColor(StatusInstance);
                (transform as RectTransform).sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y);
                Content.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Opens the needs filter view for this notification's category; the second argument is
        /// passed as null.
        /// </summary>
        private void ShowFilter()
        {
            BottomLeftToolbar.SetAndShowNeedsFilterView(StatusInstance.CategoryAsset, null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only a right-click on a mortality notification acts. It resets the counted deaths
            // and hides the element, while other clicks are left to the Button.
            if (eventData.button == PointerEventData.InputButton.Right && StatusInstance != null && StatusInstance.CategoryAsset == NeedDataManager.StatusCategoriesAssetSet.MortalityCategory)
            {
                CitizenManager.ResetCitizenDeathsForNotification();
                Hide();
            }
        }

        #endregion
    }
}
