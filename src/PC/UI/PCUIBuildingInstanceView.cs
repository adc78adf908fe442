/*
 * Fills the building details panel's per-structure views from whatever MainView currently shows.
 * Initialize hooks Refresh to MainView's refresh event. Each Refresh first runs and clears Unbind,
 * then works out the structure, its content and the interactable building instance, and hands them
 * in turn to the view models and to the production, residents and logistics parts. Every part
 * either shows its view and gives it a model, or hides it. Any event subscription a part makes is
 * paired with a removal chained onto Unbind, so the next refresh tears down exactly what this one
 * set up.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Logistics;
using PC.ViewModels;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// The part of the building details panel about the structure it shows: each time the panel
    /// refreshes, the structure, its building instance and that instance's functions and modules
    /// are handed to the views and view models that show them, and a view with nothing to show is
    /// hidden.
    /// </summary>
    public class PCUIBuildingInstanceView : MonoBehaviour
    {
        [SerializeField] private PCUIBuildingDetailsView MainView;
        [SerializeField] private PCUIBuildingActivityConstructionView ConstructionView;
        [SerializeField] private PCBuildingDeconstructViewModel DeconstructViewModel;
        [SerializeField] private PCBuildingUpgradeViewModel UpgradeViewModel;
        [SerializeField] private PCBuildingShortInfoViewModel ShortInfoViewModel;
        [SerializeField] private PCBuildingWorkforceViewModel WorkforceViewModel;
        [SerializeField] private PCFunctionImmigrationViewModel ImmigrationViewModel;
        [SerializeField] private PCFunctionPolicePointViewModel PolicePointViewModel;
        [SerializeField] private PCClusterCrimeManagerViewModel CrimeViewModel;
        [SerializeField] private PCUIProductionCycleView ProductionCycleView;
        [SerializeField] private PCUIBuildingActivityDetailsResourcePileView ResourcePileView;
        [SerializeField] private PCUIShelterView ShelterView;
        [SerializeField] private PCUIShackView ShackView;
        [SerializeField] private PCUIStructureUsageSlotsView UsageSlotsView;
        [SerializeField] private PCUISupplyView SupplyView;
        [SerializeField] private PCUIHeapView HeapView;
        [SerializeField] private PCUIWarehouseView WarehouseView;
        [SerializeField] private PCUIPriorityView PriorityView;

        /// <summary>
        /// Undoes what the last refresh subscribed to.
        /// </summary>
        private System.Action Unbind;

        /// <summary>
        /// Zenject calls this when injecting; until it has run, MainView's refreshes never reach
        /// this view.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            MainView.EventRefresh += Refresh;
            ProductionCycleView.Initialize();
            PriorityView.Initialize();
        }

        /// <summary>
        /// While the panel shows a building or road chosen on the toolbar, no structure is shown.
        /// </summary>
        private void Refresh(PCStructureInstance _)
        {
            // Everything the previous refresh subscribed to is detached before subscribing again,
            // so handlers never pile up across refreshes; clearing it afterwards lets the parts
            // below chain fresh removals with +=.
            Unbind?.Invoke();
            Unbind = null;
            // A toolbar archetype in CurrentObject wins over any current structure instance,
            // leaving structure null and every structure-dependent view hidden.
            var structure = MainView.CurrentObject is IBuildableArchetype ? null : MainView.CurrentStructureInstance;
            var content = structure ? structure.GetStructureContent() : null;
            var instance = content as PCBuildingInstance;
            // built is the building instance only while it is interactable; a non-interactable
            // instance gives null here, and every view keyed on built hides.
            var built = instance && instance.IsStructureInteractable ? instance : null;

            // This depends on the content being a construction or deconstruction command, not on
            // built, so it can show for structures that are not interactable buildings.
            SetShown(ConstructionView, content is PCConstructionProductionCycleCommand || content is PCDeconstructionProductionCycleCommand);
            SetViewModel(DeconstructViewModel, built);
            // Upgrade shows only if at least one next-level building is unlocked for this
            // building.
            SetViewModel(UpgradeViewModel, built && built.Building.GetUnlockedNextLevelBuildings().Any() ? built : null);
            // With a structure, the short info comes from built, which may be null; without one,
            // it comes from the current object if that provides structure details, such as a
            // toolbar choice.
            var shown = structure ? built : MainView.CurrentObject as IStructureDetailsProvider;
            // ProvideBuilding must also be true, or the short info hides.
            SetViewModel(ShortInfoViewModel, shown != null && shown.ProvideBuilding ? shown : null);
            // A built building gives its primary workforce; otherwise the content's dedicated
            // workforce is used if it provides one, else null and the view hides.
            SetViewModel(WorkforceViewModel, built ? built.GetPrimaryWorkforce() : (content as IPCDedicatedCitizenWorkforceProvider)?.DedicatedWorkforce);
            SetViewModel(ImmigrationViewModel, built ? built.GetFunctionInstanceByType<PCBuildingFunctionCitizenImmigration>() : null);
            var service = built ? built.ActiveFunction as PCBuildingFunctionWithWorkforces : null;
            // The police point view model takes the active function only when it has workforces
            // and its function type is Service.
            SetViewModel(PolicePointViewModel, service && service.Function.Type == PCDataBuildingsModesTuple.EFunctionType.Service ? service : null);
            // Crime data comes from the cluster the building belongs to; no cluster means no crime
            // view.
            SetViewModel(CrimeViewModel, built && built.ClusterInfo.Cluster ? built.ClusterInfo.Cluster.ClusterCitizenManager.ClusterCrimeManager : null);
            RefreshProduction(built ? built.ActiveFunction as PCBuildingFunctionResourceProduction : null);
            RefreshResidents(built);
            RefreshLogistics(structure, built);
        }

        /// <summary>
        /// The production cycle of a producing building: its materials and products, its progress
        /// as it runs and its workers' productivity.
        /// </summary>
        private void RefreshProduction(PCBuildingFunctionResourceProduction production)
        {
            SetShown(ProductionCycleView, production);
            // Nothing more is done for a building without a producing active function; the view
            // was just hidden.
            if (!production)
            {
                return;
            }
            // Resources split by sign: negative values are consumed materials, shown with the sign
            // flipped, positive ones are products, and zero entries land in neither list. For
            // example, {A: -2, B: +1} gives material A with amount 2 and product B with amount 1.
            var resources = production.Function.Resources.ValueByResource;
            var materials = resources.Where(r => r.Value < 0).ToList();
            var products = resources.Where(r => r.Value > 0).ToList();
            ProductionCycleView.SetupCycle(new PCUIProductionCycleView.ProductionCycleViewArgs
            {
                Header = production.BuildingInstance.GetCachedLocalizedName(),
                MaterialsHeader = "Materials",
                ProductsHeader = "Products",
                MaterialNames = materials.Select(r => r.Key.GetName).ToList(),
                MaterialIcons = materials.Select(r => r.Key.Icon).ToList(),
                MaterialAmounts = materials.Select(r => -r.Value).ToList(),
                ProductNames = products.Select(r => r.Key.GetName).ToList(),
                ProductIcons = products.Select(r => r.Key.Icon).ToList(),
                ProductAmounts = products.Select(r => r.Value).ToList(),
                ProductionCycleValue = production.GetProductionCycle().GetProgress(),
                Workforce = production.Workforce,
                ProductionModel = production
            });
            // The slider is then updated live from the submodule's progress event; the matching
            // removal goes onto Unbind so the next refresh stops these updates.
            var submodule = production.GetProductionSubmodule();
            submodule.EventProductionProgressUpdated += OnProductionProgressUpdated;
            Unbind += () => submodule.EventProductionProgressUpdated -= OnProductionProgressUpdated;
        }

        private void OnProductionProgressUpdated(PCBuildingFunctionModuleProductionSubmodule submodule)
        {
            ProductionCycleView.UpdateSlider(submodule.GetProductionCycle().GetProgress());
        }

        /// <summary>
        /// Who lives in the building: a shelter's residents or a home's occupied beds, its deposit's
        /// resource pile, and its usage slots.
        /// </summary>
        private void RefreshResidents(PCBuildingInstance built)
        {
            // Only the first citizens holder module counts, and its IsProvidingShelter decides
            // between the shelter view and the shack view.
            var holder = built ? built.GetModules<PCBuildingFunctionModuleCitizensHolder>().FirstOrDefault() : null;
            SetShown(ShelterView, false);
            if (holder && holder.IsProvidingShelter)
            {
                ShelterView.Setup(holder, built);
            }
            SetShown(ShackView, holder && !holder.IsProvidingShelter);
            if (holder && !holder.IsProvidingShelter)
            {
                ShackView.Refresh(holder);
                // The shack view follows changes to accommodated citizens until the next refresh
                // unbinds it.
                holder.EventAccommodatedCitizensValueChanged += ShackView.Refresh;
                Unbind += () => holder.EventAccommodatedCitizensValueChanged -= ShackView.Refresh;
            }
            SetShown(ResourcePileView, built);
            if (built)
            {
                // Callbacks the pile view kept from an earlier refresh are cleared before it
                // refreshes for this building.
                ResourcePileView.ClearCallbacks?.Invoke();
                ResourcePileView.Refresh(built);
            }
            // Shown only for a building with a usage slots module holding at least one slot.
            SetShown(UsageSlotsView, built && built.GetUsageSlots() && built.GetUsageSlots().SlotsCount > 0);
            // Gated on IsShown after the SetShown above, so the setup and its unbind step happen
            // only in the shown case.
            if (UsageSlotsView.IsShown)
            {
                UsageSlotsView.Setup(built);
                Unbind += UsageSlotsView.UnbindFromSlotsModule;
            }
        }

        /// <summary>
        /// What the structure holds and is brought (its construction materials or its depot), its
        /// heaps, its warehouse's carriers and the priority of its requests.
        /// </summary>
        private void RefreshLogistics(PCStructureInstance structure, PCBuildingInstance built)
        {
            var supplies = structure ? structure.GetSupplyManager() : null;
            // Supplies come from the structure, built or not; the view shows only when there is at
            // least one.
            SetShown(SupplyView, supplies && supplies.Supplies.Count > 0);
            if (SupplyView.IsShown)
            {
                // Each supply becomes one row of icon, id, name, amount and capacity via Label.
                SupplyView.Setup(supplies.Supplies.Select(s => Label(s.Resource, s.Amount, s.Capacity)).ToList(), false, built);
                SupplyView.SetupSupplyContext(supplies);
            }
            // Heaps need a built building with a heap manager holding at least one heap.
            SetShown(HeapView, built && built.HeapManager && built.HeapManager.Heaps.Count > 0);
            if (HeapView.IsShown)
            {
                HeapView.Setup(built.HeapManager.Heaps.Select(h => Label(h.Resource, h.HeapAmount, h.GetCapacity())).ToList(), false, built);
                HeapView.SetupHeapContext(built.HeapManager);
            }
            var warehouse = built ? built.GetFunctionInstanceByType<PCBuildingFunctionResourceWarehouse>() : null;
            SetShown(WarehouseView, warehouse);
            if (warehouse)
            {
                WarehouseView.Setup(warehouse.RequestHandler);
                // On the next refresh, WarehouseView.Setup is removed from the request handler's
                // executor updates.
                Unbind += () => warehouse.RequestHandler.EventExecutorsUpdated -= WarehouseView.Setup;
            }
            // built being set implies structure is set, and the && keeps structure from being read
            // when built is null.
            SetShown(PriorityView, built && structure.IsBuildingWithPriority(false));
            // The old priority binding is dropped on every refresh, shown or not, before the new
            // building's priority is bound.
            PriorityView.UnbindPriority();
            if (PriorityView.IsShown)
            {
                PriorityView.BindPriority(built.LogisticPriority);
            }
        }

        /// <summary>
        /// Builds one supply or heap row from a resource with its amount and capacity.
        /// </summary>
        private static PCUISupplyHeapBaseView.ViewArg Label(PCResource resource, int amount, int capacity) => new PCUISupplyHeapBaseView.ViewArg
        {
            ResourceIcon = resource.Icon, ResourceID = resource.GetId(), ResourceName = resource.GetName, ResourceAmount = amount, ResourceCapacity = capacity
        };

        /// <summary>
        /// Callers often pass Unity objects, which convert to true only when present and not
        /// destroyed.
        /// </summary>
        private static void SetShown(PCUIView view, bool shown)
        {
            if (shown)
            {
                view.Show();
            }
            else
            {
                view.Hide();
            }
        }

        /// <summary>
        /// Sets the view model when there is a model for it; its object shows only then.
        /// </summary>
        private static void SetViewModel<TModel>(VM.MVVM.MVVMGenericViewModel<TModel> viewModel, TModel model) where TModel : class
        {
            // The whole game object is toggled; with no model, Set is not called, so the view
            // model keeps its previous model while inactive.
            viewModel.gameObject.SetActive(model != null);
            if (model != null)
            {
                viewModel.Set(model);
            }
        }
    }
}
