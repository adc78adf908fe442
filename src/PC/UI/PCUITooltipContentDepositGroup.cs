/*
 * Fills a scavenge-area tooltip with a header, terrain text, an action line, warnings and one
 * pooled icon label per resource found in the selected deposit buildings. The public entry gathers
 * each building's resource-deposit instance, merges them into a resource list through
 * PCDepositGroup.SetResources, and then takes either the hover path or the full path. Both paths
 * end in SetupResources, which sorts the resources and reuses or instantiates labels. The terrain
 * line comes from a static per-terrain translation cache that is shared with other tooltips and is
 * rebuilt or cleared through the two static methods. While enabled, the component also sets the
 * shared tooltip controller's offset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PC.Buildings;
using PC.Extensions;
using PC.TerrainGrid;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PC.UI
{
    public class PCUITooltipContentDepositGroup : VMFixedTooltipContent
    {
        [SerializeField] private TextMeshProUGUI HeaderText;
        [SerializeField] private TextMeshProUGUI DescriptionText;
        [SerializeField] private TextMeshProUGUI ResourceHeader;
        [SerializeField] private TextMeshProUGUI AdditionalInfo;
        [SerializeField] private PCUIBasicLabel ResourceIconLabelPrefab;
        /// <summary>
        /// Pool of instantiated resource labels, reused by position. Entries past the last used
        /// index are hidden rather than destroyed.
        /// </summary>
        private List<PCUIBasicLabel> ResourceIconLabels = new List<PCUIBasicLabel>();
        [SerializeField] private TextMeshProUGUI ActionText;
        [SerializeField] private RectTransform ResourcesRoot;

        private List<PCUIBasicToggle> ResourceToggles = new List<PCUIBasicToggle>();
        private Dictionary<PCUIBasicToggle, PCDepositGroup.ResourceData> ResourcesByToggles = new Dictionary<PCUIBasicToggle, PCDepositGroup.ResourceData>();

        [Inject] private PCStructureStatesDataManager StatesDataManager;
        
        /// <summary>
        /// Static, so one translation per terrain asset is shared by every tooltip instance and by
        /// callers of GetTerrainInfo in other classes.
        /// </summary>
        private static Dictionary<PCTileDefinitionAsset, string> TerrainInfoTranslatedDictionary = new Dictionary<PCTileDefinitionAsset, string>();
        
        [Inject] private PCDefaults Defaults;

        /// <summary>
        /// Assigned only at the end of the public Setup(IDepositGroup, bool). The overload with
        /// flags resets it to null, so on a first full setup no state warnings are appended until
        /// OnEnable runs SetupResources again with the group set.
        /// </summary>
        public IDepositGroup DepositGroup { get; private set; }

        /// <summary>
        /// Non-hover calls pass fixed flags (area big enough, something on it, no errors, no
        /// interface tip). They therefore reach the resource branch when buildings and resources
        /// exist, and hide the special tooltip otherwise.
        /// </summary>
        public void Setup(IDepositGroup depositGroup, bool onHover = false)
        {
            var depositsInGroupCount = new List<PCBuildingInstance>();
            depositsInGroupCount.AddRange(depositGroup.SelectedBuildings);
            List<PCResourceDepositInstance> ResourceDepositsInstances = depositsInGroupCount.Select(building => building.GetStructureInstance().GetResourceDepositInstance()).ToList();
            var resourceDataList = new List<PCDepositGroup.ResourceData>();
            resourceDataList = PCDepositGroup.SetResources(ResourceDepositsInstances, resourceDataList);

            if (ResourceIconLabelPrefab.isActiveAndEnabled)
            {
                ResourceIconLabelPrefab.gameObject.SetActive(false);
            }
            
            // Terrain text is taken from the tile at the centre of the selected area.
            var terrainType = depositGroup.SelectedArea.GetCenterTile().DefinitionAsset;
            if (onHover)
            {
                HoverSetup(depositsInGroupCount, resourceDataList, terrainType);
            }
            else
            {
                Setup(true, true, false, false, false, false, false, depositsInGroupCount, resourceDataList, terrainType);
            }

            // Must stay after the Setup call, because that overload clears DepositGroup.
            DepositGroup = depositGroup;
        }

        /// <summary>
        /// The error flags are checked in a fixed priority order: fog of war, existing group,
        /// storage without workers, out of range, too small, then empty. The first one that is true
        /// decides the header and description. Only when none applies and both lists are non-empty
        /// are resource labels built.
        /// </summary>
        public void Setup(
            bool areaBigEnough,
            bool somethingOnArea,
            bool notAvailableRegionSelected,
            bool groupAlreadyExists,
            bool showInterfaceTip,
            bool inFoW,
            bool storageWithNoWorkersOnlyInRange,
            List<PCBuildingInstance> selectedBuildings = null,
            List<PCDepositGroup.ResourceData> selectedResources = null,
            PCTileDefinitionAsset terrainType = null,
            string actionText = "",
            string additionalInfoText = "")
        {
            SetTooltipOffsetForSearchFlag();

            DepositGroup = null;
            ResourcesByToggles.Clear();

            if (ResourceIconLabelPrefab.gameObject.activeSelf)
            {
                ResourceIconLabelPrefab.gameObject.TrySetActive(false);
            }
            AdditionalInfo.gameObject.SetActive(false);
            
            int newIndex = 0;
            // Computed before the branches because each error branch appends its own translated
            // description after a blank line.
            string terrainInfo = GetTerrainInfo(terrainType, Defaults);
            if (inFoW)
            {
                HeaderText.SetText(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_UnknownTerrain.GetTranslationFromId());
                DescriptionText.gameObject.TrySetActive(true);
                terrainInfo += $"\n\n{LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_UnknownTerrainDescription.GetTranslationFromId()}";
                DescriptionText.SetText(terrainInfo);
                ResourceHeader.gameObject.SetActive(false);
                ActionText.gameObject.SetActive(false);
            }
            else if (groupAlreadyExists)
            {
                HeaderText.SetText(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaOccupied.GetTranslationFromId());
                DescriptionText.gameObject.TrySetActive(true);
                terrainInfo += $"\n\n{LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaOccupiedDescription.GetTranslationFromId()}";
                DescriptionText.SetText(terrainInfo);
                ResourceHeader.gameObject.SetActive(false);
                ActionText.gameObject.SetActive(false);
            }
            else if (storageWithNoWorkersOnlyInRange)
            {
                HeaderText.SetText(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeNoWorkersAvailableHeader.GetTranslationFromId());
                DescriptionText.gameObject.TrySetActive(true);
                terrainInfo += $"\n\n{LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeNoWorkersAvailableDescription.GetTranslationFromId()}";
                DescriptionText.SetText(terrainInfo);
                ResourceHeader.gameObject.SetActive(false);
                ActionText.gameObject.SetActive(false);
            }
            else if (notAvailableRegionSelected)
            {
                HeaderText.SetText(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaOutOfRange.GetTranslationFromId());
                DescriptionText.gameObject.TrySetActive(true);
                terrainInfo += $"\n\n{LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaOutOfRangeDescription.GetTranslationFromId()}";
                DescriptionText.SetText(terrainInfo);
                ResourceHeader.gameObject.SetActive(false);
                ActionText.gameObject.SetActive(false);
                // The additional-info line appears only in the out-of-range case, tinted red, and
                // only when text was supplied.
                AdditionalInfo.gameObject.SetActive(!additionalInfoText.IsNullOrEmpty());
                AdditionalInfo.SetText(additionalInfoText.AddColor(Color.red));
            }
            else if (!areaBigEnough)
            {
                HeaderText.SetText(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaTooSmall.GetTranslationFromId());
                DescriptionText.gameObject.TrySetActive(true);
                terrainInfo += $"\n\n{LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaTooSmallDescription.GetTranslationFromId()}";
                DescriptionText.SetText(terrainInfo);
                ResourceHeader.gameObject.SetActive(false);
                ActionText.gameObject.SetActive(false);
            }
            else if (!somethingOnArea)
            {
                HeaderText.SetText(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaIsEmpty.GetTranslationFromId());
                DescriptionText.gameObject.TrySetActive(true);
                terrainInfo += $"\n\n{LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_AreaIsEmptyDescription.GetTranslationFromId()}";
                DescriptionText.SetText(terrainInfo);
                ResourceHeader.gameObject.SetActive(false);
                ActionText.gameObject.SetActive(false);
            }
            else if (!selectedBuildings.IsNullOrEmpty() && !selectedResources.IsNullOrEmpty())
            {
                DescriptionText.SetText(terrainInfo);
                // With the default showInterfaceTip of false, the action line is hidden.
                newIndex = SetupResources(selectedBuildings, selectedResources, terrainType, newIndex, showInterfaceTip, actionText);
            }
            else
            {
                VMFixedTooltipController.Get().HideSpecialTooltip(ETooltipType.TerrainAndResources);
            }

            // Hides every pooled label beyond the last one used. Toggles are always hidden from
            // index 0.
            Deactivate(ResourceIconLabels, newIndex);
            Deactivate(ResourceToggles, 0);
        }

        /// <summary>
        /// Unlike the full setup, it keeps the current header and error state untouched and does
        /// not clear DepositGroup, so warnings for a previously set group can still be appended.
        /// </summary>
        private void HoverSetup(List<PCBuildingInstance> buildings = null, List<PCDepositGroup.ResourceData> resources = null, PCTileDefinitionAsset terrainType = null)
        {
            SetTooltipOffsetForSearchFlag();

            int newIndex = 0;
            if (buildings.IsNullOrEmpty() || resources.IsNullOrEmpty())
            {
                VMFixedTooltipController.Get().HideSpecialTooltip(ETooltipType.TerrainAndResources);
            }
            else
            {
                newIndex = SetupResources(buildings, resources, terrainType, newIndex);
            }

            Deactivate(ResourceIconLabels, newIndex);
            Deactivate(ResourceToggles, 0);
        }

        /// <summary>
        /// Returns the index after the last label it consumed. Every resource takes one label slot,
        /// even when that label ends up hidden, so the caller can deactivate the remaining pool.
        /// </summary>
        private int SetupResources(
            List<PCBuildingInstance> buildings,
            List<PCDepositGroup.ResourceData> resources,
            PCTileDefinitionAsset terrainType,
            int index,
            bool isActionTextActive = true,
            string actionText = "")
        {
            var localisedHeaderString = LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeFlagHeader.GetTranslationFromId();
            if (!HeaderText.text.Equals(localisedHeaderString))
            {
                HeaderText.SetText(localisedHeaderString);
            }
            
            string terrainInfo = GetTerrainInfo(terrainType, Defaults);
            if (!DescriptionText.Equals(terrainInfo))
            {
                DescriptionText.SetText(terrainInfo);
            }
            // GetTerrainInfo always wraps its text in a colour tag, so even with a null terrain
            // the string is not empty and the description stays active.
            DescriptionText.gameObject.TrySetActive(!terrainInfo.IsNullOrEmpty());
            
            
            ActionText.gameObject.TrySetActive(isActionTextActive);
            if (DepositGroup != null)
            {
                // Warning text is appended after any supplied action text, for example "Do X"
                // followed by a blank line and the state name.
                actionText += GetStructureWarningStateDescription(DepositGroup.GetCurrentStates());
            }
            if (!ActionText.text.Equals(actionText))
            {
                ActionText.SetText(actionText);
            }
            
            bool containsUnexploredResource = false;
            
            // Sorts the caller's list in place by the resource's SortIndex, so the label order is
            // stable regardless of how the deposits were merged.
            resources.Sort((a, b) => a.Resource.SortIndex.CompareTo(b.Resource.SortIndex));
            
            foreach (PCDepositGroup.ResourceData resourceData in resources)
            {
                bool showUnknown = false;
                bool showExplored = false;

                // Classifies the resource by the visibility of each building whose deposit
                // collection contains it. A single resource can be marked both unknown and
                // explored when it occurs in several buildings.
                foreach (PCBuildingInstance building in buildings)
                {
                    PCStructureInstance structure = building.GetStructureInstance();

                    PCResourceDepositInstance inst = structure.GetResourceDepositInstance();
                    if (!inst)
                        continue;
                    
                    if (inst.ResourceDepositsCollection.ValueByResource.TryGetValue(resourceData.Resource, out _))
                    {
                        if (structure.Visibility == PCTerrainGridTileVisibilityController.Visibility.Visible_Unexplored)
                        {
                            containsUnexploredResource = true;
                            showUnknown = true;
                        }
                        else
                        {
                            showExplored = true;
                        }
                    }
                }

                PCUIBasicLabel label;
                
                if (index < ResourceIconLabels.Count)
                {
                    label = ResourceIconLabels[index];
                    // A reused label is reset to "0" before it is filled or hidden.
                    label.SetValue("0");
                }
                else
                {
                    label = Instantiate(ResourceIconLabelPrefab, ResourcesRoot);
                    ResourceIconLabels.Add(label);
                }

                // A label is shown unless every building holding the resource is unexplored.
                // Example: in one unexplored and one explored building, it is shown. Only in
                // unexplored buildings, it is hidden and the unexplored-resource note is enabled.
                if (!showUnknown || showExplored)
                {
                    int amount = resourceData.GetAmountVisibleOnly();

                    // A negative visible amount is shown as "?".
                    string value = amount >= 0 ? amount.ToString() : "?";
                    
                    label.SetValue(value);
                    // The extra indicator marks a resource whose current value has reached its
                    // limit.
                    label.SetAdditionalIndicator(resourceData.Resource.GetResourceValue() >= resourceData.Resource.ResourceLimit);
                    label.SetIcon(resourceData.Resource.Icon);
                    
                    label.gameObject.TrySetActive(true);
                }
                else
                {
                    label.gameObject.TrySetActive(false);
                }

                index++;
            }

            string translatedAdditionalInfo = containsUnexploredResource
                ? LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_UnexploredResource_Gatherable.GetTranslationFromId()
                : "";
            
            AdditionalInfo.SetText(translatedAdditionalInfo);
            AdditionalInfo.gameObject.SetActive(containsUnexploredResource);
            return index;
        }
        
        /// <summary>
        /// Returns the cached terrain sentence wrapped in a rich-text colour tag. It uses a fixed
        /// light grey normally and the defaults' negative colour when availableTerrain is false. A
        /// null terrain yields an empty colour tag, and the first request for a terrain adds its
        /// translation to the cache.
        /// </summary>
        public static string GetTerrainInfo(PCTileDefinitionAsset terrainType, PCDefaults defaults, bool availableTerrain = true)
        {
            var color = new Color32(189, 191, 177, 255);
            string strColor = availableTerrain ? $"#{ColorUtility.ToHtmlStringRGB(color)}" : $"#{ColorUtility.ToHtmlStringRGB(defaults.CommonVisualDefinition.NegativeColor)}";
            
            if (terrainType && !TerrainInfoTranslatedDictionary.ContainsKey(terrainType))
            {
                TerrainInfoTranslatedDictionary.Add(terrainType,
                    LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_TerrainInfo.GetTranslationFromId(new Dictionary<string, string>
                    {
                        { "TerrainName", terrainType.GetLocalizedName() }
                    }));
            }
            
            return $"<color={strColor}>{(terrainType ? TerrainInfoTranslatedDictionary[terrainType] : "")}</color>";
        }

        /// <summary>
        /// Re-translates every cached terrain entry in place, for example after the language
        /// changes. The keys are copied first so the dictionary is not written to while its own key
        /// collection is being enumerated.
        /// </summary>
        public static void SetLocalisedKeysCached()
        {
            var terrainInfoKeys = new List<PCTileDefinitionAsset>(TerrainInfoTranslatedDictionary.Keys);
            foreach (var key in terrainInfoKeys)
            {
                TerrainInfoTranslatedDictionary[key] = LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ScavengeTool_TerrainInfo.GetTranslationFromId(new Dictionary<string, string>
                {
                    { "TerrainName", key.GetLocalizedName() }
                });
            }
        }
        
        /// <summary>
        /// Empties the cache, so each terrain is translated again on its next request.
        /// </summary>
        public static void ResetLocalisedKeysCached()
        {
            TerrainInfoTranslatedDictionary.Clear();
        }

        /// <summary>
        /// Hides every element from the given index to the end of the list. An index at or beyond
        /// the count does nothing.
        /// </summary>
        protected void Deactivate<T>(List<T> list, int index) where T : MonoBehaviour
        {
            int count = list.Count;
            for (; index < count; index++)
            {
                list[index].gameObject.TrySetActive(false);
            }
        }

        /// <summary>
        /// A "no valid tile" state suppresses every other state and is preceded by a blank line.
        /// Otherwise one newline is followed by each state name on its own line. Null or empty
        /// input gives an empty string.
        /// </summary>
        private string GetStructureWarningStateDescription(IReadOnlyCollection<PCStructureStateData.StructureState> allStates)
        {
            var warningText = new StringBuilder();
            
            if (allStates.IsNullOrEmpty())
            {
                return warningText.ToString();
            }

            if (allStates.Contains(PCStructureStateData.StructureState.PresetNoValidTile_NoBuildingWasPlaced))
            {
                warningText.Append("\n\n").Append(StatesDataManager.TryGetStateName(PCStructureStateData.StructureState.PresetNoValidTile_NoBuildingWasPlaced));
            }
            else
            {
                warningText.Append("\n");
                foreach (PCStructureStateData.StructureState state in allStates)
                {
                    warningText.Append("\n").Append(StatesDataManager.TryGetStateName(state));
                }
            }
            
            return warningText.ToString();
        }

        private void OnEnable()
        {
            SetTooltipOffsetForSearchFlag();
            // Rebuilds the labels when the tooltip reappears for a group that has both buildings
            // and resources, starting the pool at index 0.
            if (DepositGroup != null && !DepositGroup.SelectedBuildings.IsNullOrEmpty() && !DepositGroup.Resources.IsNullOrEmpty())
            {
                SetupResources(DepositGroup.SelectedBuildings.ToList(), DepositGroup.Resources.ToList(), DepositGroup.SelectedArea.GetCenterTile().DefinitionAsset, 0);
            }
        }
        
        private void OnDisable()
        {
            // Restores the shared controller's default offset, which SetTooltipOffsetForSearchFlag
            // overrides while this tooltip is active.
            VMFixedTooltipController.Get().TooltipOffset = 10;
        }

        private void SetTooltipOffsetForSearchFlag()
        {
            // Scales a 200-unit offset by the world x scale. For example, a lossy scale of 0.5
            // gives 100.
            VMFixedTooltipController.Get().TooltipOffset = (int)(200 * transform.lossyScale.x);
        }
    }
}
