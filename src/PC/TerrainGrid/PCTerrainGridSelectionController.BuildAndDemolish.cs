/*
 * Handles build placement and road demolition on the terrain grid: it ranks what a raycast hit
 * belongs to, turns queued build entries into structures, draws cluster or district walls around
 * newly placed platforms, picks the road or connector archetype that suits a tile, and drives the
 * road-deconstruction drag. BuildReadyObject reads the ObjectToBuildList queue and creates
 * structures through WorldObjectController. It then clears the queue and cancels the drag and
 * ready states, whether or not anything was built. Road deconstruction has two steps.
 * DeconstructionPhaseUpdate refills ProposedPositionsFromFindPath and tints those tiles on each
 * update. PerformRoadDeconstruction then demounts roads at those positions once the ready flag is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using VM;
using TMPro;
using PC.Buildings;
using PC.Logistics;
using PC.WorldView;

namespace PC.TerrainGrid
{
	public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
	{
		/// <summary>
		/// Ranks a hit transform by what it belongs to. A structure with a building and no deposit
		/// gives 4. A building with a deposit gives 2, and so does a road. A deposit alone gives 1.
		/// A base capsule with no related structure gives 3. Anything else gives 0, including a
		/// structure that matches none of these cases.
		/// </summary>
		private int CheckObjectRaycastPriority(Transform transform)
		{
			PCStructureInstance relatedStructureInstance = null;
			// The world view wins when one exists; the structure block is looked up only when no
			// world view is found among the parents.
			PCWorldViewBase worldView = transform.GetComponentInParent<PCWorldViewBase>();
			if (worldView)
			{
				relatedStructureInstance = worldView.GetAsStructureInstance();
			}
			else
			{
				StructureBlockComponent structureBlock = transform.GetComponentInParent<StructureBlockComponent>();
				if (structureBlock)
				{
					relatedStructureInstance = structureBlock.GetRelatedStructureInstance();
				}
			}
			if (relatedStructureInstance)
			{
				bool hasBuilding = relatedStructureInstance.BuildingInstance;
				bool isRoad = relatedStructureInstance.GetBuildableArchetype() is PCLogisticRoad;
				bool hasResourceDeposit = relatedStructureInstance.GetResourceDepositInstance();
				// The building and deposit checks come before the road check. For example, a road
				// structure that also has a building and a deposit returns 2 from the building
				// branch, so the road branch only decides for structures with neither.
				if (!hasBuilding && hasResourceDeposit)
				{
					return 1;
				}
				if (hasBuilding && hasResourceDeposit)
				{
					return 2;
				}
				if (hasBuilding && !hasResourceDeposit)
				{
					return 4;
				}
				if (isRoad)
				{
					return 2;
				}
			}
			else if (transform.GetComponentInParent<PCBaseCapsule>())
			{
				return 3;
			}
			return 0;
		}

		/// <summary>
		/// Acts only when both the mode and the ready flag are set. It clears the ready state
		/// afterwards, so calling it again does nothing until the path is made ready once more.
		/// </summary>
		private void PerformRoadDeconstruction()
		{
			if (RoadDeconstructionMode && IsRoadDeconstructionReadyToPerform)
			{
				foreach (Vector3 position in ProposedPositionsFromFindPath)
				{
					TryDemountRoadAtPosIfExist(position);
				}
				CancelRoadDeconstructionReadyToPerform();
			}
		}

		private void BuildReadyObject()
		{
			PCTerrainGridSelectionStatusCollection statusCollection = null;
			// This is set before the readiness check, so build error messages for the last checked
			// tile are suppressed even when nothing is ready to build.
			DoNotShowBuildErrorMessagesForThisTile = LastCheckedTile;
			if (!IsObjectReadyToBuild)
			{
				return;
			}
			if (IsDuringBuilding())
			{
				PCMovingBuildingInstance movingBuildingInstance = null;
				List<PCStructureContent> createdStructures = new List<PCStructureContent>();
				int count = ObjectToBuildList.Count;
				// The first queued entry's archetype is used later for the construction-started
				// event, even if that entry itself cannot be built.
				IBuildableArchetype buildableArchetype = ((count > 0) ? ObjectToBuildList[0].BuildingArchetype : null);
				List<ObjectToBuildData> buildableObjects = ObjectToBuildList.Where((ObjectToBuildData o) => o.CanBuild).ToList();
				bool recalculateLocked = false;
				if (AllowBuildNow)
				{
					bool isRoad = GetChosenArchetypeToBuild().GetStructureType() == EStructureType.Road;
					bool isPlatform = isRoad && GetChosenArchetypeToBuild() is PCLogisticRoad chosenRoad && chosenRoad.IsPlatform();
					bool isSquareRoad = isRoad && GetChosenArchetypeToBuild().GetWidth() == GetChosenArchetypeToBuild().GetLength();
					bool anyStructureCreated = false;
					HashSet<PCTerrainGridTile> platformTiles = new HashSet<PCTerrainGridTile>();
					bool shouldCreateClusterWalls = false;
					// The path recalculation lock is taken only when more than one entry is
					// buildable. recalculateLocked records this so that the unlock at the end
					// matches it.
					if (buildableObjects.Count > 1)
					{
						LogisticManager.LockRecalculatePahts();
						recalculateLocked = true;
					}
					foreach (ObjectToBuildData objectToBuild in buildableObjects)
					{
						// A building being moved skips the CanBuildObject check when its archetype
						// is a PCBuilding whose IsMovable is not false; the position check below
						// still applies.
						bool canBuild = (CanBuildObject(objectToBuild.BuildingArchetype) || (BuildingToMove != null && objectToBuild.BuildingArchetype is PCBuilding { IsMovable: not false }));
						if (!canBuild || CheckTileAtPositionShouldBeIgnoredDuringBuilding(objectToBuild.ObjectTransform.position))
						{
							continue;
						}
						DoRefreshHoverUI = true;
						if (canBuild && CanBuildObjectAtPosition(objectToBuild.BuildingArchetype, objectToBuild.ObjectTransform.position, ObjectToBuildScaleBonus, false, true, false, false, statusCollection))
						{
							int rotationIndex = GetPreferredRotationIndexForObjectToBuild();
							// Square roads keep each entry's own preview rotation instead of the
							// preferred index. For example, a yaw of 270 degrees gives 270 / 90 =
							// 3.
							if (isSquareRoad)
							{
								rotationIndex = Mathf.RoundToInt(objectToBuild.ObjectTransform.localRotation.eulerAngles.y / 90f);
							}
							bool instantConstruction = BuildingManager.GetState().InstantConstruction;
							if (!instantConstruction && PCArchTestController.Instance && PCArchTestController.Instance.InstantBuilding)
							{
								instantConstruction = true;
							}
							bool isMovingBuilding = BuildingToMove != null;
							// A move does not add to build states and hides the construction
							// frame. It deducts resources only while the listed perk is still
							// locked.
							bool deductResources = !isMovingBuilding || TechTreeManager.GetState().ScavnegerCampWaterPerk.IsLocked();
							bool addToBuildStates = !isMovingBuilding;
							bool frameVisible = !isMovingBuilding;
							if (isMovingBuilding)
							{
								// Moving an already placed building wraps it in a new, hidden
								// moving instance. Otherwise BuildingToMove is taken to be a
								// moving instance already.
								if (BuildingToMove is PCBuildingInstance source)
								{
									movingBuildingInstance = GenericFactory.Create<PCMovingBuildingInstance>();
									movingBuildingInstance.Initialize(source, initiallyVisible: false);
								}
								else
								{
									movingBuildingInstance = BuildingToMove as PCMovingBuildingInstance;
								}
							}
							PCStructureContent structureContent = WorldObjectController.CreateNewStructure(objectToBuild.BuildingArchetype, objectToBuild.ObjectTransform.position, rotationIndex, ObjectToBuildScaleBonus, ObjectToBuildVisualScaleBonus, instantConstruction, null, addToObjectsControllers: false, null, deductResources, addToBuildStates, frameVisible, movingBuildingInstance);
							SpawnBuildingEffect(structureContent.GetStructureInstance());
							createdStructures.Add(structureContent);
							if (isPlatform)
							{
								// Tiles from every created platform entry are pooled, so the wall
								// logic below treats the whole placement as one area.
								List<PCTerrainGridTile> occupiedTiles = structureContent.GetStructureInstance().OccupiedTiles;
								platformTiles.AddRange(occupiedTiles);
							}
							if (movingBuildingInstance)
							{
								movingBuildingInstance.Move(structureContent);
								if (UIController.StructureDetailsView4K.IsShown)
								{
									UIController.StructureDetailsView4K.Hide();
								}
							}
							anyStructureCreated = true;
							RefreshBuildingPriorityViewElements(null, add: true);
						}
					}
					if (anyStructureCreated)
					{
						CoreEventBuildingConstructionStarted.Invoke(buildableArchetype);
					}
					// After a single square road is placed, the next preview gets a random
					// rotation index from 0 to 3, because the int Range excludes its upper bound.
					if (count == 1 && isSquareRoad)
					{
						ObjectToBuildRotationIndex = UnityEngine.Random.Range(0, 4);
					}
					if (isPlatform)
					{
						PCClustersDivider divider = null;
						bool shouldUseDistricts = LawManager.DistrictAdministrationSupported;
						HashSet<PCCluster> clustersToUpdate = null;
						// shouldCreateClusterWalls is always false at this point, so the
						// controller's answer decides alone.
						if (!shouldCreateClusterWalls && TerrainGridController.ShouldPlatformCreateClusterWalls(platformTiles, considerAllTiles: true))
						{
							shouldCreateClusterWalls = true;
						}
						// With districts, wall segments are collected into a divider. Without
						// them, the clusters on both sides of each needed wall are collected
						// instead.
						if (shouldCreateClusterWalls)
						{
							if (shouldUseDistricts)
							{
								divider = ClusterManager.GetNewClustersDivider();
							}
							else
							{
								clustersToUpdate = new HashSet<PCCluster>();
							}
						}
						HashSet<PCClusterWall> platformWallsToRemove = new HashSet<PCClusterWall>();
						Dictionary<PCTerrainGridTile, List<PCTerrainGridTile>> borderNeighbors = new Dictionary<PCTerrainGridTile, List<PCTerrainGridTile>>();
						Dictionary<PCCluster, HashSet<PCTerrainGridTile>> clusterNeighborTiles = new Dictionary<PCCluster, HashSet<PCTerrainGridTile>>();
						Dictionary<int, HashSet<PCTerrainGridTile>> regionNeighborTiles = new Dictionary<int, HashSet<PCTerrainGridTile>>();
						// Each platform tile checks its four orthogonal neighbours and skips
						// missing tiles and tiles already walled off. Only neighbours outside the
						// platform become border pairs. Every neighbour, including platform ones,
						// still adds candidate clusters and regions.
						foreach (PCTerrainGridTile platformTile in platformTiles)
						{
							List<PCTerrainGridTile> outerNeighbors = new List<PCTerrainGridTile>();
							borderNeighbors.Add(platformTile, outerNeighbors);
							foreach (PCTerrainGridTile neighborTile in platformTile.GetNeighborTiles((-1, 0), (1, 0), (0, -1), (0, 1)))
							{
								if (!PCTerrainGridTile.Exist(neighborTile) || ClusterManager.IsWallBetweenTiles(platformTile, neighborTile))
								{
									continue;
								}
								if (!platformTiles.Contains(neighborTile))
								{
									outerNeighbors.Add(neighborTile);
								}
								PCCluster neighborCluster = neighborTile.GetClusterOnTile();
								int neighborRegionID = neighborTile.RegionAvailabilityID;
								// The neighbour's cluster and region may be corrected here before
								// they are recorded, so the candidate sets hold the corrected
								// values.
								ClusterManager.IfNeededTryFixClosestClusterAndRegion(platformTiles, neighborTile, ref neighborCluster, ref neighborRegionID);
								bool hasNeighborRegion = neighborRegionID > 0;
								if (neighborCluster)
								{
									if (!clusterNeighborTiles.TryGetValue(neighborCluster, out var clusterTiles))
									{
										clusterTiles = new HashSet<PCTerrainGridTile>();
										clusterNeighborTiles.Add(neighborCluster, clusterTiles);
									}
									clusterTiles.Add(neighborTile);
								}
								if (hasNeighborRegion)
								{
									if (!regionNeighborTiles.TryGetValue(neighborRegionID, out var regionTiles))
									{
										regionTiles = new HashSet<PCTerrainGridTile>();
										regionNeighborTiles.Add(neighborRegionID, regionTiles);
									}
									regionTiles.Add(neighborTile);
								}
							}
						}
						// Orders clusters so the main cluster comes first. The sort key is minus
						// the building count, less 10000 if any of the cluster's neighbour tiles
						// is ground or platform. For example, cluster A with 5 buildings touching
						// ground scores -10005, and cluster B with 20 buildings and no ground
						// scores -20, so A becomes the main cluster.
						clusterNeighborTiles = clusterNeighborTiles.OrderBy((KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> c) => -c.Key.ClusterBuildingManager.BuildingInstances.Count - (c.Value.Any((PCTerrainGridTile t) => t.IsGroundOrPlatformTile()) ? 10000 : 0)).ToDictionary((KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> kv) => kv.Key, (KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> kv) => kv.Value);
						PCCluster mainCluster = clusterNeighborTiles.Keys.FirstOrDefault();
						// This re-sort puts clusters whose neighbour tiles hold a region connector
						// last. The sort is stable, so the earlier order is kept within each
						// group, and it decides which cluster the fallback lookup below finds
						// first.
						clusterNeighborTiles = clusterNeighborTiles.OrderBy((KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> c) => c.Value.Any((PCTerrainGridTile t) => t.HasRegionConnector())).ToDictionary((KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> kv) => kv.Key, (KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> kv) => kv.Value);
						// The region key is the ID, less 10000 when the region touches ground or
						// platform. For example, region 3 on ground scores -9997 and region 1
						// without ground scores 1, so region 3 becomes the main region. If there
						// are no regions, the result is 0 and hasMainRegion is false.
						regionNeighborTiles = regionNeighborTiles.OrderBy((KeyValuePair<int, HashSet<PCTerrainGridTile>> c) => c.Key - (c.Value.Any((PCTerrainGridTile t) => t.IsGroundOrPlatformTile()) ? 10000 : 0)).ToDictionary((KeyValuePair<int, HashSet<PCTerrainGridTile>> kv) => kv.Key, (KeyValuePair<int, HashSet<PCTerrainGridTile>> kv) => kv.Value);
						int mainRegionID = regionNeighborTiles.Keys.FirstOrDefault();
						regionNeighborTiles = regionNeighborTiles.OrderBy((KeyValuePair<int, HashSet<PCTerrainGridTile>> c) => c.Value.Any((PCTerrainGridTile t) => t.HasRegionConnector())).ToDictionary((KeyValuePair<int, HashSet<PCTerrainGridTile>> kv) => kv.Key, (KeyValuePair<int, HashSet<PCTerrainGridTile>> kv) => kv.Value);
						bool hasMainRegion = mainRegionID > 0;
						foreach (KeyValuePair<PCTerrainGridTile, List<PCTerrainGridTile>> borderEntry in borderNeighbors)
						{
							PCTerrainGridTile borderTile = borderEntry.Key;
							PCCluster borderCluster = borderTile.GetClusterOnTile();
							int borderRegionID = borderTile.RegionAvailabilityID;
							bool hasBorderRegion = borderRegionID > 0;
							foreach (PCTerrainGridTile outerTile in borderEntry.Value)
							{
								bool needsWall = false;
								// In this mode a wall is wanted on every border except where the
								// outer tile is already a platform. Platform-made walls between
								// the two tiles are queued for removal, so adjacent platforms
								// merge.
								if (LogisticManager.CreateWallsAroundPlatforms)
								{
									bool isNextToPlatform = false;
									if (outerTile.Content.IsSomePlatformStructure())
									{
										// The walls are copied to an array before the loop reads
										// them.
										PCClusterWall[] walls = outerTile.ClusterWalls.ToArray();
										foreach (PCClusterWall wall in walls)
										{
											if (wall && wall.CreatedByPlatform && wall.IsWallBetween(borderTile, outerTile))
											{
												platformWallsToRemove.Add(wall);
											}
										}
										isNextToPlatform = true;
									}
									needsWall = !isNextToPlatform;
								}
								else
								{
									PCCluster outerCluster = outerTile.GetClusterOnTile();
									int outerRegionID = outerTile.RegionAvailabilityID;
									bool hasOuterRegion = outerRegionID > 0;
									// If the outer tile has no cluster of its own, it takes the
									// first cluster in the re-sorted order whose candidate set
									// contains it, which uses the corrected value gathered above.
									if (!outerCluster)
									{
										foreach (KeyValuePair<PCCluster, HashSet<PCTerrainGridTile>> clusterEntry in clusterNeighborTiles)
										{
											if (clusterEntry.Value.Contains(outerTile))
											{
												outerCluster = clusterEntry.Key;
												break;
											}
										}
									}
									if (!hasOuterRegion)
									{
										foreach (KeyValuePair<int, HashSet<PCTerrainGridTile>> regionEntry in regionNeighborTiles)
										{
											if (regionEntry.Value.Contains(outerTile))
											{
												outerRegionID = regionEntry.Key;
												break;
											}
										}
										hasOuterRegion = outerRegionID > 0;
									}
									// Clusters are compared first, regions second. If neither pair
									// is complete, the outer tile is compared against the main
									// cluster and the main region.
									if (borderCluster && outerCluster)
									{
										if (!outerCluster.Equals(borderCluster))
										{
											needsWall = true;
										}
									}
									else if (hasBorderRegion && hasOuterRegion)
									{
										if (borderRegionID != outerRegionID)
										{
											needsWall = true;
										}
									}
									else
									{
										if (outerCluster && mainCluster && !outerCluster.Equals(mainCluster))
										{
											needsWall = true;
										}
										if (hasOuterRegion && hasMainRegion && outerRegionID != mainRegionID)
										{
											needsWall = true;
										}
									}
								}
								// Wall removals queued above still go ahead even when no new walls
								// are made.
								if (!shouldCreateClusterWalls || !needsWall)
								{
									continue;
								}
								if (shouldUseDistricts)
								{
									WallBetweenTwoTilesStruct segment = new WallBetweenTwoTilesStruct(borderTile, outerTile, null);
									// Only segments the divider accepts are added.
									if (divider.CanCreateWallSegment(segment))
									{
										divider.TryAddWallBetweenTwoTilesList(segment);
									}
								}
								else
								{
									clustersToUpdate.Add(borderTile.GetClusterOnTile());
									clustersToUpdate.Add(outerTile.GetClusterOnTile());
								}
							}
						}
						// New segments are marked CreatedByPlatform, so a later adjacent platform
						// can find and remove them through the check in the removal loop above.
						// The divider is released even when it has no segments.
						if (shouldCreateClusterWalls && shouldUseDistricts)
						{
							if (divider.WallBetweenTwoTilesList.Count > 0)
							{
								divider.ApplyWallSegments();
								foreach (PCClusterWall wallSegment in divider.WallSegments)
								{
									wallSegment.CreatedByPlatform = true;
								}
							}
							ClusterManager.ReleaseNewClustersDivider();
						}
						// Merged walls are disposed only after the new segments have been applied.
						foreach (PCClusterWall wallToRemove in platformWallsToRemove)
						{
							if (wallToRemove)
							{
								wallToRemove.Dispose();
							}
						}
					}
				}
				else
				{
					CoreEventTriedToPlaceBuildingOnUnavailableTile.Invoke();
				}
				// This cleanup runs whether or not building was allowed.
				ClearObjectToBuildList(forceAll: false);
				foreach (PCStructureContent createdStructure in createdStructures)
				{
					// Visual modifiers are refreshed only after the queue has been cleared.
					createdStructure.GetStructureInstance().UpdateAllVisualModificators();
				}
				CancelDragBuilding();
				if (movingBuildingInstance != null)
				{
					// The moved building is selected again unless it is in the expedition
					// preparation phase, and then the move state is reset.
					if (!movingBuildingInstance.IsInExpeditionPreparationPhase && BuildingToMove is PCBuildingInstance movedBuildingInstance)
					{
						SelectStructure(movedBuildingInstance.GetStructureInstance());
					}
					CancelChoosedBuilding(notify: false);
					BuildingToMove = null;
				}
				if (createdStructures.Count > 0)
				{
					// The details view follows the last structure created.
					PCWorldViewStructure viewForStructure = WorldViewConstructor.GetViewForStructure(createdStructures.Last()?.GetStructureInstance());
					if (viewForStructure)
					{
						RefreshStructureDetailsView(viewForStructure);
					}
				}
				// Unlock matches the lock taken for any queue with more than one buildable entry.
				if (recalculateLocked)
				{
					LogisticManager.UnlockRecalculatePahts();
				}
			}
			// The ready state is cancelled on every path, including when no build was in progress.
			CancelObjectReadyToBuild();
		}

		private void HandleUISubmitButtonDown()
		{
			if (ExplorationFlagMode)
			{
				TrySetExplorationFlag();
			}
		}

		public void TrySetExplorationFlag()
		{
			if (ExplorationPointsSelectionController.CanSetExplorationFlag(TargetTile))
			{
				PCLogisticExplorationPoint explorationPoint = GenericFactory.Create<PCLogisticExplorationPoint>(LogisticManager.GetState());
				explorationPoint.Initialize(TargetTile.GetLogisticPosition());
				ExplorationPointsSelectionController.SelectExplorationPoint(explorationPoint);
				CoreEventExplorationDestinationSet.Invoke();
			}
			else
			{
				CoreEventScavengingStartFailed.Invoke();
			}
		}

		/// <summary>
		/// Picks the archetype to place on a tile. Walls and region connectors are returned as they
		/// are. The related connector is used when the chosen road does not fit the tile's
		/// definition but the connector does. If the chosen road does not fit and no connector
		/// takes over, it picks the sturdiest plain road that is buildable now and fits the tile.
		/// Otherwise, and for every non-road archetype, the chosen archetype is returned.
		/// </summary>
		private IBuildableArchetype GetNeededRoadOrConnectorOnTile(PCTerrainGridTile tile)
		{
			IBuildableArchetype chosenArchetypeToBuild = GetChosenArchetypeToBuild();
			if (chosenArchetypeToBuild == null)
			{
				return null;
			}
			if (chosenArchetypeToBuild.GetStructureType() == EStructureType.Road)
			{
				PCLogisticRoad chosenRoad = chosenArchetypeToBuild as PCLogisticRoad;
				if (chosenRoad.IsWall())
				{
					return chosenRoad;
				}
				PCLogisticRoad relatedConnector = chosenRoad.GetRelatedConnector;
				if (relatedConnector && !chosenArchetypeToBuild.GetFirstTilesGroup().ContainsTileDefinition(tile.DefinitionAsset) && relatedConnector.GetFirstTilesGroup().ContainsTileDefinition(tile.DefinitionAsset))
				{
					return relatedConnector;
				}
				if (chosenRoad.IsRegionsConnector())
				{
					return chosenRoad;
				}
				if (!chosenArchetypeToBuild.GetFirstTilesGroup().ContainsTileDefinition(tile.DefinitionAsset))
				{
					List<PCLogisticRoad> matchingRoads = new List<PCLogisticRoad>();
					foreach (PCLogisticRoad road in LogisticManager.GetAllRoads().Values)
					{
						if (road.IsBuildable() && road.CanBuildNow() && !road.IsRegionsConnector() && !road.IsWall() && road.GetFirstTilesGroup().ContainsTileDefinition(tile.DefinitionAsset))
						{
							matchingRoads.Add(road);
						}
					}
					if (matchingRoads.Count > 0)
					{
						// Comparing right to left sorts by current health in descending order, so
						// index 0 holds the highest.
						matchingRoads.Sort((PCLogisticRoad left, PCLogisticRoad right) => right.GetCurrentHealth().CompareTo(left.GetCurrentHealth()));
						return matchingRoads[0];
					}
				}
			}
			return chosenArchetypeToBuild;
		}

		private void UpdateCursorGroundPosition()
		{
			CursorGroundPosition = RTS_Camera.Instance.CursorGroundPos();
			// When the current ground position comes back as zero, the last known ground position
			// is used instead.
			if (CursorGroundPosition.IsZero())
			{
				CursorGroundPosition = RTS_Camera.Instance.LastCursorGroundPos;
			}
		}

		private void DeconstructionPhaseUpdate()
		{
			float unitsPerTile = TerrainGridController.UnitsPerTile;
			float halfTile = unitsPerTile * 0.5f;
			PCLogisticRoad defaultLogisticRoad = GetDefaultLogisticRoad();
			// The cursor is snapped to the default road footprint grown by the scale bonus. For
			// example, a 1x1 road with a bonus of 1 snaps as 2x2.
			Vector2Int objectSize = defaultLogisticRoad.GetSize() + Vector2Int.one * ObjectToBuildScaleBonus;
			Vector3 fixedPosition = default;
			Vector3 fixedCursorPosWithOffset = default;
			Vector2 cursorOffset = default;
			TerrainGridController.GetFixedCursorPositionByObjectSize(CursorGroundPosition, objectSize, unitsPerTile, halfTile, ref fixedPosition, ref fixedCursorPosWithOffset, ref cursorOffset);
			PCTerrainGridTile cursorTile = TerrainGridController.GetSafeTileAtPos(fixedCursorPosWithOffset);
			// Once a start tile exists, the proposed positions follow a path from it to the cursor
			// tile. Before that, only the cursor position is proposed.
			if (RoadDeconstructionStartTile != null)
			{
				UpdateProposedPositionsFromFindPath(defaultLogisticRoad, RoadDeconstructionStartTile, cursorTile);
			}
			else
			{
				ProposedPositionsFromFindPath.Clear();
				ProposedPositionsFromFindPath.Add(fixedCursorPosWithOffset);
			}
			foreach (Vector3 position in ProposedPositionsFromFindPath)
			{
				PCTerrainGridTile tile = TerrainGridController.GetSafeTileAtPos(position);
				TryUpdateInteractionPixelForRoadDeconstructionTile(tile);
			}
			// The drag starts once the mouse passes the interaction threshold while ready. It
			// begins at the last deconstruction tile if a last structure tile is set, or otherwise
			// at the tile under the snapped position.
			if (RoadDeconstructionStartTile == null && IsRoadDeconstructionReadyToPerform && InputManager.MouseAxisExceedsInteractionThreshold)
			{
				if (LastStructureToBuildTile != null)
				{
					RoadDeconstructionStartTile = LastRoadDeconstructionTile;
				}
				else
				{
					RoadDeconstructionStartTile = TerrainGridController.GetSafeTileAtPos(fixedPosition);
				}
			}
			// When the cursor reaches a new tile, the interaction pixels in all sections are
			// marked to be cleared.
			if (LastRoadDeconstructionTile != cursorTile)
			{
				LastRoadDeconstructionTile = cursorTile;
				MarkToClearInteractionPixelsForAllSections();
			}
		}

		private void TryUpdateInteractionPixelForRoadDeconstructionTile(PCTerrainGridTile tile)
		{
			// The default tint is unavailable. It becomes no-road when the tile has no structure,
			// no platform structure and no deep water. It becomes available when the tile's
			// structure is a road that is not a platform.
			Color dataColor = TerrainGridManager.RoadUnavailableToDeconstructTile.GetColorForShader();
			if (!tile.TryGetStructure(out var structure) && !tile.TryGetPlatformStructure(out var platformStructure) && !tile.IsDeepWater())
			{
				dataColor = TerrainGridManager.NoRoadToDeconstructTile.GetColorForShader();
			}
			else if (structure && structure.GetBuildableArchetype() is PCLogisticRoad road && !road.IsPlatform())
			{
				dataColor = TerrainGridManager.RoadAvailableToDeconstructTile.GetColorForShader();
			}
			tile.TryUpdateInteractionPixel(dataColor);
		}
	}
}
