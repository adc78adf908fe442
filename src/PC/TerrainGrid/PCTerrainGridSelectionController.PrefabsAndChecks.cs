/*
 * Manages the preview ("ghost") objects shown while the player places structures or roads, and
 * answers the mode and permission queries the rest of the selection controller relies on. Preview
 * objects are created through CreateNewObjectToBuild, which takes an instance from
 * PrefabToInstancesPool when one is free and otherwise clones an inactive template kept per source
 * prefab in PrefabToInstanceArchetype. Removed previews go back to that pool, or are destroyed
 * when they cannot be pooled. ObjectToBuildList holds the previews; its tile marks are cleared
 * before an instance is released. Road placement fills ProposedPositionsFromFindPath from a path
 * search, keeping a cache of unreachable end tiles between calls. Placement checks combine area
 * availability with a material check that can add up costs across several placements.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using PC;
using PC.WorldView;
using PC.TerrainGrid;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using VM.Pathfinding;
using VM;
using PC.Logistics;
using PC.Citizens;
using PC.UI;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour {
        /// <summary>
        /// Returns false with rotationIndex 0 when there is no prefab modificator. Otherwise it
        /// hands the modificator two callbacks and returns its result. The first callback
        /// classifies each neighbour cell. The second reacts to position changes. The object length
        /// is passed as the last argument.
        /// </summary>
        private bool TryUpdatePrefabModificatorInObjectToBuild(ObjectToBuildData objectToBuildData, ObjectToBuildData[] neighborObjectToBuildDatas, out int rotationIndex)
		{
			rotationIndex = 0;
			if (objectToBuildData.PrefabModificator.SafeIsUnityNull())
			{
				return false;
			}
			int unitsPerTile = TerrainGridManager.UnitsPerTile;
			Vector3 position = objectToBuildData.ObjectTransform.position;
			int length = objectToBuildData.Length;
			// For a centred object spanning several tiles, neighbours sit (length + 1) / 2 tiles
			// away. For length 1 that is 1 tile; for length 3 it is 2 tiles. With UnitsPerTile 2
			// and length 3, the world offset is 2 * 2 = 4 units.
			float offsetInTiles = 0.5f * (float)(length + 1);
			float offsetByUnitsPerTile = offsetInTiles * (float)unitsPerTile;
			bool isPlatform = objectToBuildData.PrefabModificator.IsPlatformPrefab;
			// This tile group is used only by the platform check below. A neighbour whose ground
			// definition belongs to this group, and which is close enough to a ground edge, is
			// classed as SnowEdge.
			PCTilesDefinitionsGroupInstance requiredGroup = ((IVisibleArchetype)objectToBuildData.BuildingArchetype).GetFirstTilesGroup();
			bool result = objectToBuildData.PrefabModificator.TryUpdatePrefabModificator(this.TerrainGridController, position, out rotationIndex, true, delegate(int x, int y, RuntimeNieghborData nieghborData)
			{
				// The modificator's x and y step the offset along world X and Z; height is kept.
				// For example, x = 1, y = -1 with an offset of 4 gives (position.x + 4,
				// position.y, position.z - 4).
				Vector3 neighborPosition = new Vector3(position.x + (float)x * offsetByUnitsPerTile, position.y, position.z + (float)y * offsetByUnitsPerTile);
				PCTerrainGridTile tileAtPos = this.TerrainGridController.GetTileAtPos(neighborPosition);
				// This is the default answer: the neighbour does not exist, its type is NoGround,
				// and it keeps the tile the modificator passed in. It is returned unchanged when
				// no grid tile lies at the neighbour position.
				NeighborVariantInfo variantInfo = new NeighborVariantInfo(false, ENeighborVariantType.NoGround, nieghborData.Tile);
				if (tileAtPos != null)
				{
					nieghborData.Tile = tileAtPos;
					nieghborData.Position = tileAtPos.CenterPosition;
					// Platform prefabs check support first, in order: a valid platform blueprint
					// this frame gives Platform; ground under the tile gives Ground; a snow edge
					// or anything else gives no support. Only Platform and Ground return
					// immediately with Exist set. SnowEdge and NoGround fall through to the
					// preview-neighbour scan below, keeping their type.
					if (isPlatform)
					{
						bool isSupported = false;
						if (tileAtPos.CheckIsGoodPlatformBlueprint_AtCurrentFrame())
						{
							variantInfo.Type = ENeighborVariantType.Platform;
							// When another preview object has marked this blueprint tile, the
							// neighbour data points at that preview's game object and position,
							// not at the tile centre.
							PCTerrainGridSelectionController.ObjectToBuildData markedObjectToBuild = tileAtPos.ObjectFromTileMarkedInBuildingPhase as PCTerrainGridSelectionController.ObjectToBuildData;
							if (markedObjectToBuild != null)
							{
								nieghborData.Exist = true;
								nieghborData.UnityGameObject = markedObjectToBuild.ObjectTransform.gameObject;
								nieghborData.Position = markedObjectToBuild.ObjectTransform.position;
							}
							isSupported = true;
						}
						else if (tileAtPos.IsGroundUnder())
						{
							variantInfo.Type = ENeighborVariantType.Ground;
							isSupported = true;
						}
						else if (requiredGroup.ContainsTileDefinition(tileAtPos.GroundDefinitionAsset) && tileAtPos.IsEnoughCloseToGroundEdgeForPlatform(false))
						{
							variantInfo.Type = ENeighborVariantType.SnowEdge;
						}
						else
						{
							variantInfo.Type = ENeighborVariantType.NoGround;
						}
						if (isSupported)
						{
							variantInfo.Exist = true;
							return variantInfo;
						}
					}
					// Looks for another preview on the same tile. It must be non-null, not
					// ignored, buildable and active. The first match makes the neighbour exist.
					// Previews flagged ShouldBeIgnored by ClearObjectToBuildList drop out here.
					if (neighborObjectToBuildDatas != null)
					{
						foreach (PCTerrainGridSelectionController.ObjectToBuildData neighborObjectToBuild in neighborObjectToBuildDatas)
						{
							if (neighborObjectToBuild != null && !neighborObjectToBuild.ShouldBeIgnored && neighborObjectToBuild.CanBuild)
							{
								GameObject neighborGameObject = neighborObjectToBuild.ObjectTransform.gameObject;
								bool activeSelf = neighborObjectToBuild.ObjectTransform.gameObject.activeSelf;
								if (activeSelf)
								{
									Vector3 neighborObjectPosition = neighborObjectToBuild.ObjectTransform.position;
									PCTerrainGridTile neighborObjectTile = this.TerrainGridController.GetTileAtPos(neighborObjectPosition);
									if (tileAtPos == neighborObjectTile)
									{
										nieghborData.Exist = true;
										nieghborData.UnityGameObject = neighborGameObject;
										nieghborData.Position = neighborObjectPosition;
										variantInfo.Exist = true;
										return variantInfo;
									}
								}
							}
						}
					}
				}
				return variantInfo;
			}, delegate
			{
				// A frame value of 0 or the current frame means the position has not been recorded
				// yet or has just changed. In that case the modificator and the bridge visual
				// react immediately. Otherwise only the bridge visual is marked to update later.
				if (objectToBuildData.LastPositionChangedAtFrame == 0 || objectToBuildData.LastPositionChangedAtFrame == Time.frameCount)
				{
					objectToBuildData.PrefabModificator.OnPositionChanged();
					IIconBridgeVisualController bridgeVisualController = objectToBuildData.BridgeVisualController;
					if (bridgeVisualController != null)
					{
						bridgeVisualController.OnPositionChanged();
					}
					return;
				}
				IIconBridgeVisualController bridgeVisualController2 = objectToBuildData.BridgeVisualController;
				if (bridgeVisualController2 == null)
				{
					return;
				}
				bridgeVisualController2.MarkToUpdate();
			}, null, true, true, length);
			return result;
		}

        /// <summary>
        /// A null or destroyed prefab yields null; the Unity object test covers both. Any other
        /// prefab is wrapped with the building scales and this controller's managers.
        /// </summary>
        private ObjectToBuildData CreateNewObjectToBuild(GameObject prefabOrObjectToInstantiate, IBuildableArchetype archetype)
		{
			if (prefabOrObjectToInstantiate)
			{
				return new ObjectToBuildData(this.GetOrInstantiatePrefab(prefabOrObjectToInstantiate), BillboardDefaults.BuildingScale, BillboardDefaults.BuildingContentScale, this.WorldViewController, this.TerrainGridManager, archetype);
			}
			return null;
		}

		/// <summary>
		/// An object that is itself an instance carrying a SourcePrefab is replaced by that source.
		/// This keeps both the pool and the template dictionary keyed by source prefabs, so
		/// instances of one prefab are shared whichever object is passed in.
		/// </summary>
		private PCPrefabInstance GetOrInstantiatePrefab(GameObject sourcePrefabOrObjectToInstantiate)
		{
			PCPrefabInstance existingInstance = sourcePrefabOrObjectToInstantiate.GetComponent<PCPrefabInstance>();
			if (existingInstance && existingInstance.SourcePrefab)
			{
				sourcePrefabOrObjectToInstantiate = existingInstance.SourcePrefab;
			}
			PCPrefabInstance prefabInstance = this.GetPrefabInstanceFromPool(sourcePrefabOrObjectToInstantiate);
			if (!prefabInstance)
			{
				prefabInstance = this.InstantiatePrefab(sourcePrefabOrObjectToInstantiate);
			}
			return prefabInstance;
		}

		/// <summary>
		/// Takes from the end of the list, so removal does not shift other entries. The most
		/// recently returned instance is reused first. It is reactivated before being returned.
		/// </summary>
		private PCPrefabInstance GetPrefabInstanceFromPool(GameObject sourcePrefabOrObjectToInstantiate)
		{
			List<PCPrefabInstance> pooledInstances;
			if (this.PrefabToInstancesPool.TryGetValue(sourcePrefabOrObjectToInstantiate, out pooledInstances) && pooledInstances.Count > 0)
			{
				int index = pooledInstances.Count - 1;
				PCPrefabInstance prefabInstance = pooledInstances[index];
				pooledInstances.RemoveAt(index);
				prefabInstance.gameObject.SetActive(true);
				return prefabInstance;
			}
			return null;
		}

		/// <summary>
		/// Returns at once, without calling Dispose, when the transform is already gone. Billboards
		/// still aimed at this transform are detached first, so they do not follow an instance that
		/// is about to be pooled or destroyed. Destruction is the fallback when there is no prefab
		/// instance or the pool refuses it.
		/// </summary>
		private void TryReturnToPoolOrDestroyObjectToBuildPrefabInstance(ObjectToBuildData data)
		{
			if (!data.ObjectTransform)
			{
				return;
			}
			if (data.Billboards.GetTargetTransform() == data.ObjectTransform)
			{
				data.Billboards.SetTargetTransform(null);
			}
			if (!data.PrefabInstance || !this.ReturnPrefabInstanceToPool(data.PrefabInstance))
			{
				UnityEngine.Object.Destroy(data.ObjectTransform.gameObject);
			}
			data.Dispose();
		}

		/// <summary>
		/// Pooling requires a known SourcePrefab, which is the pool key. The list for a new source
		/// is created on first return. The instance is deactivated so it stays hidden until
		/// GetPrefabInstanceFromPool reactivates it.
		/// </summary>
		private bool ReturnPrefabInstanceToPool(PCPrefabInstance prefabInstance)
		{
			if (!prefabInstance)
			{
				return false;
			}
			if (!prefabInstance.SourcePrefab)
			{
				return false;
			}
			List<PCPrefabInstance> pooledInstances;
			if (!this.PrefabToInstancesPool.TryGetValue(prefabInstance.SourcePrefab, out pooledInstances))
			{
				pooledInstances = new List<PCPrefabInstance>();
				this.PrefabToInstancesPool.Add(prefabInstance.SourcePrefab, pooledInstances);
			}
			pooledInstances.Add(prefabInstance);
			prefabInstance.gameObject.SetActive(false);
			return true;
		}

		/// <summary>
		/// On the first request for a source prefab, a template is cloned under this transform. It
		/// gets a PCPrefabInstance set up with the source and is kept inactive in
		/// PrefabToInstanceArchetype. Every later instance is a clone of that template, so it
		/// already carries the component.
		/// </summary>
		private PCPrefabInstance InstantiatePrefab(GameObject sourcePrefabOrObjectToInstantiate)
		{
			PCPrefabInstance archetypeInstance;
			if (!this.PrefabToInstanceArchetype.TryGetValue(sourcePrefabOrObjectToInstantiate, out archetypeInstance))
			{
				archetypeInstance = UnityEngine.Object.Instantiate<GameObject>(sourcePrefabOrObjectToInstantiate.gameObject, base.transform).AddComponent<PCPrefabInstance>();
				archetypeInstance.SetupInstance(sourcePrefabOrObjectToInstantiate);
				archetypeInstance.gameObject.SetActive(false);
				this.PrefabToInstanceArchetype.Add(sourcePrefabOrObjectToInstantiate, archetypeInstance);
			}
			PCPrefabInstance newInstance = UnityEngine.Object.Instantiate<GameObject>(archetypeInstance.gameObject, base.transform).GetComponent<PCPrefabInstance>();
			// Clones of the inactive template start inactive, so each new instance is activated
			// explicitly here.
			newInstance.gameObject.SetActive(true);
			return newInstance;
		}

		/// <summary>
		/// Needs at least one preview in the list. The new preview copies the first entry's prefab,
		/// archetype and prefab override. Interaction pixels and cluster display are then marked
		/// for refresh, because the set of previews changed.
		/// </summary>
		private void IncreaseStructureToBuild()
		{
			if (this.ObjectToBuildList.Count > 0)
			{
				ObjectToBuildData item = this.CreateNewObjectToBuild(this.ObjectToBuildList[0].Prefab, this.ObjectToBuildList[0].BuildingArchetype);
				item.OverridePrefabWith(this.ObjectToBuildList[0]);
				this.ObjectToBuildList.Add(item);
				this.MarkToClearInteractionPixelsForAllSections();
				this.MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
			}
		}

		/// <summary>
		/// Never removes the first preview; at least one stays while building. The last preview's
		/// tile marks are cleared before its instance is pooled or destroyed and the entry is
		/// removed.
		/// </summary>
		private void ReduceStructureToBuild()
		{
			if (this.ObjectToBuildList.Count > 1)
			{
				ObjectToBuildData data = this.ObjectToBuildList[this.ObjectToBuildList.Count - 1];
				this.MarkTileInBuildingPhase(data.TilesToOccupy, null, false);
				this.TryReturnToPoolOrDestroyObjectToBuildPrefabInstance(data);
				this.ObjectToBuildList.RemoveAt(this.ObjectToBuildList.Count - 1);
				this.MarkToClearInteractionPixelsForAllSections();
				this.MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
			}
		}

        /// <summary>
        /// The unreachable-tile cache is cleared only when the previous proposal was empty, so
        /// failed end tiles are remembered across calls while a proposal stays in place.
        /// </summary>
        private void UpdateProposedPositionsFromFindPath(PCLogisticRoad chosenArchetypeAsRoad, PCTerrainGridTile startTile, PCTerrainGridTile endTile)
        {
            if (ProposedPositionsFromFindPath.IsNullOrEmpty())
            {
                UnreachableTilesForCurrentPathFindWithTileGroundCheck.Clear();
            }
            ProposedPositionsFromFindPath.Clear();
            // The search accepts Intensity tiles plus every tile type found in any of the road's
            // tile definitions, combined as flags.
            PCDataTilesTuple.EType requiredTileTypes = PCDataTilesTuple.EType.Intensity;
            foreach (PCTilesDefinitionsGroupInstance tilesGroup in chosenArchetypeAsRoad.TilesGroups)
            {
                foreach (PCTileDefinitionInstance tilesDefinition in tilesGroup.TilesDefinitions)
                {
                    requiredTileTypes |= tilesDefinition.Asset.Data.Type;
                }
            }
            // With neither tile set, the list stays empty. With only one tile set, or both set to
            // the same tile, the list holds just that tile's centre.
            if ((object)startTile != null || (object)endTile != null)
            {
                if ((object)startTile != null && (object)endTile == null)
                {
                    ProposedPositionsFromFindPath.Add(startTile.CenterPosition);
                    return;
                }
                if ((object)startTile == null && (object)endTile != null)
                {
                    ProposedPositionsFromFindPath.Add(endTile.CenterPosition);
                    return;
                }
                if ((object)startTile == (object)endTile)
                {
                    ProposedPositionsFromFindPath.Add(startTile.CenterPosition);
                    return;
                }
                // An end tile that failed before skips the default search and goes straight to the
                // relaxed search. jobData then stays null.
                bool isEndTileReachable = !UnreachableTilesForCurrentPathFindWithTileGroundCheck.Contains(endTile);
                PCPathFindingData jobData = null;
                var path = isEndTileReachable
                    ? PathFinding.FindAPath(startTile, endTile, requiredTileTypes, EPathCheckType.Default, out jobData,
                        chosenArchetypeAsRoad)
                    : null;
                // This fallback records the end tile as unreachable, so the next call skips the
                // default search. It then searches with ground and wall checks ignored and
                // replaces the captured path. It destroys its own job data straight away.
                void FindAlternativePath()
                {
                    UnreachableTilesForCurrentPathFindWithTileGroundCheck.Add(endTile);
                    PCPathFindingData jobData2;
                    path = PathFinding.FindAPath(
                        startTile, endTile,
                        requiredTileTypes, EPathCheckType.DefaultIgnoreGroundAndWallInTile,
                        out jobData2, chosenArchetypeAsRoad);
                    UnityEngine.Object.DestroyImmediate(jobData2);
                }
                // The fallback runs when the end tile is cached as unreachable, or when the
                // default search has finished with no path. Short-circuiting means jobData, which
                // is null in the cached case, is not queried.
                if (!isEndTileReachable || (jobData.IsReady() && path.IsNullOrEmpty()))
                {
                    FindAlternativePath();
                }
                if (jobData)
                {
                    UnityEngine.Object.DestroyImmediate(jobData);
                }
                if (!path.IsNullOrEmpty())
                {
                    foreach (var node in path)
                    {
                        ProposedPositionsFromFindPath.Add(node.Position);
                    }
                }
                // Guarantees the list starts at the start tile's centre, comparing only x and z. A
                // path [A, B] whose first point is off the start becomes [start, A, B]; an empty
                // list becomes [start].
                if (ProposedPositionsFromFindPath.Count == 0 ||
                    !ProposedPositionsFromFindPath[0].x.IsAlmostEqual(startTile.CenterPosition.x) ||
                    !ProposedPositionsFromFindPath[0].z.IsAlmostEqual(startTile.CenterPosition.z))
                {
                    ProposedPositionsFromFindPath.Insert(0, startTile.CenterPosition);
                }
                // The same guarantee applies at the end. With an empty path, the result becomes
                // [start, end].
                if (ProposedPositionsFromFindPath.Count == 0 ||
                    !ProposedPositionsFromFindPath.Last<Vector3>().x.IsAlmostEqual(endTile.CenterPosition.x) ||
                    !ProposedPositionsFromFindPath.Last<Vector3>().z.IsAlmostEqual(endTile.CenterPosition.z))
                {
                    ProposedPositionsFromFindPath.Add(endTile.CenterPosition);
                }
            }
        }

		/// <summary>
		/// Structures cannot be hovered or selected while building, while deposit editing (even
		/// before an area start tile exists), while managing a cluster, in exploration flag mode,
		/// or while dividing a cluster.
		/// </summary>
		public bool IsStructureHighlightOrSelectionBlocked()
		{
			return this.IsDuringBuilding() || this.DepositGroupSelectionController.IsDuringEditing() || this.ClusterController.IsCurrentlyManagedCluster() || this.ExplorationFlagMode || this.IsDuringClusterDividing();
		}

		public bool IsBillboardHighlightOrSelectionBlocked()
		{
			return this.IsSomeEditModeActive();
		}

		public bool ShouldUpdateInteractionTextureWhenTargetTileChanged()
		{
			return this.IsDuringManegement() || this.ClusterController.IsCurrentlyManagedCluster() || this.RoadDeconstructionMode || this.ExplorationFlagMode;
		}

		/// <summary>
		/// Deposit editing counts here only through IsDuringManegement, which also requires an area
		/// start tile. Road deconstruction mode counts here but does not block structure
		/// highlighting.
		/// </summary>
		public bool IsSomeEditModeActive()
		{
			return this.IsDuringBuilding() || this.IsDuringManegement() || this.ClusterController.IsCurrentlyManagedCluster() || this.RoadDeconstructionMode || this.ExplorationFlagMode || this.IsDuringClusterDividing();
		}

		/// <summary>
		/// Returns a result only while the building being placed overlaps a cluster. It returns the
		/// cluster of the first specially selected view, or null when there is none.
		/// </summary>
		public PCCluster GetSpecialSelectedCluster()
		{
			if (!this.ClusterController.BuildingToConstructOverlappingWithCluster)
			{
				return null;
			}
			PCWorldViewCluster specialSelectedCluster = this.ClusterController.SpecialSelectedClusters.FirstOrDefault<PCWorldViewCluster>();
			if (specialSelectedCluster == null)
			{
				return null;
			}
			return specialSelectedCluster.Cluster;
		}

		/// <summary>
		/// Building mode is defined by having at least one preview in ObjectToBuildList.
		/// CancelBuilding and ClearObjectToBuildList(true) end it by emptying the list.
		/// </summary>
		public bool IsDuringBuilding()
		{
			return this.ObjectToBuildList != null && this.ObjectToBuildList.Count > 0;
		}

		public bool IsDuringManegement()
		{
			return this.DepositGroupSelectionController.IsDuringEditing() && this.DepositGroupSelectionController.AreaSelectionStartTile != null;
		}

		public bool IsDuringClusterDividing()
		{
			return this.ClusterDivideSelectionController.IsActiveEditing();
		}

		public bool IsClusterDividingHighlighted()
		{
			return this.ClusterDivideSelectionController.IsWallSectionHighlighted;
		}

		public bool IsSomethingChosenToBuild()
		{
			return this.BuildingManager.ChosenBuildingToBuild || this.LogisticManager.ChosenLogisticRoadToBuild || (PCArchTestController.Instance != null && PCArchTestController.Instance.ChoosedWatchmanToSpawn != null);
		}

		public bool IsCitizenSelected(out IVisibleCitizen visibleCitizen)
		{
			// Searches upward from the selected transform, so selecting a child part of a citizen
			// still finds it.
			visibleCitizen = (this.SelectedTransform ? this.SelectedTransform.GetComponentInParent<IVisibleCitizen>() : null);
			return visibleCitizen != null;
		}

		public bool IsDecorationSelected(out IVisibleDecoration visibleDecoration)
		{
			visibleDecoration = (this.SelectedTransform ? this.SelectedTransform.GetComponentInParent<IVisibleDecoration>() : null);
			return visibleDecoration != null;
		}

		public PCLogisticRoad GetDefaultLogisticRoad()
		{
			return this.LogisticManager.DefaultLogisticRoad;
		}

		/// <summary>
		/// The order of priority is a chosen building, then a chosen road, then the test
		/// controller's watchman. The watchman may be null, which is returned as is.
		/// </summary>
		public IBuildableArchetype GetChosenArchetypeToBuild()
		{
			if (!this.BuildingManager.ChosenBuildingToBuild.SafeIsUnityNull())
			{
				return this.BuildingManager.ChosenBuildingToBuild;
			}
			if (!this.LogisticManager.ChosenLogisticRoadToBuild.SafeIsUnityNull())
			{
				return this.LogisticManager.ChosenLogisticRoadToBuild;
			}
			if (!PCArchTestController.Instance.SafeIsUnityNull())
			{
				return PCArchTestController.Instance.ChoosedWatchmanToSpawn;
			}
			return null;
		}

		/// <summary>
		/// The clean-up and the optional BuildingCanceled event run only while building. Resetting
		/// the scale bonuses and cancelling the ready object always happen.
		/// </summary>
		public void CancelBuilding(bool notify = false)
		{
			if (this.IsDuringBuilding())
			{
				this.DepositGroupSelectionController.ChangeAvailableSlotsHighlightForChosenDeposit(false, this.DepositGroupSelectionController.DepositGroupHighlightAvailableStructureColor, 1f, false);
				this.PrevTileUnderCursor = null;
				this.ProposedPositionsFromFindPath.Clear();
				this.BuildingManager.ChooseBuildingToBuild(null);
				this.LogisticManager.ChooseRoadToBuild(null);
				PCArchTestController.Instance?.ChooseWatchmanToSpawn(null);
				this.ClearObjectToBuildList(true);
				if (this.UIController && this.UIController.StructureDetailsView4K)
				{
					this.UIController.StructureDetailsView4K.CurrentObject = null;
				}
				this.WorldViewController.RangesHighlightController.RequestRefresh(true, true);
				if (notify)
				{
					Action buildingCanceled = this.BuildingCanceled;
					if (buildingCanceled != null)
					{
						buildingCanceled();
					}
				}
			}
			this.ObjectToBuildScaleBonus = 0;
			this.ObjectToBuildVisualScaleBonus = 0f;
			this.CancelObjectReadyToBuild();
		}

		/// <summary>
		/// With forceAll, every preview is first flagged ignored and has its tile marks cleared
		/// before any instance is released, then the list is emptied. Without it, the first preview
		/// is kept. For example, with 4 entries, entries 1 to 3 are flagged and unmarked, then
		/// ReduceStructureToBuild runs 3 times from the end.
		/// </summary>
		private void ClearObjectToBuildList(bool forceAll = false)
		{
			if (forceAll)
			{
				foreach (PCTerrainGridSelectionController.ObjectToBuildData objectToBuildData in this.ObjectToBuildList)
				{
					objectToBuildData.ShouldBeIgnored = true;
					this.MarkTileInBuildingPhase(objectToBuildData.TilesToOccupy, null, false);
				}
				foreach (PCTerrainGridSelectionController.ObjectToBuildData data in this.ObjectToBuildList)
				{
					this.TryReturnToPoolOrDestroyObjectToBuildPrefabInstance(data);
				}
				this.ObjectToBuildList.Clear();
				return;
			}
			int count = this.ObjectToBuildList.Count;
			if (count <= 1)
			{
				return;
			}
			for (int i = 1; i < count; i++)
			{
				PCTerrainGridSelectionController.ObjectToBuildData extraObjectToBuild = this.ObjectToBuildList[i];
				extraObjectToBuild.ShouldBeIgnored = true;
				this.MarkTileInBuildingPhase(extraObjectToBuild.TilesToOccupy, null, false);
			}
			for (int j = 1; j < count; j++)
			{
				this.ReduceStructureToBuild();
			}
		}

		public bool CanBuildObject(IBuildableArchetype buildable)
		{
			if (buildable == null)
			{
				return false;
			}
			return buildable.CanBuildNow();
		}

		/// <summary>
		/// Returns false for a null archetype. A null cost counts as affordable. With a materials
		/// buffer, the cost is accumulated across placements and the buffered totals are checked
		/// instead of this object's cost alone.
		/// </summary>
		public bool HaveMaterialsToBuildObjectAtPosition(IBuildableArchetype buildable, Vector3 atPosition, PCTerrainGridSelectionStatusCollection selectionStatusCollection, ValueByResourceData materialsBuffer = null, int roadTilesToAdd = -1)
		{
			if (buildable == null)
			{
				return false;
			}
			PCTerrainGridTile safeTileAtPosForObject = this.TerrainGridController.GetSafeTileAtPosForObject(buildable, atPosition, this.ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation(false), this.ObjectToBuildScaleBonus);
			ValueByResourceData constructionMaterials = null;
			ValueByResourceData requiredMaterials;
			if (buildable.GetStructureType() == EStructureType.Building)
			{
				PCBuilding building = buildable as PCBuilding;
				PCBuildingInstance buildingInstance = null;
				// Only a building placed validly over a tile whose structure is, or will be, a
				// building is treated as replacing it. That building's upgrade products, or else
				// its deconstruction products, are subtracted from the cost.
				if (safeTileAtPosForObject != null && this.CanBuildObjectAtPosition(buildable, atPosition, this.ObjectToBuildScaleBonus, false, false, false, false, selectionStatusCollection) && safeTileAtPosForObject.Content.IsSomeStructure() && safeTileAtPosForObject.Content.GetStructure().IsOrWillBeBuilding())
				{
					buildingInstance = (safeTileAtPosForObject.Content.GetStructure().GetStructureContent() as PCBuildingInstance);
				}
				constructionMaterials = new ValueByResourceData();
				constructionMaterials.AddFromAnother(building.GetConstructionMaterials().GetValueByResourceData(), 1f, false, null);
				if (buildingInstance)
				{
					if (buildingInstance.CanUpgradeStructure(buildable, false))
					{
						constructionMaterials.SubFromAnother(buildingInstance.GetUpgradeProducts().GetValueByResourceData(), 1f, null);
					}
					else if (buildingInstance.GetDeconstructionProducts())
					{
						constructionMaterials.SubFromAnother(buildingInstance.GetDeconstructionProducts().GetValueByResourceData(), 1f, null);
					}
				}
			}
			else
			{
				constructionMaterials = buildable.GetConstructionMaterials().GetValueByResourceData();
			}
			requiredMaterials = constructionMaterials;
			if (materialsBuffer != null && constructionMaterials != null)
			{
				requiredMaterials = new ValueByResourceData();
				// Road cost is charged once per RoadTilesPerPrice tiles. If that value were 4 and
				// the counter were 2, adding 2 tiles gives 4 % 4 = 0, so the cost is added; adding
				// 1 gives 3, so it is not. Other structures, or roadTilesToAdd of -1, always add.
				if (buildable.GetStructureType() != EStructureType.Logistics || roadTilesToAdd == -1 || (roadTilesToAdd > -1 && (this.LogisticManager.GetState().GetRoadPriceCounter((PCLogisticRoad)buildable) + roadTilesToAdd) % Defaults.RoadTilesPerPrice == 0))
				{
					materialsBuffer.AddFromAnother(constructionMaterials, 1f, false, null);
					materialsBuffer.RemoveAllEmpty(true, null);
				}
				requiredMaterials.AddFromAnother(materialsBuffer, 1f, false, null);
				// The buffered totals are reduced to resources this object's cost names, so
				// amounts gathered for other resources do not block this placement.
				List<PCResource> resourcesToRemove = new List<PCResource>();
				foreach (KeyValuePair<PCResource, int> keyValuePair in requiredMaterials)
				{
					if (!constructionMaterials.ContainsResource(keyValuePair.Key))
					{
						resourcesToRemove.Add(keyValuePair.Key);
					}
				}
				foreach (PCResource resource in resourcesToRemove)
				{
					requiredMaterials.RemoveResource(resource);
				}
				requiredMaterials.RemoveAllEmpty(true, null);
			}
			return (requiredMaterials == null || this.ResourceManager.HaveResources(requiredMaterials, -1));
		}

		/// <summary>
		/// Holding more than one preview allows building even when hovering or selecting is
		/// currently blocked.
		/// </summary>
		public bool CanBuildNowBecauseOfInteraction()
		{
			return this.CanHighlightOrSelectSomething() || (this.ObjectToBuildList != null && this.ObjectToBuildList.Count > 1);
		}

		public bool CanBuildObjectAtPosition(IBuildableArchetype buildableArchetype, Vector3 atPosition, int scaleBonus, bool updateInteractionTexture = false, bool haveMaterials = false, bool ignorePreferred = false, bool isCurrentSelection = false, PCTerrainGridSelectionStatusCollection selectionStatusCollection = null)
		{
			if (buildableArchetype == null)
			{
				return false;
			}
			List<PCTerrainGridTile> tiles;
			return this.CanBuildObjectAtPosition(out tiles, buildableArchetype, atPosition, scaleBonus, updateInteractionTexture, haveMaterials, ignorePreferred, isCurrentSelection, selectionStatusCollection);
		}

		public bool CanBuildObjectAtPosition(out List<PCTerrainGridTile> tiles, IBuildableArchetype buildableArchetype, Vector3 atPosition, int scaleBonus, bool updateInteractionTexture = false, bool haveMaterials = false, bool ignorePreferred = false, bool isCurrentSelection = false, PCTerrainGridSelectionStatusCollection selectionStatusCollection = null)
		{
			tiles = null;
			if (buildableArchetype == null)
			{
				return false;
			}
			// Rotation comes from the current ObjectToBuildRotationIndex when ignorePreferred is
			// set, and from the preferred rotation otherwise. The flag before isCurrentSelection
			// is true unless a building is being moved and both scavenger camp perks are unlocked.
			return this.TerrainGridController.IsAvailableAreaForNewObject(ref tiles, buildableArchetype, atPosition, this.ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation(ignorePreferred), false, scaleBonus, ignorePreferred ? this.ObjectToBuildRotationIndex : this.GetPreferredRotationIndexForObjectToBuild(), updateInteractionTexture, haveMaterials, this.BuildingToMove == null || this.TechTreeManager.GetState().ScavnegerCampWaterPerk.IsLocked() || this.TechTreeManager.GetState().ScavengerCampClimbingPerk.IsLocked(), isCurrentSelection, selectionStatusCollection);
		}

		public bool TryGetTilesForObjectToBuild(out List<PCTerrainGridTile> tiles, PCTerrainGridSelectionController.ObjectToBuildData objectToBuildData, bool ignorePreferred = false)
		{
			tiles = null;
			IBuildableArchetype buildingArchetype = objectToBuildData.BuildingArchetype;
			if (buildingArchetype == null)
			{
				return false;
			}
			// Checks the area at the preview's current transform position, with the controller's
			// scale bonus. The occupied tiles are returned through tiles.
			return this.TerrainGridController.CheckAreaForObject(ref tiles, buildingArchetype, objectToBuildData.ObjectTransform.position, this.ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation(ignorePreferred), false, this.ObjectToBuildScaleBonus, ignorePreferred ? this.ObjectToBuildRotationIndex : this.GetPreferredRotationIndexForObjectToBuild(), false, 0, false, false, false, false, false, null, false, false);
		}

		public bool CanBuildChoosedObjectAtPositionIgnoringRotation(Vector3 position, bool shouldSwapSlotSize, int rotationIndex, bool haveMaterials = false)
		{
			IBuildableArchetype chosenArchetypeToBuild = this.GetChosenArchetypeToBuild();
			// The caller supplies the rotation and the slot-size swap, so no preferred rotation is
			// looked up.
			return chosenArchetypeToBuild != null && this.TerrainGridController.IsAvailableAreaForNewObject(chosenArchetypeToBuild, position, shouldSwapSlotSize, true, this.ObjectToBuildScaleBonus, rotationIndex, false, haveMaterials, true, false, null);
		}

		/// <summary>
		/// Nothing is possible before the intro delay ends. Camera panning or rotation blocks only
		/// outside edit modes. The pointer over UI blocks unless a billboard is hovered. A
		/// highlighted deposit group or exploration point always blocks.
		/// </summary>
		public bool CanHighlightOrSelectSomething()
		{
			if (!this.CanInteractNow())
			{
				return false;
			}
			RTS_Camera main_RTS_Camera = Get_Main_RTS_Camera;
			if (!this.IsSomeEditModeActive())
			{
				if (main_RTS_Camera.IsDuringMouseMove)
				{
					return false;
				}
				if (main_RTS_Camera.IsDuringMouseRotation)
				{
					return false;
				}
			}
			bool isPointerOverGameObject = InputManager.IsPointerOverGameObject;
			bool isBillboardHovered = PCUIBillboard.CurrentHoveredBillboard;
			bool isPointHighlighted = this.DepositGroupSelectionController.HighlightedDepositGroup != null || this.ExplorationPointsSelectionController.HighlightedExplorationPoint != null;
			return (!isPointerOverGameObject || isBillboardHovered) && !isPointHighlighted;
		}

		/// <summary>
		/// Unlike CanHighlightOrSelectSomething, billboard interaction is also blocked by every
		/// edit mode and by camera movement in all modes. With a joystick, it is allowed only in
		/// keyboard-and-mouse input mode.
		/// </summary>
		private bool CheckCanInteractWithBillboards()
		{
			if (!this.CanInteractNow())
			{
				return false;
			}
			RTS_Camera main_RTS_Camera = Get_Main_RTS_Camera;
			return (!InputManager.IsPointerOverGameObject || PCUIBillboard.CurrentHoveredBillboard) && !this.IsBillboardHighlightOrSelectionBlocked() && !main_RTS_Camera.IsDuringMouseMove && !main_RTS_Camera.IsDuringMouseRotation && (!InputManager.IsJoystick || InputManager.InputMode == PCInput.EInputMode.KeyboardMouse);
		}

		private bool CanInteractNow()
		{
			int gameCurrentTick = this.TimeManager.GameCurrentTick;
			int introDelayTicks = Defaults.IntroDelayTicks();
			// Interaction becomes possible on the tick equal to the intro delay and stays possible
			// after it.
			return gameCurrentTick >= introDelayTicks;
		}

		/// <summary>
		/// Does nothing without selected renderers. Structure views tint their own renderers and,
		/// when activated, show the selected interaction mesh colour. Other selections tint the
		/// tiles occupied by the view's content, falling back to the selected tile's content; tiles
		/// may stay null.
		/// </summary>
		private void UpdateSelectedRendererEmission(bool isActive, Color color)
		{
			if (!this.SelectedRenderers.Any<Renderer>())
			{
				return;
			}
			if (this.SelectedViewBase != null && this.SelectedViewBase is PCWorldViewStructure)
			{
				((PCWorldViewStructure)this.SelectedViewBase).UpdateRenderersEmission(isActive, color, -1f);
				if (isActive)
				{
					this.SelectedViewBase.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Selected);
				}
			}
			else
			{
				List<PCTerrainGridTile> tiles = null;
				if (this.SelectedViewBase && this.SelectedViewBase.ExistContent())
				{
					tiles = this.SelectedViewBase.TerrainGridTile.Content.TileStructure.OccupiedTiles;
				}
				if (tiles == null && this.SelectedTile != null && this.SelectedTile.Content.IsSomeContent())
				{
					tiles = this.SelectedTile.Content.TileStructure.OccupiedTiles;
				}
				UpdateTileObjectRendererHelpersEmission(tiles, isActive, color);
			}
		}

		/// <summary>
		/// This mirrors UpdateSelectedRendererEmission for the hovered object, using the
		/// highlighted state. It has no renderer-count check and no selected-tile fallback, so
		/// tiles stay null when the view has no content.
		/// </summary>
		private void UpdateCurrentHighlightedRendererEmission(bool isActive, Color color)
		{
			if (this.CurrentHighlightedViewBase != null && this.CurrentHighlightedViewBase is PCWorldViewStructure)
			{
				((PCWorldViewStructure)this.CurrentHighlightedViewBase).UpdateRenderersEmission(isActive, color, -1f);
				if (isActive)
				{
					this.CurrentHighlightedViewBase.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Highlighted);
				}
			}
			else
			{
				List<PCTerrainGridTile> tiles = null;
				if (this.CurrentHighlightedViewBase && this.CurrentHighlightedViewBase.ExistContent())
				{
					tiles = this.CurrentHighlightedViewBase.TerrainGridTile.Content.TileStructure.OccupiedTiles;
				}
				UpdateTileObjectRendererHelpersEmission(tiles, isActive, color);
			}
		}
    }
}
