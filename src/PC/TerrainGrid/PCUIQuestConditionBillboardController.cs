/*
 * Keeps one PCUITileBillboards entry per terrain tile that carries quest-condition or
 * delayed-event markers, and lets the UI focus the camera on those markers. Initialize first
 * builds markers for locations already registered with the quest location controller. It then
 * subscribes to register and unregister events from that controller and from the event timeouts
 * controller. Two sets record which tiles carry quest markers and which carry event markers. A
 * tile's entry and its two anchor objects are destroyed only when the tile has neither kind, and
 * OnDestroy removes the subscriptions while those controllers still exist.
 */
using JetBrains.Annotations;
using PC.GameEvents;
using PC.Quests;
using PC.WorldView;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace PC.TerrainGrid
{
    public class PCUIQuestConditionBillboardController : MonoBehaviour
    {
        [Inject] private PCGameEventsManager GameEventsManager;
        [Inject] private PCQuestManager QuestManager;
        [Inject] private PCWorldViewController WorldViewController;
        
        /// <summary>
        /// Resolved on first use through Value; it is injected optionally and may be absent.
        /// </summary>
        [CanBeNull]
        [InjectOptional] LazyInject<PCTerrainGridController> GridController;

        /// <summary>
        /// Filled on demand by ShowQuestBillboard and ShowEventBillboard. The hide handlers index
        /// it directly, so they expect the tile to have been shown first.
        /// </summary>
        private readonly Dictionary<PCTerrainGridTile, PCUITileBillboards> TileBillboardsList =
            new Dictionary<PCTerrainGridTile, PCUITileBillboards>();

        /// <summary>
        /// A tile can be in both sets. Leaving one set frees the entry only when the other set
        /// lacks the tile.
        /// </summary>
        private readonly HashSet<PCTerrainGridTile> TilesWithQuestBillboards = new HashSet<PCTerrainGridTile>();
        private readonly HashSet<PCTerrainGridTile> TilesWithEventBillboards = new HashSet<PCTerrainGridTile>();
        
        [SerializeField]
        private PCBillboardsIcons BillboardIconsCollection;

        #region Call from UI
        
        /// <summary>
        /// Tries the quest's conditions in turn. Structures and clusters are focused but the search
        /// continues, while the first tile location found ends it.
        /// </summary>
        public void ShowQuestOnMap(PCQuestInstance questInstance)
        {
            // there might be a situation with 1 quest instance being used in more than 1 location
            foreach (var conditionLocations in QuestManager.GetState().LocationController.ProvideRegisteredLocations[questInstance.Quest])
            {
                // Reset for each condition; once a tile is focused, this flag stops both the inner
                // and outer loops.
                bool focusedOnTile = false;

                foreach (var location in conditionLocations.Value)
                {
                    switch (location.Item1)
                    {
                        case PCStructureInstance structureInstance:
                            // The search continues after structures and clusters, so a later tile
                            // in the same condition is still focused.
                            GridController.Value.RequestFocusOnStructureInstance(structureInstance, false, false, true);
                            break;
                        case PCCluster cluster:
                            GridController.Value.RequestFocusOnSelectedCluster(cluster, false);
                            break;
                        case PCTerrainGridTile tile:
                            // Tiles are focused through their billboard anchor, which sits at the
                            // tile's ground centre.
                            GridController.Value.RequestFocusOnTransform(TileBillboardsList[tile].GameObjectForTransform.transform, false);
                            focusedOnTile = true;
                            break;
                    }

                    if (focusedOnTile) break;
                }

                if (focusedOnTile) return;
            }
        }

        #endregion
        
        /// <summary>
        /// Markers for locations registered before this call are drawn first; the subscriptions
        /// below then handle later changes.
        /// </summary>
        public void Initialize()
        {
            RefreshTileBillboardList();

            QuestManager.GetState().LocationController.EventNonSerializedTileLocationTargetRegistered += ShowQuestBillboard;
            QuestManager.GetState().LocationController.EventNonSerializedTileLocationTargetUnregistered += HideQuestBillboard;

            GameEventsManager.GetState().TimeoutsController.EventNonSerializedTileLocationTargetRegistered += ShowEventBillboard;
            GameEventsManager.GetState().TimeoutsController.EventNonSerializedTileLocationTargetUnregistered += HideEventBillboard;
        }

        /// <summary>
        /// Walks each quest, then each condition ID, then its locations. Only locations that are
        /// terrain tiles get billboards; structures and clusters are skipped.
        /// </summary>
        private void RefreshTileBillboardList()
        {
            foreach (var quest in QuestManager.GetState().LocationController.ProvideRegisteredLocations)
            {
                PCQuest actualQuest = quest.Key;

                foreach (var questLocations in quest.Value)
                {
                    string questConditionID = questLocations.Key;

                    foreach (var questLocation in questLocations.Value)
                    {
                        var questLocationTile = questLocation.Item1;
                        var markerType = questLocation.Item2;

                        if (questLocationTile is PCTerrainGridTile terrainTile)
                        {
                            ShowQuestBillboard(questConditionID, terrainTile, markerType, actualQuest);
                        }
                    }
                }
            }
        }

        private void ShowQuestBillboard(string questConditionID, PCTerrainGridTile tile, PCQuestsLocationController.MarkerType markerType,
                                        PCQuest quest)
        {
            if (tile == null) return;
            
            // The first marker on a tile creates its entry, with anchors parented under this
            // controller's transform.
            if (!TileBillboardsList.ContainsKey(tile))
            {
                TileBillboardsList[tile] = new PCUITileBillboards(tile, transform, BillboardIconsCollection,
                                                                  WorldViewController, GameEventsManager);
            }

            TilesWithQuestBillboards.Add(tile);
            TileBillboardsList[tile].ShowQuestBillboard(questConditionID, markerType, quest);
        }

        private void HideQuestBillboard(string questConditionID, PCTerrainGridTile tile)
        {
            // True means other quest conditions still mark this tile, so the entry stays.
            bool result = TileBillboardsList[tile].HideQuestBillboard(questConditionID, tile);

            if (result) return;

            TilesWithQuestBillboards.Remove(tile);
            // The tile still has event markers, which need the entry and its anchors.
            if (TilesWithEventBillboards.Contains(tile)) return;
            
            // Both transforms of the entry are destroyed once the tile has no quest or event markers.
            Destroy(TileBillboardsList[tile].GameObjectForTransform);
            Destroy(TileBillboardsList[tile].GameObjectForEventBillboardsTransform);
            TileBillboardsList[tile] = null;
            TileBillboardsList.Remove(tile);
        }

        #region Call from UI
        
        [UsedImplicitly]
        public void FocusOnRequestedTile(PCTerrainGridTile tile)
        {
            // Raised through the tile's focus event, which is bound only while event markers
            // exist; a tile without an entry is ignored.
            if (!TileBillboardsList.ContainsKey(tile)) return;
            GridController.Value.RequestFocusOnTransform(TileBillboardsList[tile].GameObjectForTransform.transform);
        }
        #endregion

        private void ShowEventBillboard(PCGameEventInstance eventInstance, PCTerrainGridTile tile)
        {
            if (tile == null) return;
            
            if (!TileBillboardsList.ContainsKey(tile))
            {
                TileBillboardsList[tile] = new PCUITileBillboards(tile, transform, BillboardIconsCollection, WorldViewController,
                                                                  GameEventsManager);
            }

            // Unsubscribing first keeps a single handler bound when several events mark the same
            // tile.
            TileBillboardsList[tile].Tile.EventFocusCameraOnTileBillboardPosition -= FocusOnRequestedTile;
            TileBillboardsList[tile].Tile.EventFocusCameraOnTileBillboardPosition += FocusOnRequestedTile;
            
            TilesWithEventBillboards.Add(tile);
            TileBillboardsList[tile].ShowEventBillboard(eventInstance);
        }

        private void HideEventBillboard(PCGameEventInstance eventInstance, PCTerrainGridTile tile)
        {
            // True means other delayed events still mark the tile.
            bool result = TileBillboardsList[tile].HideEventBillboard(eventInstance);

            if (result) return;
            
            TilesWithEventBillboards.Remove(tile);
            // The focus hook is dropped as soon as the last event marker goes, even if quest
            // markers keep the entry.
            TileBillboardsList[tile].Tile.EventFocusCameraOnTileBillboardPosition -= FocusOnRequestedTile;
            if (TilesWithQuestBillboards.Contains(tile)) return;

            // Mirrors HideQuestBillboard: both transforms are destroyed before the whole
            // tile entry is dropped.
            Destroy(TileBillboardsList[tile].GameObjectForTransform);
            Destroy(TileBillboardsList[tile].GameObjectForEventBillboardsTransform);
            TileBillboardsList[tile] = null;
            TileBillboardsList.Remove(tile);
        }

        private void OnDestroy()
        {
            // Checked with Unity's object truthiness, so handlers are removed only from
            // controllers that are still alive.
            if (QuestManager.GetState().LocationController)
            {
                QuestManager.GetState().LocationController.EventNonSerializedTileLocationTargetRegistered -= ShowQuestBillboard;
                QuestManager.GetState().LocationController.EventNonSerializedTileLocationTargetUnregistered -= HideQuestBillboard;
            }

            if (GameEventsManager.GetState().TimeoutsController)
            {
                GameEventsManager.GetState().TimeoutsController.EventNonSerializedTileLocationTargetRegistered -= ShowEventBillboard;
                GameEventsManager.GetState().TimeoutsController.EventNonSerializedTileLocationTargetUnregistered -= HideEventBillboard;
            }
        }
    }
}
