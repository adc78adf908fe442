/*
 * Presents a derelict module to bound UI. Each getter builds its text on every read from
 * localization templates, filling the "Value" and "ResourceIcon" placeholders from the module's
 * encounter resource set or from the related structure's resource deposits.
 * ShowDerelictResourcesNeeded rebuilds the whole ResourceNeeded text on each read only to test
 * whether it is empty. The two public methods either act on the module's related structure or hand
 * the module to listeners of a serialized event.
 */
using System.Collections.Generic;
using System.Linq;
using PC;
using PC.Buildings;
using PC.Extensions;
using PC.TerrainGrid;
using PC.UI;
using UnityEngine;
using UnityEngine.Events;
using VM.MVVM;
using Zenject;

public class PCDerelictApproachNeedsViewModel : MVVMGenericDefaultViewModel<PCBuildingDerelictModule>
{
    [SerializeField] private UnityEvent<PCBuildingDerelictModule> EventProvideDerelictModule;
    
    [Inject] private PCTerrainGridSelectionController SelectionController;
    [Inject] private PCDefaults Defaults;
    
    [property: MVVMBiding]
    public string ResourceNeeded
    {
        get
        {
            // Each line carries that resource's own required amount.
            var resourceKeys = Model.EncounterResourceSet.ValueByResource.Keys;
            var finalText = "";
            foreach (var resource in resourceKeys)
            {
                var mapToReplace = new Dictionary<string, string>();
                var resourceTextIcon = resource.Asset.TextIcon;
                var value = Model.EncounterResourceSet.ValueByResource[resource].ToString();

                mapToReplace.Add("Value", value);
                mapToReplace.Add("ResourceIcon", resourceTextIcon);

                // Lines are joined with no separator. An empty resource set yields "", which makes
                // ShowDerelictResourcesNeeded false.
                finalText += LocalizationStaticKeys.QUESTSOBJECTIVES_Objective_Quest_DerelictEvent_Condition1.GetTranslationFromId(mapToReplace, true);
            }

            return finalText;
        }
    }

    [property: MVVMBiding]
    public string AmountOfPeople
    {
        get
        {
            var amountText = "";
            var resourceDeposits = Model.RelatedStructureInstance.GetResourceDepositInstance().ResourceDepositsCollection;
            
            // Without humans in the deposits the property returns "". Inside the loop, only
            // human-type resources add a line, one per resource with its count.
            if (resourceDeposits.HasAnyHumans()) 
            {
                foreach (var resource in resourceDeposits.ValueByResource)
                {
                    if(resource.Key.IsHumanTypeResource() == false) continue;

                    var mapToReplace = new Dictionary<string, string>();

                    if (mapToReplace.IsNullOrEmpty() == false) continue;
                    mapToReplace.Add("Value", resource.Value.ToString());
                    amountText += LocalizationStaticKeys.QUESTSOBJECTIVES_Objective_Quest_DerelictEvent_Condition2.GetTranslationFromId(mapToReplace);
                }
            }
            
            return amountText;
        }
    }

    [property: MVVMBiding]
    public bool ShowDerelictResourcesNeeded => !ResourceNeeded.IsNullOrEmpty();
    
    [property: MVVMBiding]
    public Sprite NoNameCitizenPortraitFromApproach
    {
        get
        {
            // Unity's object truth test makes a missing or destroyed Model return null.
            // NoNameCitizenIndex must lie inside the portraits list, since ElementAt throws for an
            // index out of range.
            if (Model) return Defaults.NoNameCitizensVisualDefinition.NoNameCitizensPortraitsList.ElementAt(Model.NoNameCitizenIndex);

            return null;
        }
    }

    public void OpenDerelictBuildingPanel()
    {
        // Selection comes before the camera focus, and both use the same structure.
        SelectionController.SelectStructure(Model.RelatedStructureInstance);
        SelectionController.FocusCameraOnStructure(Model.RelatedStructureInstance);
    }

    public void InvokeEventProvideDerelictModule()
    {
        EventProvideDerelictModule?.Invoke(Model);
    }
}
