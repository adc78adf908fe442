/*
 * Drives the building-phase preview of structures under the cursor. A raycast hit is resolved to a
 * tagged transform, and the preview list is sized for the current shape: a path, a rectangle, or
 * an L-shaped line. Each preview object is then positioned, given its archetype, snapped, lifted
 * to the right height and rotated, and it marks the tiles it would occupy.
 * UpdateObjectToBuildCount grows or shrinks ObjectToBuildList, and UpdateObjectsToBuild walks that
 * list in index order, since later pieces read StructureBuildingStartTile, the path positions and
 * the previous piece's position. A separate pass then checks materials and buildability, and for
 * platforms a connectivity pass keeps only the pieces linked to ground or to an existing platform.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
    {
        /// <summary>
        /// Normalises a raycast hit so it points at a transform carrying targetsTag. A hit that
        /// lacks the tag is replaced by its direct parent when the parent has the tag; otherwise
        /// the hit is dropped by clearing isSomethingRaycasted. A hit that already has the tag, or
        /// no hit at all, is left unchanged.
        /// </summary>
        private void ResolveRaycastedTarget(ref RaycastState raycastData)
        {
            if (raycastData.isSomethingRaycasted && !raycastData.raycastedTransform.CompareTag(targetsTag))
            {
                // Only one level up is checked, so a tagged grandparent is not found, and an
                // untagged root object counts as no hit.
                if(raycastData.raycastedTransform.parent != null)
                {
                    if (raycastData.raycastedTransform.parent.CompareTag(targetsTag))
                    {
                        raycastData.raycastedTransform = raycastData.raycastedTransform.parent;
                    }
                    else
                    {
                        raycastData.isSomethingRaycasted = false;    
                    }
                }
                else
                {
                    raycastData.isSomethingRaycasted = false;
                }
            }
        }

        /// <summary>
        /// Brings the number of preview objects in line with the current drag shape. It works out
        /// how many pieces the shape needs and then creates or removes one object per unit of
        /// difference. Without a start tile there is no drag, so the path positions and the whole
        /// list are cleared.
        /// </summary>
        private void UpdateObjectToBuildCount(ref SelectionState selection)
        {
            if (StructureBuildingStartTile != null)
            {
                // The default of one piece covers shapes that are not a path and have no extent
                // along either axis.
                var shouldBuildCount = 1;
                var shouldCreateObjectCount = 0;
                if (BuildingShapeType == EBuildingShapeType.PathLine)
                {
                    // For a path line, the count is exactly the number of path-find positions, so
                    // CalculateObjectToBuildPosition can index that list by the object index.
                    UpdateProposedPositionsFromFindPath(selection.chosenArchetypeAsRoad, StructureBuildingStartTile, selection.currentTile);
                    shouldBuildCount = ProposedPositionsFromFindPath.Count;
                }
                else
                {
                    // Any earlier path result is discarded so that CalculateObjectToBuildPosition
                    // falls back to the grid shapes below.
                    ProposedPositionsFromFindPath.Clear();
                    // The offset from the first piece to the clamped cursor is flattened to the
                    // ground plane, with world z stored in the vector's y.
                    var distCur = selection.clampedCursorPosition - ObjectToBuildList[0].ObjectTransform.position;
                    selection.distCurToStartVec = new Vector2(distCur.x, distCur.z);
                    // Counts are one plus the whole slot steps covered; adding minValue lets a
                    // partly covered step count. Example: scaledSlots.x = 2, minValueX = 1,
                    // distance 5 gives 1 + floor(6 / 2) = 4 pieces along x.
                    selection.xCount = 1 + Mathf.FloorToInt((Mathf.Abs(selection.distCurToStartVec.x) + selection.minValueX) / selection.scaledSlots.x);
                    selection.yCount = 1 + Mathf.FloorToInt((Mathf.Abs(selection.distCurToStartVec.y) + selection.minValueY) / selection.scaledSlots.y);
                    if (selection.chosenArchetypeToBuildIsPlatform)
                    {
                        // Platforms are capped to an area of max squared. Example: with
                        // MaxPlatformLength 3, max is 6 and the cap is 36.
                        var max = Defaults.Data.MaxPlatformLength * 2;
                        var max2x = max * max;
                        if (selection.xCount * selection.yCount > max2x)
                        {
                            // Scaling by the aspect ratio keeps the shape while hitting the cap,
                            // because (ratio * max) * (max / ratio) = max². Example: 12 x 6 = 72 >
                            // 36, ratio 2, gives x = 12 and y = 3.
                            var cX2Y = selection.xCount / (float)selection.yCount;
                            
                            var x = Mathf.Max(1, Mathf.RoundToInt(cX2Y * max));
                            var y = Mathf.Max(1, Mathf.RoundToInt(max / cX2Y));
                            // When the scaled side would exceed the dragged count, the longer
                            // dragged side is kept and the other is cut to fit the area. Example:
                            // 40 x 2 with cap 36 gives ratio 20 and x = 120 > 40, so the result is
                            // x = 40 and y = max(36 / 40, 1) = 1.
                            if (x > selection.xCount || y > selection.yCount)
                            {
                                x = selection.xCount;
                                y = Mathf.Max(max2x / selection.xCount, 1);
                                
                                if (selection.xCount < selection.yCount)
                                {
                                    x = Mathf.Max(max2x / selection.yCount, 1);
                                    y = selection.yCount;
                                }
                            }

                            selection.xCount = x;
                            selection.yCount = y;
                        }
                            
                        // Each side is then also clamped on its own to MaxPlatformLength * 8 (24
                        // in the example above), so the 40 x 1 strip becomes 24 x 1.
                        if (selection.xCount > Defaults.Data.MaxPlatformLength * 8)
                        {
                            selection.xCount = Defaults.Data.MaxPlatformLength * 8;
                        }
                    
                        if (selection.yCount > Defaults.Data.MaxPlatformLength * 8)
                        {
                            selection.yCount = Defaults.Data.MaxPlatformLength * 8;
                        }
                    }

                    // A rectangle fills every cell, while the other shapes form an L-shaped line
                    // that shares its corner. Example: 4 x 3 needs 12 pieces as a rectangle and 1
                    // + 3 + 2 = 6 otherwise.
                    if (BuildingShapeType == EBuildingShapeType.Rectangle)
                    {
                        shouldBuildCount = selection.xCount * selection.yCount;
                    }
                    else
                    {
                        shouldBuildCount += selection.xCount - 1;
                        shouldBuildCount += selection.yCount - 1;
                    }
                }

                // A positive difference creates that many objects and a negative one removes that
                // many; zero leaves the list untouched.
                shouldCreateObjectCount = shouldBuildCount - ObjectToBuildList.Count;
                for (var i = 0; i < Mathf.Abs(shouldCreateObjectCount); i++)
                {
                    if (shouldCreateObjectCount > 0)
                    {
                        IncreaseStructureToBuild();
                    }
                    else
                    {
                        ReduceStructureToBuild();
                    }
                }
            }
            else
            {
                ProposedPositionsFromFindPath.Clear();
                ClearObjectToBuildList(false);
            }
        }

        /// <summary>
        /// Runs the per-frame placement of every preview object. A first pass unmarks the tiles
        /// each object held and resets its CanBuild and HaveMaterials flags to true. A second pass
        /// places each object in index order, and a third validates the placed objects and fills
        /// the road and connector counters. Platforms then get the connectivity and material
        /// passes, and rotation and bridges are updated last.
        /// </summary>
        private void UpdateObjectsToBuild(PCTerrainGridSelectionStatusCollection selectionStatusCollection, ref SelectionState selection)
        {
            ObjectListState listData = default;
            listData.selectionStatusCollection = selectionStatusCollection;
            listData.objectToBuildListCount = ObjectToBuildList.Count;
            if (listData.objectToBuildListCount > 0)
            {
                // When the cursor reaches a different tile, interaction pixels are marked for
                // clearing, and a clear is attempted only if the recorded frame differs from the
                // current one.
                if (LastStructureToBuildTile != null && LastStructureToBuildTile != selection.currentTile)
                {
                    MarkToClearInteractionPixelsForAllSections();
                    if (LastClearInteractionPixelsForAllSectionsAtFrame != Time.frameCount)
                    {
                        TryClearInteractionPixelsForAllSections();
                    }
                }

                BuildCountersState buildData = default;
                buildData.overallRoadTilesToBuild = 0;
                buildData.availableRoadTilesToBuild = 0;

                buildData.overallConnectorTilesToBuild = 0;
                buildData.availableConnectorTilesToBuild = 0;

                // Connectors count as roads here, so both share the road counters, the random
                // rotation and the rule that a failed piece does not block the whole build.
                buildData.isRoad = selection.chosenArchetypeToBuild.GetStructureType() == EStructureType.Road ||
                             selection.chosenArchetypeToBuild.GetStructureType() == EStructureType.Connector;

                buildData.isDecoration = selection.chosenArchetypeToBuild.GetStructureType() == EStructureType.Decoration;

                // A random quarter turn is only allowed for square road footprints, where any 90°
                // rotation still covers the same tiles.
                buildData.randomRotate = buildData.isRoad && selection.chosenArchetypeToBuild.GetWidth() == selection.chosenArchetypeToBuild.GetLength();

                buildData.canBuildNowBecauseOfInteraction = CanBuildNowBecauseOfInteraction();

                buildData.prevObjectToBuildData = null;
                buildData.nextObjectToBuildData = null;
                // Clears last frame's marks first (null owner, false) so the tiles a piece held
                // can be marked again by whichever piece lands on them this frame.
                for (var i = 0; i < listData.objectToBuildListCount; i++)
                {
                    MarkTileInBuildingPhase(ObjectToBuildList[i].TilesToOccupy, null, false);
                    ObjectToBuildList[i].CanBuild = true;
                    ObjectToBuildList[i].HaveMaterials = true;
                }
                
                IndexState indexData = default;
                for (indexData.i = 0; indexData.i < listData.objectToBuildListCount; indexData.i++)
                {
                    // prevObjectToBuildData stays null for the first piece and is set for every
                    // later one, which the stepwise shape in CalculateObjectToBuildPosition relies
                    // on.
                    if (indexData.i - 1 >= 0)
                    {
                        buildData.prevObjectToBuildData = ObjectToBuildList[indexData.i - 1];
                    }
                    
                    ObjectToBuildState objectData = default;
                    objectData.objectToBuildData = ObjectToBuildList[indexData.i];
                    UpdateObjectToBuild(ref selection, ref listData, ref buildData, ref indexData, ref objectData);
                }
                
                // Validation starts only after every object has been positioned and has received
                // its TilesToOccupy in the loop above.
                ObjectPositionState validationData = default;
                for (var i = 0; i < listData.objectToBuildListCount; i++)
                {
                    validationData.objectToBuildData = ObjectToBuildList[i];
                    validationData.currentObjectPosition = validationData.objectToBuildData.ObjectTransform.position;
                    ValidateObjectToBuild(listData.selectionStatusCollection, ref selection, ref listData, ref buildData, ref validationData);
                }
                
                // For platforms, buildable pieces that touch ground or a platform are used as
                // seeds, the pieces connected to them are gathered, and the rest are disabled
                // before the district-merge check and the material update.
                if (selection.chosenArchetypeToBuildIsPlatform)
                {
                    PlatformState platformData = default;
                    platformData.objectsThatCanBeBuild = new HashSet<ObjectToBuildData>();
                    platformData.objectsToBuildWithGroundOrPlatformNeighbor = new HashSet<ObjectToBuildData>();
                    CollectPlatformsWithGroundOrPlatformNeighbor(ref selection, ref listData, ref platformData);
                    platformData.objectsToBuildConnectedToGroundOrPlatformNeighbor = new HashSet<ObjectToBuildData>();
                    CollectPlatformsConnectedToGroundOrPlatformNeighbor(ref platformData);
                    DisableObjectsNotConnectedToGroundOrPlatform(ref selection, ref buildData, ref platformData);
                    CheckDistrictMergeWarning(ref selection, ref platformData);
                    UpdateMaterialsForObjectsToBuild(ref selection, ref listData, ref buildData, ref platformData);
                }
                
                UpdateObjectsToBuildRotationAndBridges(ref selection, ref listData, ref buildData);
            }
        }

        /// <summary>
        /// Places one preview object through a fixed sequence: scale, raw position, archetype, snap
        /// target, preferred rotation, snapping, height, then writing position and rotation,
        /// updating the drag start tile and marking the occupied tiles. The archetype step may
        /// replace objectData.objectToBuildData through TryChangeObjectToBuild, so every later step
        /// reads the replacement, including the archetype copied into placementData.
        /// </summary>
        private void UpdateObjectToBuild(ref SelectionState selection, ref ObjectListState listData, ref BuildCountersState buildData, ref IndexState indexData, ref ObjectToBuildState objectData)
        {
            UpdateObjectToBuildScale(objectData.objectToBuildData);
            CalculateObjectToBuildPosition(ref selection, ref buildData, ref indexData);
            UpdateObjectToBuildArchetype(ref selection, ref listData, ref objectData);
            PlacementState placementData = default;
            // The archetype is read after UpdateObjectToBuildArchetype, so snapping and height use
            // the tile-specific road or connector rather than the chosen archetype.
            placementData.currentObjectToBuildArchetype = objectData.objectToBuildData.BuildingArchetype;
            placementData.preferredShouldSwapSlotSize = selection.shouldSwapSlotSize;
            placementData.rotationIndex = 0;
            placementData.newNearBestTileForObjectToBuild = null;
            FindNearBestTileForObjectToBuild(ref selection, ref indexData, ref placementData);
            placementData.preferredRotate = false;
            ApplyPreferredRotationFromNearBestTile(ref selection, ref placementData);
            SetNearBestTileForObjectToBuild(ref selection, ref placementData);
            placementData.underTile = null;
            SnapObjectToBuildPosition(ref selection, ref placementData);
            UpdateObjectToBuildHeight(ref selection, ref placementData);
            placementData.currentObjectPosition = objectData.objectToBuildData.ObjectTransform.position;
            ApplyObjectToBuildPosition(ref selection, ref indexData, ref objectData, ref placementData);
            ApplyObjectToBuildRotation(ref selection, ref buildData, ref indexData, ref objectData, ref placementData);
            UpdateStructureBuildingStartTile(ref selection, ref placementData);
            // Occupied tiles are only replaced when the lookup succeeds; otherwise the object
            // keeps its previous TilesToOccupy, which the first pass of UpdateObjectsToBuild
            // already unmarked.
            if (TryGetTilesForObjectToBuild(out var tilesToOccupy, objectData.objectToBuildData, false))
            {
                objectData.objectToBuildData.TilesToOccupy = tilesToOccupy?.ToList();
                // For platforms, only the first occupied tile has its proposed connections to
                // neighbours at other heights refreshed.
                if (selection.chosenArchetypeToBuildIsPlatform && !objectData.objectToBuildData.TilesToOccupy.IsNullOrEmpty())
                {
                    objectData.objectToBuildData.TilesToOccupy[0].RefreshProposedConnectionsToNeighborTilesAtDifferentHeight();
                }
                MarkTileInBuildingPhase(objectData.objectToBuildData.TilesToOccupy, objectData.objectToBuildData, true);
            }
        }
        
        /// <summary>
        /// Writes the raw, unsnapped position of the piece at indexData.i into selection.newPos.
        /// Without a start tile nothing is written, and newPos keeps whatever value it already
        /// held.
        /// </summary>
        private void CalculateObjectToBuildPosition(ref SelectionState selection, ref BuildCountersState buildData, ref IndexState indexData)
        {
            if (StructureBuildingStartTile != null)
            {
                if (indexData.i > 0)
                {
                    if (BuildingShapeType == EBuildingShapeType.PathLine)
                    {
                        selection.newPos = StructureBuildingStartTile.CenterPosition;
                        if (ProposedPositionsFromFindPath.Count > 0)
                        {
                            // Path pieces take the position with the same index, which exists
                            // because UpdateObjectToBuildCount sized the list to the path; an
                            // empty path leaves the start tile centre.
                            selection.newPos = ProposedPositionsFromFindPath[indexData.i];
                        }
                    }
                    else if (BuildingShapeType == EBuildingShapeType.Rectangle)
                    {
                        selection.newPos = StructureBuildingStartTile.CenterPosition;
                        // By default the rectangle is filled row by row along x. Example: xCount 4
                        // and i 6 give multY 1, offX = 2 * worldOffsetByX and offY =
                        // worldOffsetByY.
                        var multY = indexData.i / selection.xCount;
                        
                        var offX = selection.worldOffsetByX * (indexData.i - selection.xCount * multY);
                        var offY = selection.worldOffsetByY * multY;
                        // When the drag is longer along x than along y, the fill switches to
                        // column by column along y. Example: yCount 3 and i 6 give multY 2, offX =
                        // 2 * worldOffsetByX and offY 0.
                        if (Mathf.Abs(selection.distCurToStartVec.y) < Mathf.Abs(selection.distCurToStartVec.x))
                        {
                            multY = indexData.i / selection.yCount;
                            offX = selection.worldOffsetByX * multY;
                            offY = selection.worldOffsetByY * (indexData.i - selection.yCount * multY);
                        }
                        
                        // Offsets are applied towards the cursor, mirrored on each axis when the
                        // drag goes into negative x or z.
                        if (selection.distCurToStartVec.x >= 0)
                        {
                            selection.newPos.x += offX;
                        }
                        else
                        {
                            selection.newPos.x -= offX;
                        }
                            
                        if (selection.distCurToStartVec.y >= 0)
                        {
                            selection.newPos.z += offY;
                        }
                        else
                        {
                            selection.newPos.z -= offY;
                        }
                    }
                    else
                    {
                        // Other shapes step one tile from the previous piece towards the cursor.
                        // They move along the dominant drag axis until within minValue, then along
                        // the other axis, which builds the L shape. With no remaining difference
                        // the piece lands on the previous piece's position.
                        selection.newPos = buildData.prevObjectToBuildData.ObjectTransform.position;
                        var diff = new Vector2(selection.clampedCursorPosition.x - selection.newPos.x,
                            selection.clampedCursorPosition.z - selection.newPos.z);
                        if (Mathf.Abs(selection.distCurToStartVec.y) > Mathf.Abs(selection.distCurToStartVec.x))
                        {
                            if (diff.y >= selection.minValueY)
                            {
                                selection.newPos.z += selection.worldOffsetByY;
                            }
                            else if (diff.y <= -selection.minValueY)
                            {
                                selection.newPos.z -= selection.worldOffsetByY;
                            }
                            else if (diff.x > 0)
                            {
                                selection.newPos.x += selection.worldOffsetByX;
                            }
                            else if (diff.x < 0)
                            {
                                selection.newPos.x -= selection.worldOffsetByX;
                            }
                        }
                        else
                        {
                            if (diff.x >= selection.minValueX)
                            {
                                selection.newPos.x += selection.worldOffsetByX;
                            }
                            else if (diff.x <= -selection.minValueX)
                            {
                                selection.newPos.x -= selection.worldOffsetByX;
                            }
                            else if (diff.y > 0)
                            {
                                selection.newPos.z += selection.worldOffsetByY;
                            }
                            else if (diff.y < 0)
                            {
                                selection.newPos.z -= selection.worldOffsetByY;
                            }
                        }
                    }
                }
                else
                {
                    // The first piece is anchored to the start tile centre and shifted back half a
                    // tile on each axis with an even slot count, so an even footprint is centred
                    // on a tile edge. Example: slots.x = 2 moves x by -halfUnitsPerTileScale.
                    selection.newPos = StructureBuildingStartTile.CenterPosition;
                    if (selection.slots.x % 2 == 0)
                    {
                        selection.newPos.x -= selection.halfUnitsPerTileScale;
                    }
                    if (selection.slots.y % 2 == 0)
                    {
                        selection.newPos.z -= selection.halfUnitsPerTileScale;
                    }
                }
            }
        }
        
        /// <summary>
        /// Picks the archetype and visibility of one piece from the tile under its raw position.
        /// The piece is hidden rather than removed, so it stays in ObjectToBuildList, when a road
        /// would sit on a platform tile or when the tile's definition is not in a platform's first
        /// tile group.
        /// </summary>
        private void UpdateObjectToBuildArchetype(ref SelectionState selection, ref ObjectListState listData, ref ObjectToBuildState objectData)
        {
            var setActive = true;

            var tile = TerrainGridController.GetSafeTileAtPos(selection.newPos);

            if (selection.chosenArchetypeToBuildIsRoad && tile.IsPlatformTile(false, false))
            {
                setActive = false;
            }
            else if (listData.objectToBuildListCount > 1 || (selection.chosenArchetypeToBuildIsRoad && !selection.chosenArchetypeToBuildIsPlatform))
            {
                var neededRoadOrConnector = GetNeededRoadOrConnectorOnTile(tile);
                if (objectData.objectToBuildData.BuildingArchetype != neededRoadOrConnector)
                {
                    objectData.objectToBuildData = TryChangeObjectToBuild(objectData.objectToBuildData, neededRoadOrConnector, true);
                }
                else
                {
                    if (selection.chosenArchetypeToBuildIsPlatform && !objectData.objectToBuildData.BuildingArchetype.GetFirstTilesGroup().ContainsTileDefinition(tile.DefinitionAsset))
                    {
                        setActive = false;
                    }
                }
            }
            else
            {
                if (objectData.objectToBuildData.BuildingArchetype != selection.chosenArchetypeToBuild)
                {
                    objectData.objectToBuildData = TryChangeObjectToBuild(objectData.objectToBuildData, selection.chosenArchetypeToBuild, true);
                }
            }
            objectData.objectToBuildData.ObjectTransform.gameObject.TrySetActive(setActive);
        }
        
        /// <summary>
        /// Finds a tile to snap to, such as an upgrade target or a deposit, only for the first
        /// piece, only without either Control key, and only before a drag starts or while the mouse
        /// is up over the start tile. In every other case newNearBestTileForObjectToBuild keeps the
        /// null it was given. Because of that, later pieces set NearBestTileForObjectToBuild back
        /// to null through SetNearBestTileForObjectToBuild.
        /// </summary>
        private void FindNearBestTileForObjectToBuild(ref SelectionState selection, ref IndexState indexData, ref PlacementState placementData)
        {
            if (indexData.i == 0)
            {
                if (!InputManager.IsLeftControl && !InputManager.IsRightControl)
                {
                    if (StructureBuildingStartTile == null ||
                        (StructureBuildingStartTile == selection.currentTile && !InputManager.IsMouseLeftButton))
                    {
                        // Tiles holding an auto-collectable deposit building are excluded, even if
                        // they would count as an upgrade or deposit site.
                        if ((TerrainGridController.IsBuildingUpgrade(selection.currentTile, null,
                                placementData.currentObjectToBuildArchetype, placementData.preferredShouldSwapSlotSize, true) ||
                            TerrainGridController.IsOnDeposit(selection.currentTile, null, placementData.currentObjectToBuildArchetype, placementData.preferredShouldSwapSlotSize, true)) && 
                            !(selection.currentTile.TryGetStructure(out var structureInstance) && structureInstance.GetStructureContent() is PCBuildingInstance { Building: {IsAutoCollectableDepositBuilding: true }}))
                        {
                            placementData.newNearBestTileForObjectToBuild = TerrainGridController.GetBestCenterTileForNewObject(
                                placementData.currentObjectToBuildArchetype, selection.newPos, selection.shouldSwapSlotSize, ObjectToBuildScaleBonus,
                                ObjectToBuildRotationIndex, CanPreferRotationIndexFixForObjectToBuild(), false);
                        }
                        else
                        {
                            placementData.newNearBestTileForObjectToBuild = null;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// When snapping to a tile with content and a rotation fix is allowed, the piece takes on
        /// that content's slot swap and rotation index so that its footprint lines up with the
        /// existing structure.
        /// </summary>
        private void ApplyPreferredRotationFromNearBestTile(ref SelectionState selection, ref PlacementState placementData)
        {
            if (placementData.newNearBestTileForObjectToBuild != null)
            {
                placementData.preferredRotate =
                    CanPreferRotationIndexFixForObjectToBuild() && placementData.newNearBestTileForObjectToBuild.Content.IsSomeContent();
                if (placementData.preferredRotate)
                {
                    placementData.preferredShouldSwapSlotSize = placementData.newNearBestTileForObjectToBuild.Content.ShouldSwapSlotSizeBecauseOfContentRotation();
                    placementData.rotationIndex = placementData.newNearBestTileForObjectToBuild.Content.GetContentRotationIndex();
                }
            }
        }
        
        /// <summary>
        /// The hover UI is only flagged for refresh when the snap tile actually changes, not on
        /// every frame.
        /// </summary>
        private void SetNearBestTileForObjectToBuild(ref SelectionState selection, ref PlacementState placementData)
        {
            if (NearBestTileForObjectToBuild != placementData.newNearBestTileForObjectToBuild)
            {
                DoRefreshHoverUI = true;
                NearBestTileForObjectToBuild = placementData.newNearBestTileForObjectToBuild;
            }
        }
        
        /// <summary>
        /// Turns the raw position into a grid-aligned one. With a snap tile, the piece is placed on
        /// that tile's centre, shifted half a tile for even dimensions taken from the content (when
        /// rotation is preferred) or from the selection's slots.
        /// </summary>
        private void SnapObjectToBuildPosition(ref SelectionState selection, ref PlacementState placementData)
        {
            if (NearBestTileForObjectToBuild != null)
            {
                selection.newPos = NearBestTileForObjectToBuild.CenterPosition;
                if (placementData.preferredRotate)
                {
                    placementData.preferredShouldSwapSlotSize = NearBestTileForObjectToBuild.Content.ShouldSwapSlotSizeBecauseOfContentRotation();
                    placementData.rotationIndex = NearBestTileForObjectToBuild.Content.GetContentRotationIndex();
                    if (NearBestTileForObjectToBuild.Content.GetContentSlotsXInWorld() % 2 == 0)
                    {
                        selection.newPos.x -= selection.halfUnitsPerTileScale;
                    }

                    if (NearBestTileForObjectToBuild.Content.GetContentSlotsYInWorld() % 2 == 0)
                    {
                        selection.newPos.z -= selection.halfUnitsPerTileScale;
                    }
                }
                else
                {
                    if (selection.slots.x % 2 == 0)
                    {
                        selection.newPos.x -= selection.halfUnitsPerTileScale;
                    }
                    if (selection.slots.y % 2 == 0)
                    {
                        selection.newPos.z -= selection.halfUnitsPerTileScale;
                    }
                }
            }
            else
            {
                // Without a snap tile the position is rounded to the grid: odd slot counts land on
                // tile centres and even ones on tile edges. Example: unitsPerTileScale 1 and
                // newPos.x 3.2 give 3.5 for odd slots (round(3.7) = 4, minus 0.5) and 3 for even
                // slots.
                var offs = Vector2.zero;
                if (selection.slots.x % 2 != 0)
                {
                    offs.x = 0.5f;
                }
                if (selection.slots.y % 2 != 0)
                {
                    offs.y = 0.5f;
                }

                selection.newPos.x = (Mathf.Round(selection.newPos.x / selection.unitsPerTileScale + offs.x) * selection.unitsPerTileScale) +
                              selection.unitsPerTileScale * -offs.x;
                selection.newPos.z = (Mathf.Round(selection.newPos.z / selection.unitsPerTileScale + offs.y) * selection.unitsPerTileScale) +
                              selection.unitsPerTileScale * -offs.y;
            }

            // The tile under the snapped position feeds the height, rotation and start-tile steps
            // that follow.
            placementData.underTile = TerrainGridController.GetTileAtPos(selection.newPos);
            if (placementData.underTile != PrevTileUnderCursor)
            {
                PrevTileUnderCursor = placementData.underTile;
            }
        }
        
        /// <summary>
        /// A piece over a structure of the same type matches that structure's visual height, so it
        /// sits flush. Any other piece uses the terrain height for its archetype, footprint swap
        /// and rotation. Bridges and platforms can then be raised further.
        /// </summary>
        private void UpdateObjectToBuildHeight(ref SelectionState selection, ref PlacementState placementData)
        {
            if (placementData.underTile != null && placementData.underTile.TryGetStructure(out var structureOnTheCurrentTile) &&
                structureOnTheCurrentTile.GetStructureType() == placementData.currentObjectToBuildArchetype.GetStructureType())
            {
                selection.newPos.y = structureOnTheCurrentTile.VisualPosition.y;
            }
            else
            {
                selection.newPos.y = GetNewTerrainHeightForObjectToBuild(placementData.currentObjectToBuildArchetype,
                    selection.newPos, placementData.preferredShouldSwapSlotSize, placementData.underTile, placementData.rotationIndex);
            }

            AdjustBridgeOrPlatformHeight(ref selection, ref placementData);
        }

        /// <summary>
        /// Only lifts bridge and platform roads, and it never lowers them: newPos.y changes only
        /// when the sampled height is higher.
        /// </summary>
        private void AdjustBridgeOrPlatformHeight(ref SelectionState selection, ref PlacementState placementData)
        {
            if (selection.chosenArchetypeToBuild is PCLogisticRoad { } platform)
            {
                if (platform.IsBridge() || platform.IsPlatform())
                {
                    var waterLevel = WaterManager.ShallowWaterLevel + TerrainGridManager.BridgeHeightAboveWater;
                    var heights = new float[2];
                    var length = 2;
                    for (var i = 0; i < length; i++)
                    {
                        var calculatedHeight = 0f;
                        PCTerrainGridTile neighbourTile = null;
                        if (i == 0)
                        {
                            // Before a drag, the height comes from the neighbours of the tile
                            // under the piece. During a drag it comes from the first piece in the
                            // list, so later pieces are raised to at least the first piece's
                            // height. Example: first piece at 2.5 over terrain at 1.0 lifts to
                            // 2.5, while terrain at 3.0 stays at 3.0.
                            neighbourTile = StructureBuildingStartTile;
                            if (neighbourTile == null)
                            {
                                neighbourTile = placementData.underTile;
                                length = 1;
                            }
                            else
                            {
                                neighbourTile = null;
                                length = 1;
                                calculatedHeight = ObjectToBuildList[0].ObjectTransform.position.y;
                            }
                            
                        }
                        else
                        {
                            neighbourTile = LastStructureToBuildTile;
                            if (neighbourTile == null)
                            {
                                length = 1;
                                break;
                            }
                        }
                        
                        if (neighbourTile != null)
                        {
                            calculatedHeight = 0f;
                            var minimalDistBetweenObjects = float.MaxValue;

                            // Among the horizontal and vertical neighbours that are not road
                            // tiles, the sample is a matching platform, then a matching structure,
                            // then terrain height, and the neighbour nearest the clamped cursor
                            // wins.
                            foreach (var neighbour in neighbourTile.GetHorizontalAndVerticalNeighborTiles())
                            {
                                if (neighbour != null && neighbour != neighbourTile &&
                                    neighbour.DefinitionAsset.Data.Type != PCDataTilesTuple.EType.Road)
                                {
                                    var height = 0f;
                                    if (neighbour.TryGetPlatformStructure(out var structurePlatformOnNeighbourTile) && 
                                        structurePlatformOnNeighbourTile.GetBuildableArchetype() == placementData.currentObjectToBuildArchetype)
                                    {
                                        height = structurePlatformOnNeighbourTile.VisualPosition.y;
                                    }
                                    else if (neighbour.TryGetStructure(out var structureOnNeighbourTile) && 
                                        structureOnNeighbourTile.GetBuildableArchetype() == placementData.currentObjectToBuildArchetype)
                                    {
                                        height = structureOnNeighbourTile.VisualPosition.y;
                                    }
                                    else
                                    {
                                        height = GetNewTerrainHeightForObjectToBuild(
                                            placementData.currentObjectToBuildArchetype,
                                            neighbour.CenterPosition, placementData.preferredShouldSwapSlotSize, neighbour,
                                            placementData.rotationIndex);
                                    }
                                    
                                    var dist = Vector3.Distance(selection.clampedCursorPosition, neighbour.CenterPosition);
                                    
                                    // A height of exactly 0 counts as not yet set, so the next
                                    // neighbour replaces it whatever its distance.
                                    if (calculatedHeight == 0 || dist < minimalDistBetweenObjects)
                                    {
                                        calculatedHeight = height;
                                        minimalDistBetweenObjects = dist;
                                    }
                                }
                            }
                        }

                        heights[i] = calculatedHeight;
                    }

                    
                    var newY = heights[0];
                    if (length > 1 && heights[1] > waterLevel && heights[1] < newY)
                    {
                        newY = heights[1];
                    }
                    if (newY > selection.newPos.y)
                    {
                        selection.newPos.y = newY;
                    }
                }
            }

        }
        
        /// <summary>
        /// Moves the preview transform to newPos and signals the refreshes that depend on it. Any
        /// horizontal move requests a range highlight refresh, and a height-only change does not.
        /// </summary>
        private void ApplyObjectToBuildPosition(ref SelectionState selection, ref IndexState indexData, ref ObjectToBuildState objectData, ref PlacementState placementData)
        {
            if (!placementData.currentObjectPosition.x.IsAlmostEqual(selection.newPos.x) ||
                !placementData.currentObjectPosition.z.IsAlmostEqual(selection.newPos.z))
            {
                WorldViewController.RangesHighlightController.RequestRefresh(true, false);
            }

            // Any change, including height, updates the transform, stamps
            // LastPositionChangedAtFrame and marks interaction pixels and clusters for refresh.
            if (!placementData.currentObjectPosition.IsAlmostEqual(selection.newPos))
            {
                placementData.currentObjectPosition = selection.newPos;
                objectData.objectToBuildData.ObjectTransform.position = placementData.currentObjectPosition;
                
                objectData.objectToBuildData.LastPositionChangedAtFrame = Time.frameCount;
                
                MarkToClearInteractionPixelsForAllSections();
                // Only the first piece attempts an immediate clear; later pieces just mark, so a
                // long drag does not clear once per piece.
                if (indexData.i == 0 && LastClearInteractionPixelsForAllSectionsAtFrame != Time.frameCount)
                {
                    TryClearInteractionPixelsForAllSections();
                }
                MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
            }
        }
        
        /// <summary>
        /// Sets the yaw of a piece to 90° times the preferred rotation index, and tilts square
        /// roads to the ground. The rotation is reset to identity first so that last frame's tilt
        /// does not build up.
        /// </summary>
        private void ApplyObjectToBuildRotation(ref SelectionState selection, ref BuildCountersState buildData, ref IndexState indexData, ref ObjectToBuildState objectData, ref PlacementState placementData)
        {
            var defaultRot = 90 * GetPreferredRotationIndexForObjectToBuild();
            objectData.objectToBuildData.ObjectTransform.localRotation = Quaternion.identity;
            if (buildData.randomRotate)
            {
                // After the first piece, the yaw is a quarter turn from Random.Range, drawn right
                // after SetRandomSeedForStructureRotation is called with the piece's position; the
                // first piece keeps the preferred rotation.
                if (indexData.i > 0)
                {
                    PCTerrainGridManager.SetRandomSeedForStructureRotation(selection.newPos, 1);
                    defaultRot = 90 * UnityEngine.Random.Range(0, 4);
                }

                var regionConnector = buildData.isRoad &&
                                      (placementData.currentObjectToBuildArchetype as PCLogisticRoad).IsRegionsConnector();

                // Tilting to GroundNormalVector is skipped for region connectors and over water or
                // bridge tiles. The normal is pre-rotated by -defaultRot so that, once the yaw is
                // reapplied, the tilt still follows the slope.
                if (placementData.underTile != null && !regionConnector &&
                    placementData.underTile.DefinitionAsset.Data.Type != PCDataTilesTuple.EType.Water &&
                    placementData.underTile.DefinitionAsset.Data.Type != PCDataTilesTuple.EType.Bridge)
                {
                    objectData.objectToBuildData.ObjectTransform.up =
                        (Quaternion.Euler(0, -defaultRot, 0) * placementData.underTile.GroundNormalVector);
                }
            }

            // Keeps the tilt in x and z from the ground alignment and overwrites only the yaw.
            var rot = objectData.objectToBuildData.ObjectTransform.localRotation.eulerAngles;
            objectData.objectToBuildData.ObjectTransform.localRotation = Quaternion.Euler(rot.x, defaultRot, rot.z);
        }
        
        /// <summary>
        /// Starts a drag when no start tile exists, the object is ready, the mouse moved beyond the
        /// interaction threshold and no building is chosen. The start tile is the last tracked
        /// tile, then the snap tile, then the tile at newPos, and a water or land drag-started
        /// event is raised for it. This runs for every piece, so LastStructureToBuildTile follows
        /// the snap tile if there is one and otherwise the cursor tile.
        /// </summary>
        private void UpdateStructureBuildingStartTile(ref SelectionState selection, ref PlacementState placementData)
        {
            if (StructureBuildingStartTile == null && IsObjectReadyToBuild
                                                   && InputManager.MouseAxisExceedsInteractionThreshold &&
                                                   !BuildingManager.ChosenBuildingToBuild)
            {
                if (LastStructureToBuildTile != null)
                {
                    StructureBuildingStartTile = LastStructureToBuildTile;
                }
                else if (NearBestTileForObjectToBuild != null)
                {
                    StructureBuildingStartTile = NearBestTileForObjectToBuild;
                }
                else
                {
                    StructureBuildingStartTile = TerrainGridController.GetSafeTileAtPos(selection.newPos);
                }

                if (StructureBuildingStartTile != null)
                {
                    if (StructureBuildingStartTile.DefinitionAsset.IsWater())
                    {
                        CoreEventRoadWaterConstructionDragStarted.Invoke();
                    }
                    else
                    {
                        CoreEventRoadConstructionDragStarted.Invoke();
                    }
                }

                // The unreachable-tile set is cleared whenever a new drag begins, so path finding
                // for this drag starts without entries from an earlier one.
                UnreachableTilesForCurrentPathFindWithTileGroundCheck.Clear();

                // When snapping changed the slot swap compared with the selection, the drag adopts
                // the rotation index of the snapped content.
                if (StructureBuildingStartTile != null &&
                    (placementData.preferredShouldSwapSlotSize != selection.shouldSwapSlotSize
                                                 && NearBestTileForObjectToBuild != null))
                {
                    ObjectToBuildRotationIndex = NearBestTileForObjectToBuild.Content.GetContentRotationIndex();
                }
            }

            if ((NearBestTileForObjectToBuild != null && LastStructureToBuildTile != NearBestTileForObjectToBuild))
            {
                LastStructureToBuildTile = NearBestTileForObjectToBuild;
                MarkToClearInteractionPixelsForAllSections();
                MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
            }
            else if (NearBestTileForObjectToBuild == null && LastStructureToBuildTile != selection.currentTile)
            {
                LastStructureToBuildTile = selection.currentTile;
                MarkToClearInteractionPixelsForAllSections();
                MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
            }
        }
        
        /// <summary>
        /// Decides CanBuild for one placed piece and marks its tiles. Positions that should be
        /// ignored return at once, leaving CanBuild true from the reset and the tiles unmarked.
        /// </summary>
        private void ValidateObjectToBuild(PCTerrainGridSelectionStatusCollection selectionStatusCollection, ref SelectionState selection,
            ref ObjectListState listData, ref BuildCountersState buildData, ref ObjectPositionState validationData)
        {
            validationData.objectToBuildData.ShouldBeIgnored = CheckTileAtPositionShouldBeIgnoredDuringBuilding(validationData.currentObjectPosition);
            if (validationData.objectToBuildData.ShouldBeIgnored)
            {
                return;
            }
            
            // Materials are checked first because their result, HaveMaterials, is passed into the
            // position check.
            var resourcesCost = UpdateHaveMaterialsForObjectToBuild(validationData.objectToBuildData, ref selection, ref listData, ref buildData);

            var canBuild = CanBuildObjectAtPosition(out var tilesToCheck, validationData.objectToBuildData.BuildingArchetype, validationData.currentObjectPosition, ObjectToBuildScaleBonus, 
                true, validationData.objectToBuildData.HaveMaterials, false, true, selectionStatusCollection);

            if (canBuild)
            {
                // A piece that fits must also be allowed as an archetype, or be a movable building
                // while a building is being moved; only then does it count towards the counters.
                if (CanBuildObject(validationData.objectToBuildData.BuildingArchetype) ||
                    (BuildingToMove != null && validationData.objectToBuildData.BuildingArchetype is PCBuilding { IsMovable: true }))
                {
                    AddObjectToBuildToCounters(validationData.objectToBuildData, resourcesCost, ref selection, ref buildData);
                }
                else
                {
                    canBuild = false;
                }
            }

            validationData.objectToBuildData.CanBuild = canBuild;

            if (selection.chosenArchetypeToBuildIsPlatform && !validationData.objectToBuildData.TilesToOccupy.IsNullOrEmpty())
            {
                validationData.objectToBuildData.TilesToOccupy[0].RefreshProposedConnectionsToNeighborTilesAtDifferentHeight();
            }

            MarkTileInBuildingPhase(validationData.objectToBuildData.TilesToOccupy, validationData.objectToBuildData, canBuild);

            // A failed road or decoration piece still lets the rest be built, while any other
            // failed piece turns off AllowBuildNow for the whole placement.
            if (!canBuild && !buildData.isRoad && !buildData.isDecoration)
            {
                AllowBuildNow = false;
            }
        }

        /// <summary>
        /// Collects every buildable platform piece, and among them the seeds: pieces with at least
        /// one occupied tile next to ground or a platform. The loop stops at the first such tile,
        /// since one is enough.
        /// </summary>
        private void CollectPlatformsWithGroundOrPlatformNeighbor(ref SelectionState selection, ref ObjectListState listData, ref PlatformState platformData)
        {
            for (var i = 0; i < listData.objectToBuildListCount; i++)
            {
                var objectToBuildData = ObjectToBuildList[i];
                if (objectToBuildData.CanBuild)
                {
                    platformData.objectsThatCanBeBuild.Add(objectToBuildData);
                    foreach (var tileOfPlatform in objectToBuildData.TilesToOccupy)
                    {
                        if (tileOfPlatform.IsAtLeastOneGroundOrPlatformNeighbor(false, false))
                        {
                            platformData.objectsToBuildWithGroundOrPlatformNeighbor.Add(objectToBuildData);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each seeded piece is expanded through CollectConnectedObjectsToBuild to collect the pieces connected to it.
        /// </summary>
        private static void CollectPlatformsConnectedToGroundOrPlatformNeighbor(ref PlatformState platformData)
        {
            foreach (var objectToBuildData in platformData.objectsToBuildWithGroundOrPlatformNeighbor)
            {
                CollectConnectedObjectsToBuild(objectToBuildData, ref platformData);
            }
        }
    }
}
