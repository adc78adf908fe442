using PC.UI;
using UnityEngine;
using VM;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a structure archetype offered for building; for an upgrade button it also
    /// holds the building instance and building it would replace. Its tooltip shows the
    /// archetype's name and details.
    /// </summary>
    public class PCWorldViewStructureViewModel : MVVMGenericDefaultViewModel<IBuildableArchetype>
    {
        [SerializeField] private VMFixedTooltip Tooltip;

        public PCBuildingInstance BuildingInstanceToUpgradeFrom { get; set; }

        public PCBuilding BuildingToUpgradeFrom { get; set; }

        public bool IsViewModelFromUpgradeButton { get; set; }

        /// <summary>
        /// The archetype's name in the current language.
        /// </summary>
        [MVVMBiding] public string Name => Model?.GetNameKey().GetTranslationFromId();

        public override void Set(IBuildableArchetype model)
        {
            base.Set(model);
            if (Tooltip)
            {
                Tooltip.SetText(Name);
                Tooltip.SetActions(SetupTooltip, null);
            }
        }

        /// <summary>
        /// Fills the tooltip as it opens: the description, the construction costs (those the stock
        /// lacks flash) and the building's details.
        /// </summary>
        private void SetupTooltip()
        {
            var building = Model as PCBuilding;
            var details = Model != null ? Tooltip.Content<PCUITooltipContentStructureDetails>() : null;
            if (details)
            {
                details.Initialize().Setup(building ? building.GetDescription() : string.Empty, Model.GetConstructionMaterials(), building);
            }
        }
    }
}
