using System;
using PC.Logistics;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// Places and takes down the objects of the world: a new structure on the tiles under it
    /// with a construction (which takes its materials from the stock) or, built at once, its
    /// building; the content changes of structures; demolitions. Raises the events the world
    /// view follows.
    /// </summary>
    public class PCWorldObjectController : MonoBehaviour
    {
        [Inject] private PCBuildingManager BuildingManager;

        public event Action<PCStructureInstance> StructureCreated;
        public event Action<PCStructureContent, PCStructureContent> StructureContentReplaced;
        public event Action<bool> EventSetHighlightAllResources;
        public event Action<bool> EventSetHighlightAllDerelicts;

        [Inject]
        private void RegisterToBuildingManager() => BuildingManager.WorldObjectController = this;

        /// <summary>
        /// Places a structure of the archetype at the position: a construction that needs its
        /// materials when asked to, or the built content at once. An existing
        /// structure given is built over (its content is what the construction replaces).
        /// </summary>
        public PCStructureContent CreateNewStructure(IBuildableArchetype archetype, Vector3 position, int rotationIndex, int scaleBonus, float visualScaleBonus,
            bool instantConstruction, PCStructureInstance existingStructure = null, bool addToObjectsControllers = true, Action<PCStructureContent> onCreated = null,
            bool deductResources = true, bool addToBuildStates = true, bool frameVisible = true, PCMovingBuildingInstance movingBuildingInstance = null)
        {
            var grid = PCTerrainGridController.Instance;
            bool swap = PCTerrainGridController.ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(rotationIndex);
            var centerTile = grid ? grid.GetSafeTileAtPosForObject(archetype, position, swap, scaleBonus) : null;
            var tiles = grid ? grid.GetTileListForNewObject(archetype, position, swap, scaleBonus, rotationIndex) : new System.Collections.Generic.List<PCTerrainGridTile>();
            var existingContent = existingStructure ? existingStructure.GetStructureContent() : null;

            var materials = deductResources && !instantConstruction ? archetype.GetConstructionMaterials() : PCResourceSet.Create();

            var structure = existingStructure ? existingStructure : PCStructureInstance.Create(archetype, centerTile, tiles, position, rotationIndex, scaleBonus, visualScaleBonus);
            PCStructureContent content;
            bool instant = instantConstruction || BuildingManager.GetState().InstantConstruction;
            if (instant)
            {
                content = CreateBuiltContent(archetype);
            }
            else
            {
                content = PCConstructionProductionCycleCommand.Create(BuildingManager, archetype, materials, existingContent);
            }
            if (existingStructure)
            {
                ReplaceContent(existingStructure, content);
            }
            else
            {
                structure.SetContent(content);
            }
            if (content is PCBuildingInstance building)
            {
                building.SetCluster(centerTile != null ? centerTile.GetClusterOnTile() : null);
            }
            if (addToBuildStates || existingStructure == null)
            {
                BuildingManager.RegisterStructure(structure);
            }
            if (!existingStructure)
            {
                StructureCreated?.Invoke(structure);
            }
            onCreated?.Invoke(content);
            return content;
        }

        /// <summary>
        /// What stands once the archetype is built: a building instance for a building, the
        /// road for a road, else the plain content of the archetype.
        /// </summary>
        public PCStructureContent CreateBuiltContent(IBuildableArchetype archetype)
        {
            PCStructureContent content;
            if (archetype is PCBuilding building)
            {
                content = PCBuildingInstance.Create(building);
            }
            else if (archetype is PCLogisticRoad)
            {
                content = ScriptableObject.CreateInstance<PCLogisticRoadInstance>();
            }
            else
            {
                content = ScriptableObject.CreateInstance<PCStructureContent>();
            }
            content.SetBuildableArchetype(archetype);
            return content;
        }

        /// <summary>
        /// Puts the new content on the structure (none: the structure is going) and tells the views.
        /// </summary>
        public void ReplaceContent(PCStructureInstance structure, PCStructureContent content)
        {
            var old = structure.GetStructureContent();
            structure.SetContent(content);
            if (old)
            {
                StructureContentReplaced?.Invoke(old, content);
            }
        }

        /// <summary>
        /// Takes the structure down, or calls off the construction on it.
        /// </summary>
        public void DemountObject(PCStructureInstance structure, bool instant = false, bool ignoreInteractionCheck = false)
        {
            if (!structure || structure.WasDisposed())
            {
                return;
            }
            if (!ignoreInteractionCheck && !structure.CanDemountOrCancelConstructingNow())
            {
                return;
            }
            BuildingManager.StartDeconstruction(structure, instant);
        }

        #region Ranges

        public int GetRangeRadiusForBuilding(PCBuilding building, PCCluster cluster) =>
            building ? building.GetRangeByFunction(building.GetAnyFunctionWithRange()) : 0;

        public int GetRangeRadiusForRoad(PCLogisticRoad road) => road != null ? BuildingManager.Defaults.Data.RoadRange : 0;

        public int GetRangeRadiusForStructure(PCStructureInstance structure)
        {
            if (!structure)
            {
                return 0;
            }
            if (structure.BuildingInstance)
            {
                var function = structure.BuildingInstance.Building.GetAnyFunctionWithRange();
                return structure.BuildingInstance.GetRangeByFunction(function);
            }
            return structure.GetBuildableArchetype() is PCBuilding building ? GetRangeRadiusForBuilding(building, null) : 0;
        }

        /// <summary>
        /// Whether the target lies within the range (in tiles) of the owner's footprint.
        /// </summary>
        public static bool IsInRange(int range, PCWorldObjectGridCoords owner, PCWorldObjectGridCoords target) =>
            owner && target && owner.DistanceTo(target) <= range;

        public static bool IsInRange(int range, PCWorldObjectGridCoords owner, PCStructureInstance target) =>
            target && IsInRange(range, owner, target.GridCoords);

        #endregion

        public void SetHighlightAllResources(bool highlight) => EventSetHighlightAllResources?.Invoke(highlight);

        public void SetHighlightAllDerelicts(bool highlight) => EventSetHighlightAllDerelicts?.Invoke(highlight);
    }
}
