/*
 * Holds the preview objects that terrain grid selection shows while buildings, roads or platforms
 * are being placed, and the steps that evaluate them. Each ObjectToBuildData wraps a prefab
 * instance with its archetype, target tiles, size and billboards. Connectivity is found by walking
 * four-way tile neighbours into a set kept in PlatformState, and objects left outside that set are
 * disabled and their tile counters rolled back. Material checks then run over the connected
 * objects in order, feeding a running material total and the road and connector counters in
 * BuildCountersState. Other passes tint renderers, rotate pieces, refresh bridges and flag
 * district merges, with the small structs carrying state between them by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Extensions;
using PC.Laws;
using PC.Logistics;
using PC.WorldView;
using DG.Tweening;
using I2.Loc;
using Rewired;
using Sirenix.Utilities;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : Sirenix.OdinInspector.SerializedMonoBehaviour
    {
        /// <summary>
        /// One placed preview object. Most visual and prefab data is read through PrefabInstance,
        /// so every property that forwards to it needs a non-null instance from the constructor
        /// onward.
        /// </summary>
        public class ObjectToBuildData
        {
            public PCWorldViewController WorldViewController;
            public PCTerrainGridManager TerrainGridManager;
            public IBuildableArchetype BuildingArchetype;
            /// <summary>
            /// Grid tiles this object will cover. Connectivity and counter code iterates these, and
            /// a tile in this list is never treated as its own neighbour.
            /// </summary>
            public List<PCTerrainGridTile> TilesToOccupy;
            /// <summary>
            /// Frame of the last move. The bridge pass treats 0 as never moved and, like a move in
            /// the current frame, refreshes the bridge at once instead of deferring it.
            /// </summary>
            public int LastPositionChangedAtFrame;
            public PCPrefabInstance PrefabInstance { get; private set; }
            public Transform ObjectTransform { get; private set; }
            public List<Renderer> ObjectRenderers { get { return this.PrefabInstance.ObjectRenderers; } }
            public List<Collider> ObjectColliders { get { return this.PrefabInstance.ObjectColliders; } }
            public PCBillboards Billboards { get; private set; }

            public GameObject Prefab { get { return this.PrefabInstance.SourcePrefab; } }
            public PCWorldViewBuilding[] WorldViewBuildings { get { return this.PrefabInstance.WorldViewBuildings; } }
            
            public PrefabModificatorComponent PrefabModificator { get { return this.PrefabInstance.PrefabModificator; } }
            public PCWorldViewBridgeVisualController BridgeVisualController { get { return this.PrefabInstance.BridgeVisualController; } }
            public PCVisibleObjectPrefabProperties PrefabProperties { get { return this.PrefabInstance.PrefabProperties; } }

            public bool IsBuildingOrRuins { get { return this.PrefabInstance.IsBuildingOrRuins; } }
            public bool IsPrimitive { get { return this.PrefabInstance.IsPrimitive; } }
            public bool ShouldOverrideMaterial { get { return this.PrefabInstance.ShouldOverrideMaterial; } }
            public bool ShouldBeIgnored = true;
            /// <summary>
            /// Cleared when the object is not connected to ground or a platform neighbour. While
            /// false, the object is skipped by the connectivity walk, the counters and the district
            /// merge scan.
            /// </summary>
            public bool CanBuild = true;
            /// <summary>
            /// Result of the latest material check. It decides whether the object also counts
            /// toward the available-tile counters, not only the overall ones.
            /// </summary>
            public bool HaveMaterials = true;
            public int Width { get; private set; }
            public int Length { get; private set; }

            public Color PrimitiveColor { get; private set; }

            /// <summary>
            /// Scales the instance, either uniformly to 1 or to the grid manager's legacy rescaler
            /// when the archetype asks for legacy world scale, then creates billboards attached to
            /// the instance's transform.
            /// </summary>
            public ObjectToBuildData(PCPrefabInstance prefabInstance, float billboardScale, float billboardContentScale, PCWorldViewController worldViewController, PCTerrainGridManager terrainGridManager, IBuildableArchetype buildingArchetype)
            {
                this.WorldViewController = worldViewController;
                this.TerrainGridManager = terrainGridManager;
                this.BuildingArchetype = buildingArchetype;
                this.PrefabInstance = prefabInstance;
                this.ObjectTransform = prefabInstance.transform;
                // With no archetype the scale stays 1, so a null archetype is allowed here.
                float scale = 1;
                if (this.BuildingArchetype != null && this.BuildingArchetype.PrefabUseLegacyWorldScale())
                {
                    scale = this.TerrainGridManager.LegacyWorldRescaler;
                }
                // Scale is set on all three axes, replacing any local scale the prefab instance
                // had.
                this.ObjectTransform.localScale = Vector3.one * scale;

                this.Billboards = new PCBillboards();
                this.Billboards.Initialize(this.WorldViewController, this.ObjectTransform, billboardScale, billboardContentScale);
            }

            /// <summary>
            /// Copies only the size and the primitive colour from another entry. The prefab
            /// instance, tiles, flags and billboards stay as they are.
            /// </summary>
            public void OverridePrefabWith(ObjectToBuildData data)
            {
                this.Width = data.Width;
                this.Length = data.Length;
                this.PrimitiveColor = data.PrimitiveColor;
            }
            public void SetSize(int width, int length)
            {
                this.Width = width;
                this.Length = length;
            }

            public void SetPrimitiveColor(Color primitiveColor)
            {
                this.PrimitiveColor = primitiveColor;
            }

            /// <summary>
            /// Runs the billboard late update and then reports the object as selected, so a
            /// preview's billboards are handled as selected on each call.
            /// </summary>
            public void OnLateUpdate()
            {
                this.Billboards.OnLateUpdate();
                this.Billboards.OnSelectionChanged(true);
            }

            /// <summary>
            /// Releases the billboards only. The prefab instance and its transform are not touched
            /// here.
            /// </summary>
            public void Dispose()
            {
                this.Billboards.Dispose();
            }
        }

        /// <summary>
        /// Depth-first walk: adds the object to the connected set, then recurses into every
        /// buildable object marked on a left, right, down or up neighbour of any of its tiles.
        /// Recursion depth grows with the length of the chain of touching objects.
        /// </summary>
        private static void CollectConnectedObjectsToBuild(ObjectToBuildData objectToCheck, ref PlatformState platformData)
        {
            // The connected set doubles as the visited set. Without this early return, two
            // touching objects would recurse into each other forever.
            if (platformData.objectsToBuildConnectedToGroundOrPlatformNeighbor.Contains(objectToCheck))
            {
                return;
            }

            platformData.objectsToBuildConnectedToGroundOrPlatformNeighbor.Add(objectToCheck);

            foreach (PCTerrainGridTile tileToOccupy in objectToCheck.TilesToOccupy)
            {
                // Only the four edge neighbours count. Objects touching only at a corner are not
                // connected.
                List<PCTerrainGridTile> neighborTiles = tileToOccupy.GetNeighborTiles(new (int, int)[]
                {
                    new ValueTuple<int, int>(-1, 0),
                    new ValueTuple<int, int>(1, 0),
                    new ValueTuple<int, int>(0, -1),
                    new ValueTuple<int, int>(0, 1)
                }).ToList();
                foreach (PCTerrainGridTile neighbor in neighborTiles)
                {
                    // Skips missing tiles, tiles of this same object and tiles with no
                    // building-phase mark, so only other planned objects are followed.
                    if (!PCTerrainGridTile.Exist(neighbor) || objectToCheck.TilesToOccupy.Contains(neighbor) ||
                        !neighbor.IsTileMarkedInBuildingPhase)
                    {
                        continue;
                    }

                    // The object marked on the neighbour tile is read back as an
                    // ObjectToBuildData.
                    ObjectToBuildData neighborData =
                        neighbor.ObjectFromTileMarkedInBuildingPhase as ObjectToBuildData;
                    if (!neighborData.CanBuild)
                    {
                        continue;
                    }

                    CollectConnectedObjectsToBuild(neighborData, ref platformData);
                }
            }
        }

        /// <summary>
        /// Every candidate the connectivity walk did not reach loses its highlight and its
        /// buildable flag, and has its tile counters undone. This is the reverse of what
        /// AddObjectToBuildToCounters adds for it.
        /// </summary>
        private void DisableObjectsNotConnectedToGroundOrPlatform(ref SelectionState selection, ref BuildCountersState buildData, ref PlatformState platformData)
        {
            foreach (ObjectToBuildData data in platformData.objectsThatCanBeBuild)
            {
                if (platformData.objectsToBuildConnectedToGroundOrPlatformNeighbor.Contains(data))
                {
                    continue;
                }

                // Redraws the object's tiles as not buildable, still passing the current material
                // flag.
                this.TerrainGridController.UpdateInteractionTextureByTiles(data.TilesToOccupy, false, data.HaveMaterials);
                data.CanBuild = false;
                PCLogisticRoad roadArchetype = data.BuildingArchetype as PCLogisticRoad;
                // Ref locals choose which counter pair is changed. Regular roads switch to the
                // road counters, and all other objects keep the connector counters.
                ref int currentBuildTilesToBuild = ref buildData.overallConnectorTilesToBuild;
                ref int currentAvailableTilesToBuild = ref buildData.availableConnectorTilesToBuild;
                if (roadArchetype != null && !roadArchetype.IsRegionsConnector())
                {
                    currentBuildTilesToBuild = ref buildData.overallRoadTilesToBuild;
                    currentAvailableTilesToBuild = ref buildData.availableRoadTilesToBuild;
                }

                if (data.HaveMaterials)
                {
                    // The counters matching the kind of road the piece is are rolled back here.
                    currentAvailableTilesToBuild--;
                }

                // The overall counter drops for every disconnected object, whether or not it had
                // materials.
                currentBuildTilesToBuild--;
                // Updates the building-phase mark on the object's tiles with false, the same mark
                // the connectivity walk reads through IsTileMarkedInBuildingPhase.
                this.MarkTileInBuildingPhase(data.TilesToOccupy, data, false);
            }
        }

        /// <summary>
        /// Sets the district merge flag when the buildable platform pieces would touch more than
        /// one existing cluster that the flood fills tie together. It runs only for platforms, and
        /// only while district administration is not supported.
        /// </summary>
        private void CheckDistrictMergeWarning(ref SelectionState selection, ref PlatformState platformData)
        {
            if (!selection.chosenArchetypeToBuildIsPlatform)
            {
                return;
            }

            if (this.LawManager.DistrictAdministrationSupported)
            {
                return;
            }

            HashSet<PCCluster> checkClusters = new HashSet<PCCluster>();
            HashSet<PCTerrainGridTile> checkTiles = new HashSet<PCTerrainGridTile>();
            HashSet<int> checkBaseRegionIDs = new HashSet<int>();
            // Bounding box of all buildable tiles, grown by one tile on each side. For example,
            // tiles with X from 5 to 7 give xMin 4 and xMax 8, and this box limits the area the
            // cluster recalculation covers.
            int xMin = int.MaxValue;
            int yMin = int.MaxValue;
            int xMax = int.MinValue;
            int yMax = int.MinValue;

            foreach (ObjectToBuildData data in platformData.objectsThatCanBeBuild)
            {
                if (!data.CanBuild)
                {
                    continue;
                }

                foreach (PCTerrainGridTile tile in data.TilesToOccupy)
                {
                    xMin = Mathf.Min(xMin, tile.GlobalIndex_X - 1);
                    yMin = Mathf.Min(yMin, tile.GlobalIndex_Y - 1);
                    xMax = Mathf.Max(xMax, tile.GlobalIndex_X + 1);
                    yMax = Mathf.Max(yMax, tile.GlobalIndex_Y + 1);
                    // Every existing edge neighbour that has a cluster is recorded. Its cluster
                    // becomes a merge candidate, and the tile becomes a flood-fill start point.
                    List<PCTerrainGridTile> neighborTiles = tile.GetHorizontalAndVerticalNeighborTiles();
                    foreach (PCTerrainGridTile neighbor in neighborTiles)
                    {
                        if (!PCTerrainGridTile.Exist(neighbor))
                        {
                            continue;
                        }

                        PCCluster cluster = neighbor.GetClusterOnTile();
                        if (cluster)
                        {
                            checkClusters.Add(cluster);
                            checkTiles.Add(neighbor);
                        }
                    }
                }
            }

            // The second test uses Unity's overloaded bool, so clusters that are destroyed but not
            // yet null are also dropped.
            checkClusters.RemoveWhere((cluster) => cluster == null || !cluster);
            if (!checkBaseRegionIDs.IsNullOrEmpty())
            {
                foreach (var cluster in checkClusters)
                {
                    checkBaseRegionIDs.Remove(cluster.BaseRegionAvailabilityID);
                }
            }

            if (!checkTiles.IsNullOrEmpty())
            {
                Dictionary<PCCluster, HashSet<PCTerrainGridTile>> clusterToFloodTiles = new Dictionary<PCCluster, HashSet<PCTerrainGridTile>>();
                // For each start tile, a flood set recorded under another cluster that already
                // contains the tile is merged into this tile's cluster entry. Otherwise a fresh
                // area fill is computed from the tile inside the bounding box, and its tiles are
                // merged in if that call succeeds.
                foreach (PCTerrainGridTile tile in checkTiles)
                {
                    PCCluster cluster = tile.GetClusterOnTile();
                    if (TryGetFloodFillClusterByTile(tile, out var resultCluster, ref clusterToFloodTiles))
                    {
                        AddFloodFillCluster(clusterToFloodTiles[resultCluster], ref clusterToFloodTiles, cluster);
                    }
                    else if (this.ClusterManager.RecalculateAreaClusterTiles(tile.GetLogisticPosition(), xMin, yMin, xMax, yMax, null, true))
                    {
                        AddFloodFillCluster(this.ClusterManager.CurrentlyCalculatedCluster.Tiles, ref clusterToFloodTiles, cluster);
                    }
                }

                // A cluster stays a candidate only if each of its start tiles lies in a flood set
                // recorded under a different cluster. One unreached tile removes its cluster.
                foreach (PCTerrainGridTile tile in checkTiles)
                {
                    if (!TryGetFloodFillClusterByTile(tile, out _, ref clusterToFloodTiles))
                    {
                        checkClusters.Remove(tile.GetClusterOnTile());
                    }
                }
            }

            int count1 = checkBaseRegionIDs.Count;
            // Two or more candidates, counting clusters and base region IDs together, mean a
            // merge.
            if (checkClusters.Count + count1 > 1)
            {
                string names = "";
                foreach (PCCluster cluster in checkClusters)
                {
                    if (!string.IsNullOrEmpty(names))
                    {
                        names += ", ";
                    }

                    names += cluster.GetClusterName();
                }

                if (count1 > 0)
                {
                    if (!string.IsNullOrEmpty(names))
                    {
                        names += ", ";
                    }

                    // The number tag is empty for a single base region and reads like "3x" for
                    // three. TrimEnd then strips the trailing whitespace left by an empty tag.
                    string countTag = "";
                    if (count1 > 1)
                    {
                        countTag += count1 + "x";
                    }

                    names += LocalizationStaticKeys.DISTRICTNAMES_Default.GetTranslationFromId(new Dictionary<string, string> {{"Number", countTag}}).TrimEnd();
                }

                var _ = LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_DistrictMerge.GetTranslationFromId(new Dictionary<string, string> {{"DistrictNames", names}});
                // The flag is stored on the caller's SelectionState because the struct is passed
                // by ref.
                selection.shouldShowDistrictMergeWarning = true;
            }

            // Searches every flood set except the one keyed by the tile's own cluster, returning
            // the first other cluster whose set holds the tile.
            bool TryGetFloodFillClusterByTile(PCTerrainGridTile tile, out PCCluster cluster, ref Dictionary<PCCluster, HashSet<PCTerrainGridTile>> clusterToFloodTiles)
            {
                cluster = null;
                foreach (var kv in clusterToFloodTiles)
                {
                    if (kv.Key == tile.GetClusterOnTile())
                    {
                        continue;
                    }

                    if (kv.Value.Contains(tile))
                    {
                        cluster = kv.Key;
                        return true;
                    }
                }

                return false;
            }

            // When the cluster has no entry yet, the given set becomes its entry; otherwise the
            // tiles are merged into the existing one.
            void AddFloodFillCluster(HashSet<PCTerrainGridTile> tilesWithFill, ref Dictionary<PCCluster, HashSet<PCTerrainGridTile>> clusterToFloodTiles, PCCluster cluster)
            {
                if (clusterToFloodTiles.TryGetValue(cluster, out var set))
                {
                    set.AddRange(tilesWithFill);
                    return;
                }

                clusterToFloodTiles.Add(cluster, tilesWithFill);
            }
        }

        /// <summary>
        /// The running material total is cleared and then rebuilt object by object. Each connected
        /// object is checked against what the objects before it in the set have already taken, so
        /// the order of the set affects which objects get materials.
        /// </summary>
        private void UpdateMaterialsForObjectsToBuild(ref SelectionState selection, ref ObjectListState listData, ref BuildCountersState buildData, ref PlatformState platformData)
        {
            this.MaterialsForNewBuilds.ClearSet();

            foreach (ObjectToBuildData data in platformData.objectsToBuildConnectedToGroundOrPlatformNeighbor)
            {
                // The check must run before the counters are updated, because the road price test
                // reads the available counter as it stands before this object is added.
                ValueByResourceData alreadyNeededMaterials = this.UpdateHaveMaterialsForObjectToBuild(data, ref selection, ref listData, ref buildData);
                this.AddObjectToBuildToCounters(data, alreadyNeededMaterials, ref selection, ref buildData);
            }
        }

        /// <summary>
        /// Returns a copy of the running material total taken before this object, after passing it
        /// to the material check. The caller later writes that copy back as the new total. The
        /// result is null when MaterialsForNewBuilds is null.
        /// </summary>
        private ValueByResourceData UpdateHaveMaterialsForObjectToBuild(ObjectToBuildData objectToBuildData, ref SelectionState selection, ref ObjectListState listData, ref BuildCountersState buildData)
        {
            Vector3 position = objectToBuildData.ObjectTransform.position;
            bool haveMaterials = true;
            ref int currentBuildTilesToBuild = ref buildData.overallRoadTilesToBuild;
            ref int currentAvailableTilesToBuild = ref buildData.availableRoadTilesToBuild;

            ValueByResourceData alreadyNeededMaterials = null;
            if (this.MaterialsForNewBuilds != null)
            {
                alreadyNeededMaterials = new ValueByResourceData();
                alreadyNeededMaterials.AddFromAnother(this.MaterialsForNewBuilds.GetValueByResourceData());
            }

            if (buildData.isRoad)
            {
                if (!this.DoRefreshHoverUI)
                {
                    // The hover UI refresh is requested only while a start tile is set or the
                    // preview list is non-empty, and once true it is not cleared here.
                    this.DoRefreshHoverUI = this.StructureBuildingStartTile != null || this.ObjectToBuildList.Count > 0;
                }

                PCLogisticRoad logisticRoad = objectToBuildData.BuildingArchetype as PCLogisticRoad;
                if (logisticRoad.IsRegionsConnector())
                {
                    currentAvailableTilesToBuild = ref buildData.availableConnectorTilesToBuild;
                    currentBuildTilesToBuild = ref buildData.overallConnectorTilesToBuild;
                }
                // A full material check runs only when the road's price counter plus this kind's
                // available tiles is a multiple of RoadTilesPerPrice. With 4 tiles per price,
                // counter 1 and 2 available, 3 % 4 is not 0 and the tile passes without a check;
                // with 3 available, 4 % 4 is 0 and stock is checked.
                haveMaterials = (this.LogisticManager.GetState().GetRoadPriceCounter(logisticRoad) + currentAvailableTilesToBuild) % this.Defaults.RoadTilesPerPrice != 0 ||
                                this.HaveMaterialsToBuildObjectAtPosition(objectToBuildData.BuildingArchetype, position, listData.selectionStatusCollection, alreadyNeededMaterials, currentBuildTilesToBuild);
            }
            else
            {
                haveMaterials = this.HaveMaterialsToBuildObjectAtPosition(objectToBuildData.BuildingArchetype, position, listData.selectionStatusCollection, alreadyNeededMaterials);
                haveMaterials = true;
            }

            // The test controller override applies only when its instance exists and has its
            // ignore option set.
            if (!haveMaterials && PCArchTestController.Instance && PCArchTestController.Instance.IgnoreMaterialsNeed)
            {
                haveMaterials = true;
            }

            objectToBuildData.HaveMaterials = haveMaterials;

            return alreadyNeededMaterials;
        }

        /// <summary>
        /// Adds a buildable object to the running totals. The material snapshot replaces
        /// MaterialsForNewBuilds, and for roads the overall counter of the matching kind is
        /// incremented, with the available counter also incremented when materials were found.
        /// </summary>
        private void AddObjectToBuildToCounters(ObjectToBuildData objectToBuildData, ValueByResourceData alreadyNeededMaterials, ref SelectionState selection, ref BuildCountersState buildData)
        {
            // Objects already disabled add nothing, so the rollback in
            // DisableObjectsNotConnectedToGroundOrPlatform is not repeated here.
            if (!objectToBuildData.CanBuild)
            {
                return;
            }
            
            if (alreadyNeededMaterials != null)
            {
                this.MaterialsForNewBuilds.ClearSet();
                this.MaterialsForNewBuilds.SetValueByResourceData(alreadyNeededMaterials);
            }

            PCLogisticRoad roadArchetype = objectToBuildData.BuildingArchetype as PCLogisticRoad;
            if (roadArchetype != null)
            {
                ref int currentBuildTilesToBuild = ref buildData.overallRoadTilesToBuild;
                ref int currentAvailableTilesToBuild = ref buildData.availableRoadTilesToBuild;
                if (roadArchetype.IsRegionsConnector())
                {
                    currentAvailableTilesToBuild = ref buildData.availableConnectorTilesToBuild;
                    currentBuildTilesToBuild = ref buildData.overallConnectorTilesToBuild;
                }

                if (objectToBuildData.HaveMaterials)
                {
                    currentAvailableTilesToBuild++;
                }

                currentBuildTilesToBuild++;
            }
        }

        /// <summary>
        /// Tints the first objectToBuildListCount previews. Every renderer is switched on or off by
        /// the interaction flag, and each material is swapped for an instance from the building
        /// manager with its base colour alpha set to 0.75.
        /// </summary>
        private void UpdateObjectsToBuildMaterials(ref SelectionState selection, ref ObjectListState listData, ref BuildCountersState buildData)
        {
            for (int i = 0; i < listData.objectToBuildListCount; i++)
            {
                ObjectToBuildData objectToBuildData = this.ObjectToBuildList[i];

                if (objectToBuildData.ObjectRenderers.Count > 0)
                {
                    foreach (var renderer in objectToBuildData.ObjectRenderers)
                    {
                        // Destroyed renderers fail Unity's bool check and are skipped.
                        if (!renderer)
                        {
                            continue;
                        }

                        renderer.enabled = buildData.canBuildNowBecauseOfInteraction;
                        // Unity returns a copy of the shared materials array, so edits only take
                        // effect through the assignment below.
                        Material[] sharedMaterials = renderer.sharedMaterials;
                        int materialCount = sharedMaterials.Length;
                        bool shouldApply = false;
                        for (var materialIndex = 0; materialIndex < materialCount; materialIndex++)
                        {
                            Material material = sharedMaterials[materialIndex];

                            Color materialBaseColor = material.GetColor(ShaderPropertyIDs.BaseColor);
                            materialBaseColor.a = 0.75f;
                            Material newMaterial = this.BuildingManager.TryGetOrCreateMaterialInstance(material, materialBaseColor);
                            if (material != newMaterial)
                            {
                                material = sharedMaterials[materialIndex] = newMaterial;
                                shouldApply = true;
                            }
                        }
                        // The array is written back only when at least one material was swapped,
                        // so renderers whose materials are already tinted are left alone.
                        if (shouldApply)
                        {
                            renderer.sharedMaterials = sharedMaterials;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// For each preview, lets the prefab modificator choose a quarter-turn count and applies it
        /// as a Y rotation, then refreshes any bridge visual.
        /// </summary>
        private void UpdateObjectsToBuildRotationAndBridges(ref SelectionState selection, ref ObjectListState listData, ref BuildCountersState buildData)
        {
            // prev and next are reset once before the loop, not on each pass, so an index with no
            // neighbour on one side keeps the value from an earlier pass.
            buildData.prevObjectToBuildData = null;
            buildData.nextObjectToBuildData = null;

            for (int i = 0; i < listData.objectToBuildListCount; i++)
            {
                ObjectToBuildData objectToBuildData = this.ObjectToBuildList[i];
                
                ObjectToBuildData[] objectToBuildDataToIgnore = null;
                // Rectangle placement passes no ignore list. Other shapes pass the list neighbours
                // before and after the current index as the objects to ignore.
                if (this.BuildingShapeType == EBuildingShapeType.Rectangle)
                {
                    objectToBuildDataToIgnore = null;
                }
                else
                {
                    if (i - 1 >= 0)
                    {
                        buildData.prevObjectToBuildData = this.ObjectToBuildList[i - 1];
                    }

                    if (i + 1 < listData.objectToBuildListCount)
                    {
                        buildData.nextObjectToBuildData = this.ObjectToBuildList[i + 1];
                    }

                    objectToBuildDataToIgnore = new ObjectToBuildData[] { buildData.prevObjectToBuildData, buildData.nextObjectToBuildData};
                }

                if (this.TryUpdatePrefabModificatorInObjectToBuild(objectToBuildData, objectToBuildDataToIgnore, out int count))
                {
                    // The count is in quarter turns. For example, a count of 3 gives 270 degrees
                    // on Y, and the existing X and Z angles are kept.
                    int angle = count * 90;
                    var rotation = objectToBuildData.ObjectTransform.localRotation.eulerAngles;
                    objectToBuildData.ObjectTransform.localRotation = Quaternion.Euler(rotation.x, angle, rotation.z);
                }

                if (objectToBuildData.BridgeVisualController)
                {
                    // A bridge that moved this frame, or whose move frame was never set, refreshes
                    // at once; otherwise it is only marked for a later update.
                    if (objectToBuildData.LastPositionChangedAtFrame == 0 || objectToBuildData.LastPositionChangedAtFrame == Time.frameCount)
                    {
                        objectToBuildData.BridgeVisualController.OnPositionChanged();
                    }
                    else
                    {
                        objectToBuildData.BridgeVisualController.MarkToUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Runs a path search with obstacle and ground checks between the search tiles, storing the
        /// path in the result.
        /// </summary>
        private void FindPathWithGroundCheck(ref PathSearchState search, ref PathResultState result)
        {
            // The end tile is added to the unreachable set before the search, whatever the search
            // returns.
            this.UnreachableTilesForCurrentPathFindWithTileGroundCheck.Add(search.endTile);
            result.path = this.PathFinding.FindAPath(search.startTile, search.endTile, search.requiredTileTypes, VM.Pathfinding.EPathCheckType.TileObstacleCheck | VM.Pathfinding.EPathCheckType.TileGroundCheck, out PCPathFindingData data, search.chosenArchetypeAsRoad);
            // The search data is a Unity object that is not needed once the path is stored, so it
            // is destroyed at once instead of at the end of the frame.
            DestroyImmediate(data);
        }

        /// <summary>
        /// Result of a raycast: whether something was hit and the transform that was hit.
        /// </summary>
        private struct RaycastState
        {
            public bool isSomethingRaycasted;
            public Transform raycastedTransform;
        }

        /// <summary>
        /// Per-update selection data shared by ref between the placement steps: the chosen
        /// archetype and its kind, the cursor tile and position, slot counts and sizes, tile scale,
        /// offsets, and the district merge flag.
        /// </summary>
        private struct SelectionState
        {
            public PCTerrainGridSelectionController controller;
            public PCLogisticRoad chosenArchetypeAsRoad;
            public PCTerrainGridTile currentTile;
            public Vector3 clampedCursorPosition;
            public Vector2 distCurToStartVec;
            public int xCount;
            public float minValueX;
            public Vector2 scaledSlots;
            public int yCount;
            public float minValueY;
            public bool chosenArchetypeToBuildIsPlatform;
            public IBuildableArchetype chosenArchetypeToBuild;
            public Vector3 newPos;
            public float worldOffsetByX;
            public float worldOffsetByY;
            public Vector2Int slots;
            public float halfUnitsPerTileScale;
            public bool chosenArchetypeToBuildIsRoad;
            public bool shouldSwapSlotSize;
            public float unitsPerTileScale;
            public bool shouldShowDistrictMergeWarning;
        }

        /// <summary>
        /// Preview list data: how many leading entries of ObjectToBuildList are active, and the
        /// selection status collection used in material checks.
        /// </summary>
        private struct ObjectListState
        {
            public int objectToBuildListCount;
            public PCTerrainGridSelectionStatusCollection selectionStatusCollection;
        }

        /// <summary>
        /// Tile counters for roads and region connectors. The overall counters count every
        /// buildable piece, and the available counters count only pieces with materials. It also
        /// holds the list neighbours used as an ignore list during rotation, and placement flags.
        /// </summary>
        private struct BuildCountersState
        {
            public ObjectToBuildData prevObjectToBuildData;
            public bool randomRotate;
            public bool isRoad;
            public bool isDecoration;
            public int availableConnectorTilesToBuild;
            public int overallConnectorTilesToBuild;
            public int overallRoadTilesToBuild;
            public int availableRoadTilesToBuild;
            public bool canBuildNowBecauseOfInteraction;
            public ObjectToBuildData nextObjectToBuildData;
        }

        /// <summary>
        /// Wraps a single loop index so it can be passed by ref.
        /// </summary>
        private struct IndexState
        {
            public int i;
        }

        /// <summary>
        /// Wraps a single preview entry so it can be passed by ref.
        /// </summary>
        private struct ObjectToBuildState
        {
            public ObjectToBuildData objectToBuildData;
        }

        /// <summary>
        /// Working data for placing one preview: its archetype, the chosen rotation and slot swap,
        /// the tiles near and under it, and its position.
        /// </summary>
        private struct PlacementState
        {
            public IBuildableArchetype currentObjectToBuildArchetype;
            public bool preferredShouldSwapSlotSize;
            public PCTerrainGridTile newNearBestTileForObjectToBuild;
            public bool preferredRotate;
            public int rotationIndex;
            public PCTerrainGridTile underTile;
            public Vector3 currentObjectPosition;
        }

        /// <summary>
        /// Pairs a preview entry with the position it is being moved to.
        /// </summary>
        private struct ObjectPositionState
        {
            public ObjectToBuildData objectToBuildData;
            public Vector3 currentObjectPosition;
        }
    }
}
