/*
 * Drives the radio-station panel for an immigration building module. A view model hands in the
 * module, and the view keeps it as RequestHandler. It subscribes to the module's status,
 * production-progress and workforce events, then redraws a header and an immigrant-data section.
 * SetBaseView picks the header text and animation from the handler status and worker count, and
 * toggles ImmigrationDataRoot. SetImmigrantView and the two refresh helpers check that root before
 * filling labels, pooled icons and the accept/decline buttons. Each subscription adds an
 * unsubscribe step to ClearCallbacksAction, which ClearCallbacks runs once, including when the
 * object is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC;
using PC.Citizens;
using PC.ViewModels;
using TMPro;
using UnityEngine;
using VM;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUIRadioStationView : PCUIView, IView<PCFunctionImmigrationViewModel>
    {
        [Inject, SerializeField] private VMColorLibrary ColorLibrary;

        [SerializeField] private PCUIRadioStationHeaderView RadioStationHeaderView;

        [Header("Immigrant Data View")]
        public Transform ImmigrationDataRoot;

        [SerializeField] private VMFixedTooltip TribeTooltip;
        
        [SerializeField] private TextMeshProUGUI ImmigrantDataHeader;
        [SerializeField] private TextMeshProUGUI ImmigrantDataSubHeader;

        [Header("Immigrant Data Labels")] [SerializeField]
        private PCUIBasicLabel TimeLabel;
        [SerializeField] private PCUIBasicLabel PeopleLabel;
        [SerializeField] private PCUICitizenTribeIdeologyEmblem IdeologyEmblem;
        [SerializeField] private PCUIBasicLabel PrimaryIdeology;
        [SerializeField] private PCUIBasicLabel SecondaryIdeology;
        [SerializeField] private PCUIBasicLabel SkillIconPrefab;
        [SerializeField] private RectTransform SkillsRoot;

        /// <summary>
        /// Gains one unsubscribe lambda per subscription made in Setup. It grows on every Setup
        /// call, including each status-change re-entry, and ClearCallbacks runs and drops the whole
        /// chain.
        /// </summary>
        private Action ClearCallbacksAction;

        [Header("Buttons")] [SerializeField] private Transform ButtonContainer;

        [SerializeField] private PCUIBasicButton AcceptButton;
        [SerializeField] private PCUIBasicButton DeclineButton;

        [Header(" ")] [SerializeField] private UnityEngine.UI.Slider TimeSlider;

        [SerializeField] private PCUICheckmarkToggle ResourcesPrefab;

        [Inject] private PCUITribesRelationsView RelationView;

        /// <summary>
        /// Pool of resource toggles reused by index across refreshes; entries beyond the current
        /// resource count are handed to Deactivate rather than destroyed.
        /// </summary>
        private List<PCUICheckmarkToggle> ResourcesIconElements = new List<PCUICheckmarkToggle>();
        [Header("Immigrant Data View")]
        public GameObject ExpectedRelationLabel;
        [SerializeField] private PCUICitizenTribeIdeologyEmblem ExpectedRelationPrefab;
        /// <summary>
        /// Pool of relation emblems, reused by index in the same way as ResourcesIconElements.
        /// </summary>
        private List<PCUICitizenTribeIdeologyEmblem> ExpectedRelationElements = new List<PCUICitizenTribeIdeologyEmblem>();

        /// <summary>
        /// Skill icon pool. Setup puts SkillIconPrefab itself in as the first slot, so the template
        /// serves as the first skill icon and only later skills get new instances.
        /// </summary>
        private List<PCUIBasicLabel> SkillsIcons = new List<PCUIBasicLabel>();

        [SerializeField, Inject] private PCDefaults Defaults;

        [SerializeField, Inject] private PCCitizenManager CitizenManager;

        /// <summary>
        /// Last handler accepted by Setup; the refresh methods and event handlers all read it
        /// rather than taking it as a parameter.
        /// </summary>
        private PCBuildingFunctionModuleImmigrationHandler RequestHandler;

        /// <summary>
        /// Showing or hiding the panel also shows or hides the separate header view, which may be
        /// absent.
        /// </summary>
        public override void Show()
        {
            base.Show();
            RadioStationHeaderView?.Show();
        }

        public override void Hide()
        {
            base.Hide(); 
            RadioStationHeaderView?.Hide();
        }

        /// <summary>
        /// A view model without an immigration module only unsubscribes and returns, and the panel
        /// is not hidden here. Otherwise the panel is shown first, so the active check in Setup
        /// passes.
        /// </summary>
        public void Set(PCFunctionImmigrationViewModel viewModel)
        {
            if (viewModel.Immigration == null)
            {
                ClearCallbacks();
                return;
            }
            else Show();

            Setup((PCBuildingFunctionModuleAbstract) viewModel.Immigration);
        }

        /// <summary>
        /// Public entry, also used as the handler of the module's status event, so each status
        /// change re-runs the full setup. While the object is inactive it returns without storing
        /// anything, and RequestHandler keeps its previous value.
        /// </summary>
        public void Setup(PCBuildingFunctionModuleAbstract handlerAbstract)
        {
            PCBuildingFunctionModuleImmigrationHandler requestHandler =
                handlerAbstract as PCBuildingFunctionModuleImmigrationHandler;
            if (!gameObject.activeSelf)
            {
                return;
            }

            RequestHandler = requestHandler;

            // Removing before adding keeps a single subscription when Setup runs again for the
            // same handler; removing a handler that is not attached leaves a C# delegate
            // unchanged.
            requestHandler.EventNonSerializedModuleStatusChanged -= Setup;
            requestHandler.EventNonSerializedModuleStatusChanged += Setup;

            // The lambda captures this handler, so a later ClearCallbacks unsubscribes from it
            // even after RequestHandler points at another module.
            ClearCallbacksAction += () =>
            {
                requestHandler.EventNonSerializedModuleStatusChanged -= Setup;
            };

            PCBuildingFunctionModuleProductionSubmodule productionSubmodule =
                requestHandler.GetProductionSubmodule();
            // Production and workforce are optional. The Unity bool check skips a missing or
            // destroyed submodule or workforce, and the cleanup lambda repeats that check.
            if (productionSubmodule)
            {
                productionSubmodule.EventProductionProgressUpdated -= OnEventProductionCycleUpdate;
                productionSubmodule.EventProductionProgressUpdated += OnEventProductionCycleUpdate;
            }

            PCCitizenWorkforce workforce = requestHandler.Workforce;
            if (workforce)
            {
                workforce.EventWorkforceValueChanged -= OnEventWorkforceValueChanged;
                workforce.EventWorkforceValueChanged += OnEventWorkforceValueChanged;
            }

            ClearCallbacksAction += () =>
            {
                if (productionSubmodule)
                {
                    productionSubmodule.EventProductionProgressUpdated -= OnEventProductionCycleUpdate;
                }

                if (workforce)
                {
                    workforce.EventWorkforceValueChanged -= OnEventWorkforceValueChanged;
                }
            };

            ImmigrantDataSubHeader.text = "Immigrants";

            // The resource and relation templates stay hidden; the copies made from them are what
            // RefreshResources and RefreshExpectedRelations show.
            ResourcesPrefab.gameObject.TrySetActive(false);

            ExpectedRelationPrefab.gameObject.TrySetActive(false);

            TimeSlider.minValue = 0;
            IdeologyEmblem.gameObject.TrySetActive(true);
            // Contains keeps the template from being added twice when Setup repeats.
            if (!SkillsIcons.Contains(SkillIconPrefab))
            {
                SkillsIcons.Add(SkillIconPrefab);
            }

            // The base view runs first because it sets the active state of ImmigrationDataRoot
            // that the immigrant view checks.
            Setup();
        }

        private void Setup()
        {
            SetBaseView();

            SetImmigrantView();
        }

        private void SetBaseView()
        {
            // Without an active header view nothing is updated, including ImmigrationDataRoot, so
            // the immigrant section keeps whatever active state it had.
            if (!RadioStationHeaderView || !RadioStationHeaderView.gameObject.activeSelf)
            {
                return;
            }

            string headerStatus = string.Empty;
            // A missing workforce counts as zero workers.
            int workerCount = RequestHandler.Workforce ? RequestHandler.Workforce.GetWorkingWorkforceCount() : 0;
            bool requestMissing = RequestHandler.CurrentStatus ==
                                  PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.Searching;
            
            // Only the Searching status needs a worker. With Searching and 0 workers the header
            // asks for a worker and the animation stops; with Searching and 2 workers it reads
            // Broadcasting and animates.
            if (requestMissing && workerCount == 0)
            {
                headerStatus = "Worker required to broadcast";
                RadioStationHeaderView.StopAnimation();
            }
            else
            {
                RadioStationHeaderView.StartAnimation();
                
                // A status not listed here leaves the header empty while the animation still runs.
                switch (RequestHandler.CurrentStatus)
                {
                    case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.Searching:
                    case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.JoiningRequest:
                        headerStatus = "Broadcasting";
                        break;
                    case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.ThreatRequest:
                    case PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.CreationEnding:
                        headerStatus = "Contact Estabilished";
                        break;
                }
            }

            RadioStationHeaderView?.SetHeader(headerStatus);
            // Immigrant data is shown for every status except Searching.
            ImmigrationDataRoot.gameObject.SetActive(!requestMissing);
        }
        
        private void SetImmigrantView()
        {
            if (!ImmigrationDataRoot.gameObject.activeSelf)
            {
                return;
            }
            
            if (RequestHandler)
            {
                // Rounds the month count up to one decimal: 2.31 becomes 23.1, ceils to 24 and
                // shows as 2.4 months. Math.Round then rounds the double form of that float to one
                // decimal for the label.
                float remainingMonths = Mathf.Ceil(RequestHandler.ConvertTimeToMonths() * 10) / 10;
                TimeLabel.SetValue($"{Math.Round(remainingMonths, 1)} months", false);

                // Both helpers recheck ImmigrationDataRoot and rebuild their pooled rows from the
                // incoming group.
                RefreshResources();
                RefreshExpectedRelations();

                string tribeName = RequestHandler.IncomingGroup.Tribe.GetName();
                ImmigrantDataHeader.text = tribeName;
                TribeTooltip.Content<VMDescriptiveTooltipContent>().Setup(
                    tribeName,
                    RequestHandler.IncomingGroup.Tribe.GetDescription(),""
                );

                PCCitizenIdeologyInstance primaryIdeology = RequestHandler.IncomingGroup.Tribe.GetMainIdeology();
                PrimaryIdeology.SetIcon(primaryIdeology.GetIcon());
                PrimaryIdeology.FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup( 
                  
                );
                PrimaryIdeology.FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup(
                    primaryIdeology.GetName(),
                    "Main ideology", 
                    primaryIdeology.GetDescription(),"");
                PrimaryIdeology.FixedTooltip.SetText(primaryIdeology.GetName());

                PCCitizenIdeologyInstance secondaryIdeology = RequestHandler.IncomingGroup.Tribe.GetSecondaryIdeology();
                SecondaryIdeology.SetIcon(secondaryIdeology.GetIcon());
                SecondaryIdeology.FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup();
                SecondaryIdeology.FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup().Setup(
                    secondaryIdeology.GetName(),
                    "Secondary ideology",
                    secondaryIdeology.GetDescription(), ""
                );
                SecondaryIdeology.FixedTooltip.SetText(secondaryIdeology.GetName());
                
                // Threat and joining requests share one button layout; the status picks the button
                // texts and which handler methods the buttons call.
                if (RequestHandler.CurrentStatus == PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.ThreatRequest ||
                    RequestHandler.CurrentStatus == PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.JoiningRequest)
                {
                    bool threatRequest = RequestHandler.CurrentStatus ==
                                         PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.ThreatRequest;

                    PeopleLabel.SetValue(RequestHandler.IncomingGroup.CitizensCount.ToString(), false);

                    AcceptButton.SetText(threatRequest ? "Accept" : "Let In");
                    DeclineButton.SetText(threatRequest ? "Decline" : "Banish");

                    if (threatRequest)
                    {
                        TimeSlider.value = 0;

                        // Clearing the click actions before adding keeps one handler per button
                        // however often the view refreshes.
                        AcceptButton.SimpleClickAction = null;
                        DeclineButton.SimpleClickAction = null;

                        AcceptButton.SimpleClickAction += RequestHandler.AcceptMarchRequest;
                        DeclineButton.SimpleClickAction += RequestHandler.DeclineMarchRequest;
                    }
                    else
                    {
                        AcceptButton.SimpleClickAction = null;
                        DeclineButton.SimpleClickAction = null;

                        AcceptButton.SimpleClickAction += RequestHandler.AcceptEntryRequest;
                        DeclineButton.SimpleClickAction += RequestHandler.DeclineEntryRequest;
                    }

                    // Requests show the buttons instead of the slider; CreationEnding below shows
                    // the slider instead.
                    TimeSlider.gameObject.SetActive(false);
                    ButtonContainer.gameObject.SetActive(true);

                    AcceptButton.Initialize(false);
                    DeclineButton.Initialize(false);
                }
                else if (RequestHandler.CurrentStatus ==
                         PCBuildingFunctionModuleImmigrationHandler.ImmigrantsStatus.CreationEnding)
                {
                    // The slider spans the production cycle in points, and
                    // OnEventProductionCycleUpdate moves its value as progress arrives.
                    TimeSlider.maxValue = RequestHandler.GetProductionSubmodule().GetProductionCyclePoints();

                    TimeSlider.gameObject.SetActive(true);

                    PeopleLabel.SetValue(RequestHandler.IncomingGroup.CitizensCount.ToString(), false);

                    ButtonContainer.gameObject.SetActive(false);
                }

                int skillsCount = 0;
                PCUIBasicLabel elementPrefab = null;
                
                // Fills the skill pool by index. With SkillsIcons holding only the template and
                // three skills, the template takes skill 0 and two new labels are created under
                // SkillsRoot for skills 1 and 2.
                foreach (PCCitizenSkillInstance skill in RequestHandler.IncomingGroup.Tribe.GetSkills())
                {
                    if (skillsCount >= SkillsIcons.Count)
                    {
                        elementPrefab = Factory.Create<PCUIBasicLabel>(SkillIconPrefab, SkillsRoot);
                        SkillsIcons.Add(elementPrefab);
                    }
                    else
                    {
                        elementPrefab = SkillsIcons[skillsCount];
                    }

                    elementPrefab.SetIcon(skill.GetSkill().Asset.GetIcon);
                    
                    elementPrefab.FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup(
                       $"{skill.GetSkill().Asset.GetLocalizedName()} - level {skill.GetLevel()} ", 
                        skill.GetSkill().Asset.GetLocalizedDescription(), "");

                    skillsCount++;
                }

                // The pool and the count of icons used in this refresh go to Deactivate; entries
                // from that count onward were not filled this time.
                this.Deactivate(SkillsIcons, skillsCount);
            }
        }

        /// <summary>
        /// Lists each resource the incoming group carries, with its amount, reusing pooled toggles.
        /// </summary>
        private void RefreshResources()
        {
            if (!ImmigrationDataRoot.gameObject.activeSelf)
            {
                return;
            }
            int resourceCount = 0;
            PCUICheckmarkToggle element = null;
            foreach (KeyValuePair<PCResource,int> pcResourceSetTuple in RequestHandler.IncomingGroup.Resources.ValueByResource)
            {
                if (resourceCount >= ResourcesIconElements.Count)
                {
                    // New toggles are created under this object and then moved to the template's
                    // parent, so they share a parent with the template.
                    element = Factory.Create<PCUICheckmarkToggle>(ResourcesPrefab, gameObject.transform);
                    element.gameObject.SetParent(ResourcesPrefab.transform.parent);
                    ResourcesIconElements.Add(element);
                }
                else
                {
                    element = ResourcesIconElements[resourceCount];
                }

                PCResource pcResource = pcResourceSetTuple.Key;
                element.FixedTooltip.Content<VMDescriptiveTooltipContent>()
                    .Setup(pcResource.GetName, pcResource.Category.Data.Name, pcResource.Asset.Data.TooltipText, "");

                // The sprite is set only when the asset has one; a reused toggle otherwise keeps
                // its earlier sprite.
                if (pcResource.Asset.HasSprite)
                {
                    element.Sprite = pcResourceSetTuple.Key.Icon;
                }

                element.Text = pcResourceSetTuple.Value.ToString();

                element.gameObject.SetActive(true);
                resourceCount++;
            }

            this.Deactivate(ResourcesIconElements, resourceCount);
        }

        private void RefreshExpectedRelations()
        {
            if (!ImmigrationDataRoot.gameObject.activeSelf)
            {
                return;
            }
            int expectedRelationsCount = 0;
            PCUICitizenTribeIdeologyEmblem element = null;

            // Only relations with tribes that the citizen manager reports as active get an emblem;
            // the rest are skipped without taking a pool slot.
            foreach (KeyValuePair<PCCitizenTribe, PCCitizenTribeRelation> relationTuple in RequestHandler.IncomingGroup.Tribe.GetRelations())
            {
                PCCitizenTribe relatedTribe = relationTuple.Key;
                if (!CitizenManager.GetActiveTribes().Contains(relatedTribe))
                {
                    continue;
                }
                
                if (expectedRelationsCount >= ExpectedRelationElements.Count)
                {
                    element = Factory.Create(ExpectedRelationPrefab, gameObject.transform);
                    element.gameObject.SetParent(ExpectedRelationPrefab.transform.parent);
                    ExpectedRelationElements.Add(element);
                }
                else
                {
                    element = ExpectedRelationElements[expectedRelationsCount];
                }
                if (!RelationView)
                {
                    UnityEngine.Debug.LogError("No RelationView!");
                }
                element.gameObject.SetActive(true);
                expectedRelationsCount++;
            }
            
            // The heading is shown only when at least one emblem is in use.
            ExpectedRelationLabel.TrySetActive(expectedRelationsCount > 0);
            this.Deactivate(ExpectedRelationElements, expectedRelationsCount);
        }

        /// <summary>
        /// Takes the submodule's cycle points minus its current points, divides by
        /// Defaults.BaseTicksPerMilestone, and rounds up to one decimal as SetImmigrantView does.
        /// For example, a quotient of 1.23 becomes 12.3, ceils to 13 and shows as 1.3 months.
        /// </summary>
        private void OnEventProductionCycleUpdate(PCBuildingFunctionModuleProductionSubmodule submodule)
        {
            float remainingMonths = (submodule.GetProductionCyclePoints() -
                                     submodule.ProductionCycle.GetCurrentProductionPoints()) /
                                    Defaults.BaseTicksPerMilestone;

            remainingMonths = Mathf.Ceil(remainingMonths * 10);

            TimeLabel.SetValue($"{Math.Round(remainingMonths / 10, 1)} months", false);

            // The slider is only moved while it is visible, which SetImmigrantView allows only in
            // the CreationEnding status.
            if (TimeSlider.gameObject.activeInHierarchy)
            {
                TimeSlider.value = submodule.ProductionCycle.GetCurrentProductionPoints();
            }
        }

        /// <summary>
        /// Worker changes only affect the header, so only the base view is redrawn, and only while
        /// the panel is active and a handler is set.
        /// </summary>
        private void OnEventWorkforceValueChanged(PCCitizenWorkforce workforce)
        {
            if (base.gameObject.activeInHierarchy && RequestHandler)
            {
                SetBaseView();
            }
        }

        /// <summary>
        /// Runs every stored unsubscribe step once, then drops them so a second call does nothing,
        /// and stops the header animation.
        /// </summary>
        public void ClearCallbacks()
        {
            ClearCallbacksAction?.Invoke();
            ClearCallbacksAction = null;
            
            RadioStationHeaderView?.StopAnimation();
        }

        /// <summary>
        /// Disabling the panel removes all subscriptions, so after re-enabling it has to be set up
        /// again through Set or Setup before it reacts to events.
        /// </summary>
        protected override void OnDisable()
        {
            ClearCallbacks(); 
            base.OnDisable();
        }
    }
}
