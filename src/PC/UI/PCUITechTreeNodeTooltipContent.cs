/*
 * Tooltip for a tech tree node. Its text fields are hidden whenever their text is empty. It also
 * shows a list of requirement labels, pooled from a template label and recolored per entry. A
 * production chain row shows the first input and first output resource icon of a building's
 * production function. Extra requirement labels are created through the injected factory and kept
 * for reuse. Later calls reuse them by index and hide any that are left over.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using VM;
using TMPro;
using System.Collections.Generic;
using PC.ViewModels;
using DG.Tweening;
using PC.Traits;
using Zenject;
using System.Linq;
using PC.TechTree;

namespace PC.UI
{
    public class PCUITechTreeNodeTooltipContent : VMFixedTooltipContent
    {
        [Inject] protected GenericMonoFactory Factory = null;
        [Inject] private PCTechTreeManager TechTreeManager = null;

        [SerializeField] private TextMeshProUGUI TitleText = null;
        [SerializeField] private TextMeshProUGUI CostInfoText = null;
        [SerializeField] private TextMeshProUGUI DescriptionFluffText = null;
        [SerializeField] private TextMeshProUGUI TechnicalInfoText = null;

        [SerializeField] private TextMeshProUGUI Header = null;
        [SerializeField] private TextMeshProUGUI Requirement = null;
        [Header("Production Chain")]
        [SerializeField] private TextMeshProUGUI HeaderProductionChain = null;
        [SerializeField] private RectTransform ProductionChainContainer = null;
        [SerializeField] private Image ResourceIcon = null;
        [SerializeField] private Image ProductionResourceIcon = null;
        [SerializeField] private RectTransform ProductionChainLine = null;
        private List<TextMeshProUGUI> RequirementsObjList = new List<TextMeshProUGUI>();

        /// <summary>
        /// Every argument defaults to empty, and an empty string hides its field. Cost text is
        /// green when positiveColor is true and red otherwise.
        /// </summary>
        public void Setup(string title = "", string costInfo = "", bool positiveColor = false, string descriptionFluff = "", string technicalInfo = "")
        {
            SetupTextField(TitleText, title);
            SetupTextField(CostInfoText, costInfo);
            SetupFieldTextColor(CostInfoText, positiveColor ? Color.green : Color.red);
            SetupTextField(DescriptionFluffText, descriptionFluff);
            SetupTextField(TechnicalInfoText, technicalInfo);
        }

        public void SetupFieldTextColor(TextMeshProUGUI field, Color color)
        {
            field.color = color;
        }
        

        /// <summary>
        /// Hides the header and the template label, then every pooled label. The template is also
        /// in the pool once SetupRequirements has run.
        /// </summary>
        public void DeactiveRequrements()
        {
            SetupTextField(Header, string.Empty);
            SetupTextField(Requirement, string.Empty);
            foreach (TextMeshProUGUI label in RequirementsObjList)
            {
                label.gameObject.SetActive(false);
            }
        }

        public void SetupRequirements(Dictionary<string, Color> requirements)
        {
            // The header reads "Required" only when there is at least one requirement; otherwise
            // an empty string hides it.
            string headerText = requirements.Count > 0 ? "Required" : string.Empty;
            SetupTextField(Header, headerText);

            // The scene's template label becomes pool entry 0, added only once, so the first
            // requirement reuses it instead of creating a copy.
            if (Requirement && !RequirementsObjList.Contains(Requirement))
            {
                RequirementsObjList.Add(Requirement);
            }

            int index = 0;
            TextMeshProUGUI label;
            foreach (KeyValuePair<string, Color> reqData in requirements)
            {
                // Labels are reused by position. Example: with a pool of 1 and three requirements,
                // two labels are created. A later call with one requirement reuses entry 0 and
                // hides the other two in the loop below.
                if (index >= RequirementsObjList.Count)
                {
                    // New labels are cloned from the template and reparented to the template's
                    // parent, so they sit next to it.
                    label = Factory.Create<TextMeshProUGUI>(Requirement, gameObject.transform);
                    label.gameObject.SetParent(Requirement.transform.parent);
                    RequirementsObjList.Add(label);
                }
                else
                {
                    label = RequirementsObjList[index];
                }

                label.text = reqData.Key;
                label.color = reqData.Value;
                label.gameObject.SetActive(true);

                index++;
            }

            // Hides the pooled labels past the last requirement written.
            for (; index < RequirementsObjList.Count; index++)
            {
                label = RequirementsObjList[index];
                if (label.gameObject.activeSelf)
                {
                    label.gameObject.SetActive(false);
                }
            }
        }

        private void SetupTextField(TextMeshProUGUI field, string text)
        {
            // Only an exact empty string hides the field; any other text shows it and is assigned.
            if (text != string.Empty)
            {
                field.gameObject.SetActive(true);
                field.text = text;
            }
            else
            {
                field.gameObject.SetActive(false);
            }
        }

        public void SetupProductionChain(PCBuilding building)
        {
            // A null building counts as having no production function, which hides the whole chain
            // below.
            PCBuildingFunction productionBuildingFunction = building ? building.GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.ResourceProduction) : null;
            if (productionBuildingFunction != null)
            {
                // Negative amounts are treated as inputs and positive amounts as outputs; zero
                // amounts are in neither list. Only the first icon of each list is shown.
                List<Sprite> inputResourcesIcons = productionBuildingFunction.Resources.ValueByResource.Where(rsc => rsc.Value < 0).Select(rsc => rsc.Key.Icon).ToList();
                List<Sprite> outputResourcesIcons = productionBuildingFunction.Resources.ValueByResource.Where(rsc => rsc.Value > 0).Select(rsc => rsc.Key.Icon).ToList();

                bool hasInputResources = inputResourcesIcons.Count > 0;
                if (hasInputResources)
                {
                    ResourceIcon.sprite = inputResourcesIcons[0];
                }
                // Without inputs, the input icon's parent and the connecting line are hidden. The
                // output icon keeps its previous sprite when there are no outputs.
                ResourceIcon.transform.parent.gameObject.SetActive(hasInputResources);
                ProductionChainLine.gameObject.SetActive(hasInputResources);

                if (outputResourcesIcons.Count > 0)
                {
                    ProductionResourceIcon.sprite = outputResourcesIcons[0];
                }
            }
            ProductionChainContainer.gameObject.SetActive(productionBuildingFunction != null);
            HeaderProductionChain.gameObject.SetActive(productionBuildingFunction != null);
        }
    }
}
