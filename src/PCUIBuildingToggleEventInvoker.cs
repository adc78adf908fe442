/*
 * Holds an item model and a category model for a buildings toolbar toggle. Assigning either one
 * checks it against the focus request pending on BuildingsToolbarView. On a match it clears that
 * request and forces the model's toggle on, for items at the requested building level, then stores
 * the value.
 */
using PC;
using PC.UI;
using PC.ViewModels;
using UnityEngine;

public class PCUIBuildingToggleEventInvoker : PCUIToggleEventInvoker
{
    [SerializeField] private PCUIBuildingsToolbarView BuildingsToolbarView;

    private PCBuldingToolbarItemModel _ItemToFocusOn;
    private PCBuldingsCategoryModel _CategoryToFocusOn;

    public PCBuldingToolbarItemModel ItemToFocusOn
    {
        get => _ItemToFocusOn;
        set
        {
            // The view's ItemToFocusOn is a pair of item model and archetype; the archetype is
            // read before the request is cleared, and clearing first makes the request act only
            // once.
            if (BuildingsToolbarView.ItemToFocusOn != null && BuildingsToolbarView.ItemToFocusOn.Item1 != null && BuildingsToolbarView.ItemToFocusOn.Item1 == value)
            {
                IBuildableArchetype buildableArchetype = BuildingsToolbarView.ItemToFocusOn.Item2;

                BuildingsToolbarView.ItemToFocusOn = null;

                value.InvokeForceToggleOnSpecificBuildingLevel(buildableArchetype);
            }
            
            _ItemToFocusOn = value;
        } 
    }

    public PCBuldingsCategoryModel CategoryToFocusOn
    {
        get => _CategoryToFocusOn;
        set
        {
            // Same consume-then-force pattern as the item setter, with the category model compared
            // directly.
            if (BuildingsToolbarView.CategoryToFocusOn != null && BuildingsToolbarView.CategoryToFocusOn == value)
            {
                BuildingsToolbarView.CategoryToFocusOn = null;

                value.InvokeForceToggleCategory();
            }
            
            _CategoryToFocusOn = value;
        } 
    }
}
