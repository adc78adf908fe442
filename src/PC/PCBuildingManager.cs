/*
 * Owns the building archetypes and the world's building structures and drives them on each tick.
 * SetUpNewGame initializes the archetypes, replaces the state, locks empty categories and
 * registers with the time manager. Structures come in through RegisterStructure, and construction
 * commands are added to RunningCommands, which OnTick advances together with the interactable
 * buildings, moving buildings and perk locks. The finish and cancel handlers take commands out of
 * RunningCommands, swap structure content through WorldObjectController, return resources to the
 * stock, and raise the matching state events. StartDeconstruction and StartUpgrade create commands
 * themselves and can finish them at once when asked to be instant or when the state has instant
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.TechTree;
using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// The buildings of the game: the archetypes of data/, the building chosen to place, the
    /// structures standing, and each tick the constructions, demolitions and buildings at work.
    /// Constructions end here as buildings, demolitions as freed ground with their products.
    /// </summary>
    public class PCBuildingManager : ScriptableObject, ITimeClient
    {
        /// <summary>
        /// Entries that are null or have no asset are skipped by every lookup here.
        /// </summary>
        public List<PCBuilding> Buildings = new List<PCBuilding>();
        public PCBuildingUiCategoryAssetSet BuildingCategoriesAssets;
        public PCBuildingServiceAssetManager ServiceAssetManager;
        public PCBuildingModesManager ModesManager;
        public PCResourceManager ResourceManager;
        public PCResourceDepositManager DepositManager;
        public PCDefaults Defaults;
        public PCCitizenManager CitizenManager;
        public Logistics.PCLogisticManager LogisticManager;

        [Inject] private ITimeManager TimeManager;
        /// <summary>
        /// Optional, so TechTreeManager may be null.
        /// </summary>
        [InjectOptional] private PCTechTreeManager InjectedTechTreeManager;

        /// <summary>
        /// Created on first use by GetState and replaced in SetUpNewGame.
        /// </summary>
        private PCBuildingManagerState State;
        /// <summary>
        /// Constructions and demolitions in progress. Commands are added at registration or start
        /// and removed by the finish and cancel handlers.
        /// </summary>
        private readonly List<PCStructureContent> RunningCommands = new List<PCStructureContent>();
        /// <summary>
        /// Keyed by the base material and colour, so each pair shares one copy.
        /// </summary>
        private readonly Dictionary<(Material, Color), Material> MaterialInstances = new Dictionary<(Material, Color), Material>();

        public PCTechTreeManager TechTreeManager => InjectedTechTreeManager;

        /// <summary>
        /// The controller of the world's objects, which raises the structures' events.
        /// </summary>
        public PCWorldObjectController WorldObjectController { get; set; }

        public PCBuilding ChosenBuildingToBuild { get; set; }
        public PCBuildingInstance ChosenBuildingToVisualizeDistanceLine { get; private set; }

        public PCBuildingManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCBuildingManagerState>();
            }
            return State;
        }

        /// <summary>
        /// Sets up a new game: the archetypes of data/ with their functions, no structures yet,
        /// the categories whose buildings a perk still locks closed; then runs on the game's ticks.
        /// </summary>
        public void SetUpNewGame()
        {
            // A new game starts from an empty state and no running commands, dropping whatever was
            // tracked before.
            State = CreateInstance<PCBuildingManagerState>();
            RunningCommands.Clear();
            foreach (var building in Buildings.Where(b => b && b.Asset))
            {
                building.Initialize(this);
            }
            if (BuildingCategoriesAssets)
            {
                // A category is locked when none of its buildings with an asset is both
                // constructable and free of a perk lock. Example: a category whose only two
                // buildings are one not constructable and one perk-locked starts locked.
                State.LockedBuildingCategories.AddRange(BuildingCategoriesAssets.Categories.Where(c => c &&
                    !Buildings.Any(b => b && b.Asset && b.Category == c && b.IsConstructable() && !b.IsPerkLocked())));
            }
            if (TimeManager != null)
            {
                // Any earlier registration is removed first so that repeated setups keep one
                // registration, with frequency 1.
                TimeManager.UnregisterClient(this);
                TimeManager.RegisterClient(this, 1);
            }
        }

        #region Archetypes

        /// <summary>
        /// Two archetypes with the same asset ID would make ToDictionary throw.
        /// </summary>
        public Dictionary<string, PCBuilding> GetAllBuildings() => Buildings.Where(b => b && b.Asset).ToDictionary(b => b.GetAssetID());

        public bool TryGetBuilding(string id, out PCBuilding building)
        {
            building = Buildings.FirstOrDefault(b => b && b.Asset && b.GetAssetID() == id);
            // False when no archetype with an asset has the id; building is then null.
            return building;
        }

        public void ChooseBuildingToBuild(PCBuilding building) => ChosenBuildingToBuild = building;

        public void ChooseBuildingToVisualizeDistanceLine(PCBuildingInstance building) => ChosenBuildingToVisualizeDistanceLine = building;

        /// <summary>
        /// A copy of the material in the colour, made once for each pair.
        /// </summary>
        public Material TryGetOrCreateMaterialInstance(Material material, Color color)
        {
            if (!material)
            {
                return null;
            }
            // A copy is made on a cache miss or when the cached copy was destroyed, and the copy
            // replaces the old entry.
            if (!MaterialInstances.TryGetValue((material, color), out var instance) || !instance)
            {
                instance = new Material(material) { color = color };
                MaterialInstances[(material, color)] = instance;
            }
            return instance;
        }

        /// <summary>
        /// Whether the structure takes part in the needs status view: a built building with people in it.
        /// </summary>
        public static bool CanShowStructureInNeedsStatusFilter(PCStructureInstance structure) =>
            structure && structure.IsBuiltStructure() && structure.BuildingInstance && structure.BuildingInstance.GetCitizensInside().Any();

        #endregion

        #region Structures

        /// <summary>
        /// The buildings' structures, built or under construction (no roads).
        /// </summary>
        public List<PCStructureInstance> GetBuiltOrUnderConstructionStructureInstances() =>
            GetState().CreatedStructures.Structures.Where(s => s && !s.WasDisposed() && s.IsOrWillBeBuilding() && (s.IsBuiltStructure() || s.IsConstructingCommand())).ToList();

        /// <summary>
        /// The structures a storage may serve: built or under construction, not storages themselves.
        /// </summary>
        public List<PCStructureInstance> GetStructuresForWarehouse(PCBuildingInstance warehouse) =>
            GetBuiltOrUnderConstructionStructureInstances().Where(s => s.BuildingInstance != warehouse && !(s.BuildingInstance && s.BuildingInstance.Building.IsWarehouse())).ToList();

        public void RegisterStructure(PCStructureInstance structure)
        {
            GetState().CreatedStructures.AddStructure(structure);
            var content = structure.GetStructureContent();
            if (content is PCBuildingInstance building)
            {
                // A building also goes into the state's list of building instances.
                GetState().AddBuildingInstance(building);
            }
            else if (content is PCConstructionCommand construction)
            {
                // A construction command is added to RunningCommands so that OnTick advances it.
                RunningCommands.Add(construction);
                GetState().RaiseConstructionCommandCreated(construction);
            }
        }

        #endregion

        #region Resources

        private IEnumerable<(PCBuildingInstance building, PCBuildingFunction function)> ProducingFunctions() =>
            GetState().CreatedStructures.BuildingInstances.Where(b => b.ActiveFunction && b.IsStructureInteractable).Select(b => (b, b.ActiveFunction.Function));

        /// <summary>
        /// What the standing buildings make of the resource a day with their workers' slots filled.
        /// </summary>
        public float GetDailyResourceProduction(string resourceId) =>
            ProducingFunctions().Sum(p => p.function.CountSumOfResourcesPerMilestone(true, p.function.Resources.TryGetResourceValueById(resourceId))) * DaysPerMilestoneRatio();

        /// <summary>
        /// What the standing buildings use of the resource a day for their cycles.
        /// </summary>
        public float GetDailyProductionDemandForResource(string resourceId) =>
            ProducingFunctions().Sum(p => p.function.CountSumOfResourcesPerMilestone(true, p.function.Inputs.TryGetResourceValueById(resourceId))) * DaysPerMilestoneRatio();

        public bool IsResourceProduced(PCResource resource) => resource && GetDailyResourceProduction(resource.GetId()) > 0f;

        public bool IsDemandingResource(PCResource resource) => resource && GetDailyProductionDemandForResource(resource.GetId()) > 0f;

        /// <summary>
        /// Max with 1 keeps a zero or negative milestone length from dividing by zero.
        /// </summary>
        private float DaysPerMilestoneRatio() => (float)Defaults.Data.TicksPerDay / Mathf.Max(1, Defaults.BaseTicksPerMilestone);

        #endregion

        #region Constructions and demolitions

        public void OnTick(int tickFrequency)
        {
            // Works on a copy because finishing a command removes it from RunningCommands during
            // the loop. Commands of other types are skipped.
            foreach (var command in RunningCommands.ToList())
            {
                if (command is PCConstructionProductionCycleCommand construction)
                {
                    construction.OnTick();
                }
                else if (command is PCDeconstructionProductionCycleCommand deconstruction)
                {
                    deconstruction.OnTick();
                }
            }
            // Copies taken here keep the loops working if the lists change while ticking. Only
            // interactable buildings tick.
            foreach (var building in GetState().CreatedStructures.BuildingInstances.ToList())
            {
                if (building.IsStructureInteractable)
                {
                    building.OnTick();
                }
            }
            foreach (var movingBuilding in GetState().CreatedStructures.MovingBuildings.ToList())
            {
                movingBuilding.PositionManager.Tick();
            }
            // Only archetypes owned by this manager refresh their perk lock.
            foreach (var building in Buildings.Where(b => b && b.Manager == this))
            {
                building.RefreshPerkLock();
            }
        }

        /// <summary>
        /// A construction is built: its builders are free again and its building (or road...) takes
        /// its place.
        /// </summary>
        public void OnConstructionFinished(PCConstructionCommand command)
        {
            RunningCommands.Remove(command);
            // Builders are released before the content is replaced, so they are free on the tick
            // the building appears.
            if (command is PCConstructionProductionCycleCommand { DedicatedWorkforce: { } builders })
            {
                foreach (var builder in builders.WorkingCitizens.ToList())
                {
                    builders.RemoveCitizen(builder);
                }
            }
            var structure = command.GetStructureInstance();
            var archetype = command.GetBuildableArchetype();
            // When the construction replaced a building, such as for an upgrade, the old instance
            // leaves every registry.
            if (command.ExistitngInstance is PCBuildingInstance replaced)
            {
                RemoveBuildingInstance(replaced);
            }
            // Without a world object controller no content is made, nothing is placed, and the
            // disposal event is still raised.
            var content = WorldObjectController ? WorldObjectController.CreateBuiltContent(archetype) : null;
            if (structure && content)
            {
                WorldObjectController.ReplaceContent(structure, content);
                if (content is PCBuildingInstance building)
                {
                    // The new building joins the cluster on the structure's centre tile, or none
                    // when there is no centre tile.
                    building.SetCluster(structure.CenterTile != null ? structure.CenterTile.GetClusterOnTile() : null);
                    GetState().AddBuildingInstance(building);
                }
                structure.RefreshStatuses();
            }
            GetState().RaiseConstructionCommandDisposed(command);
        }

        /// <summary>
        /// A construction is called off: the materials it took go back and what it replaced stands
        /// again, or the ground is free.
        /// </summary>
        public void OnConstructionCanceled(PCConstructionCommand command)
        {
            RunningCommands.Remove(command);
            // Materials go back only when the command holds them; otherwise null is passed.
            ResourceManager.ReturnResources(command.HasMaterials && command.GetMaterials() ? command.GetMaterials().ValueByResource : null);
            var structure = command.GetStructureInstance();
            if (structure)
            {
                // A replaced instance is put back on the structure; a new construction frees its
                // ground.
                if (command.ExistitngInstance)
                {
                    WorldObjectController.ReplaceContent(structure, command.ExistitngInstance);
                }
                else
                {
                    DisposeStructure(structure);
                }
            }
            GetState().RaiseConstructionCommandDisposed(command);
        }

        /// <summary>
        /// Starts taking the structure down; a construction on it is called off instead.
        /// </summary>
        public PCDeconstructionCommand StartDeconstruction(PCStructureInstance structure, bool instant)
        {
            var content = structure ? structure.GetStructureContent() : null;
            // No content, or a demolition already under way, gives null and does nothing.
            if (!content || content is PCDeconstructionCommand)
            {
                return null;
            }
            // A construction is not demolished; its cancel is requested and null is returned.
            if (content is PCConstructionCommand construction)
            {
                construction.RequestCancel();
                return null;
            }
            // Buildings give their deconstruction products; any other content gives an empty set.
            var products = content is PCBuildingInstance building ? building.GetDeconstructionProducts() : PCResourceSet.Create();
            var command = PCDeconstructionProductionCycleCommand.Create(this, content, products);
            command.SetStructureInstance(structure);
            RunningCommands.Add(command);
            GetState().RaiseDeconstructionCommandCreated(command);
            // The command takes the structure's place until it ends, which makes the building no
            // longer interactable.
            WorldObjectController.ReplaceContent(structure, command);
            if (instant || GetState().InstantConstruction)
            {
                command.Finish();
            }
            return command;
        }

        public void OnDeconstructionFinished(PCDeconstructionProductionCycleCommand command)
        {
            RunningCommands.Remove(command);
            // The products go into the stock before the building and its structure are removed.
            ResourceManager.ReturnResources(command.Products ? command.Products.ValueByResource : null);
            if (command.GetInstanceToDeconstructUnsafe() is PCBuildingInstance building)
            {
                RemoveBuildingInstance(building);
            }
            var structure = command.GetStructureInstance();
            if (structure)
            {
                DisposeStructure(structure);
            }
            GetState().RaiseDeconstructionCommandDisposed(command);
        }

        public void OnDeconstructionCanceled(PCDeconstructionCommand command)
        {
            RunningCommands.Remove(command);
            var structure = command.GetStructureInstance();
            // The demolished content goes back on the structure when it still exists.
            if (structure && command.GetInstanceToDeconstruct())
            {
                WorldObjectController.ReplaceContent(structure, command.GetInstanceToDeconstruct());
            }
            GetState().RaiseDeconstructionCommandDisposed(command);
        }

        /// <summary>
        /// Starts building the next level over the building; the construction needs the difference
        /// of the costs.
        /// </summary>
        public void StartUpgrade(PCBuildingInstance building, PCBuilding nextLevel, bool instant)
        {
            var structure = building.GetStructureInstance();
            if (!structure || !nextLevel)
            {
                return;
            }
            // The cost is the next level's materials minus what the upgrade gives back, with empty
            // entries dropped. Example: a next level costing 10 wood and 5 stone, with 4 wood
            // given back, costs 6 wood and 5 stone.
            var cost = nextLevel.GetConstructionMaterials().GetValueByResourceData();
            cost.SubFromAnother(building.GetUpgradeProducts().ValueByResource);
            cost.RemoveAllEmpty();
            var command = PCConstructionProductionCycleCommand.Create(this, nextLevel, PCResourceSet.Create(cost), building);
            // The flag is set on the structure before the command replaces its content.
            structure.IsThisBuildingOverrideCommand = true;
            command.SetStructureInstance(structure);
            RunningCommands.Add(command);
            GetState().RaiseConstructionCommandCreated(command);
            WorldObjectController.ReplaceContent(structure, command);
            if (instant || GetState().InstantConstruction)
            {
                command.Finish();
            }
        }

        private void RemoveBuildingInstance(PCBuildingInstance building)
        {
            // Removes the instance from the state, from the archetype's list that Create added it
            // to, and from the modes manager when there is one.
            GetState().CreatedStructures.RemoveBuildingInstance(building);
            building.Building.BuildingInstances.Remove(building);
            if (ModesManager)
            {
                ModesManager.RemoveBuilding(building);
            }
        }

        private void DisposeStructure(PCStructureInstance structure)
        {
            // The content is cleared before the structure leaves the state and is disposed.
            WorldObjectController.ReplaceContent(structure, null);
            GetState().CreatedStructures.RemoveStructure(structure);
            structure.Dispose();
        }

        #endregion
    }
}
