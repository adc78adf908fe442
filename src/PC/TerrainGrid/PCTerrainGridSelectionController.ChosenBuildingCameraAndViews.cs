/*
 * Manages the preview of the building or road being placed, the emission highlighting of
 * renderers, camera focusing on game objects, and switching between map view filters.
 * SetObjectToBuild clears the previous preview and spawns a new one through SpawnObjectToBuild,
 * which sets its size, scale and renderers and adds it to ObjectToBuildList. GetObjectToBuild and
 * GetObjectToBuildTransform then read the last entry of that list while building is active. The
 * camera-focus methods each find a transform, through the world view or the capsule spawner, and
 * pass it to the main RTS camera. The view-filter setters go through OnViewFilterChanged, which
 * deselects, may cancel building, and marks the heatmap and billboards for refresh. OnDestroy
 * removes the event handlers that match the ones this class subscribes, and releases the
 * references and collections it holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.Logistics;
using PC.Positions;
using PC.TechTree;
using PC.UI;
using PC.ViewModels;
using PC.WorldView;
using Rewired;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
    {
        /// <summary>
        /// Runs the per-tile overload on each tile in order; a null or empty list returns at once
        /// and changes nothing.
        /// </summary>
        public static void UpdateTileObjectRendererHelpersEmission(List<PCTerrainGridTile> tiles, bool isActive, Color color)
        {
            if (tiles == null || tiles.Count <= 0)
            {
                return;
            }

            foreach (var t in tiles)
            {
                UpdateTileObjectRendererHelpersEmission(t, isActive, color);
            }
        }

        public static void UpdateTileObjectRendererHelpersEmission(PCTerrainGridTile tile, bool isActive, Color color)
        {
        }

        /// <summary>
        /// Turns an emission highlight on or off for one renderer. To turn it off with
        /// defaultSharedMaterials given, it puts those shared materials back and returns without
        /// writing any material property. In every other case it writes emission properties into
        /// currentMaterials. If none are passed, it uses renderer.materials, which in Unity are
        /// instances owned by that renderer. If some are passed, they are first assigned as the
        /// renderer's shared materials, so the renderer draws the same materials that get edited.
        /// </summary>
        public static void UpdateRendererEmission(Renderer renderer, bool isActive, Color color, float intensity,
            Material[] defaultSharedMaterials = null, Material[] currentMaterials = null)
        {
            if (renderer == null)
            {
                return;
            }

            // Restoring the defaults is enough to remove the highlight, so no properties need to
            // be reset on this path.
            if (!isActive && defaultSharedMaterials != null)
            {
                renderer.sharedMaterials = defaultSharedMaterials;
                return;
            }

            if (currentMaterials == null)
            {
                currentMaterials = renderer.materials;
            }
            else
            {
                renderer.sharedMaterials = currentMaterials;
            }

            // Worked values: active with intensity 2 gives an emissive colour of Color.white * 2 =
            // (2,2,2,2), an albedo flag of 1 and a brightness of 2; inactive gives black, 0 and 0,
            // whatever intensity was passed.
            intensity = isActive ? intensity : 0f;
            var emissionColor = isActive ? Color.white * intensity : Color.black;
            var albedoAffectEmissive = isActive ? 1 : 0;
            foreach (var material in currentMaterials)
            {
                UpdateMaterialEmission(material, isActive, color, emissionColor, albedoAffectEmissive, intensity);
            }
        }

        /// <summary>
        /// Writes the emissive colour, the albedo-affects-emissive flag and the brightness through
        /// cached shader property IDs; a null or destroyed material is skipped.
        /// </summary>
        private static void UpdateMaterialEmission(Material material, bool isActive, Color color, Color emissiveColor,
            float albedoAffectEmissive, float intensity)
        {
            if (material == null)
            {
                return;
            }

            material.SetColor(ShaderPropertyIDs.EmissiveColor, emissiveColor);
            material.SetFloat(ShaderPropertyIDs.AlbedoAffectEmissive, albedoAffectEmissive);
            material.SetFloat(ShaderPropertyIDs.Brightness, intensity);
        }

        private List<Renderer> SelectedRenderers = new List<Renderer>();
        private float _DoubleClickDelay = 0.25f;
        private float _WaitHoldClickDelay = 0.75f;
        private float _HoldClickDelay = 0.05f;
        public float ShowTooltipForBuildingDelay = 0.5f;
        private float MinRaycastClip = 15f;
        public List<Renderer> CurrentHighlightedRenderers = new List<Renderer>();
        private List<ObjectToBuildData> ObjectToBuildList = new List<ObjectToBuildData>();
        private List<Vector3> ProposedPositionsFromFindPath = new List<Vector3>();
        /// <summary>
        /// A HashSet, so each tile is stored once no matter how often it is added; cleared in
        /// OnDestroy.
        /// </summary>
        private HashSet<PCTerrainGridTile> UnreachableTilesForCurrentPathFindWithTileGroundCheck = new HashSet<PCTerrainGridTile>();
        /// <summary>
        /// Both lookups use the prefab GameObject as the key, and the pool holds a list of
        /// instances for each prefab; both are emptied in OnDestroy.
        /// </summary>
        private Dictionary<GameObject, PCPrefabInstance> PrefabToInstanceArchetype = new Dictionary<GameObject, PCPrefabInstance>();
        private Dictionary<GameObject, List<PCPrefabInstance>> PrefabToInstancesPool = new Dictionary<GameObject, List<PCPrefabInstance>>();
        /// <summary>
        /// Tint colours as RGBA in the 0..1 range; because they are public fields on a serialized
        /// behaviour, they can be changed in the inspector.
        /// </summary>
        public Color HighlightedBuildingColor = new Color(1f, 1f, 0.5f, 1f);
        public Color SelectedBuildingColor = new Color(1f, 0.7f, 0.5f, 1f);
        public Color AvailableBuildingColor = new Color(0f, 0.5f, 0f, 1f);
        public Color NoMaterialsForBuildingColor = new Color(0.5f, 0.25f, 0f, 1f);
        public Color InavailableBuildingColor = new Color(0.85f, 0f, 0f, 1f);
        /// <summary>
        /// Structures that currently have priority-view styling. The list is filled when that view
        /// is shown and emptied by UnhighlightAllPriorityViewElements.
        /// RefreshBuildingPriorityViewElements keeps it in step as structures come and go.
        /// </summary>
        private List<PCWorldViewStructure> BuildingPriorityViewElements = new List<PCWorldViewStructure>();
        
        /// <summary>
        /// Cancels first, then clears the highlighted renderers, so no emission highlight is left
        /// after the build is dropped.
        /// </summary>
        public void CancelChoosedBuilding(bool notify = false)
        {
            CancelBuilding(notify);
            ClearCurrentHighlightedRenderersEmission();
        }

        /// <summary>
        /// Replaces the whole preview list with at most one entry. It deselects and clears the old
        /// list, then spawns a preview for the given prefab using the currently chosen archetype. A
        /// null prefab leaves the list empty. Either way, range highlights are refreshed
        /// afterwards.
        /// </summary>
        public void SetObjectToBuild(GameObject prefabOrObjectToInstantiate, int width, int length,
            Color primitiveColor, bool overrideMaterial)
        {
            DeselectCurrent();
            ClearObjectToBuildList(true);
            if (prefabOrObjectToInstantiate != null)
            {
                var data = SpawnObjectToBuild(prefabOrObjectToInstantiate, width, length, primitiveColor,
                    GetChosenArchetypeToBuild(), overrideMaterial);
                ObjectToBuildList.Add(data);
            }

            WorldViewController.RangesHighlightController.RequestRefresh(true, true);
        }

        /// <summary>
        /// Returns targetData unchanged unless the new archetype is non-null, differs from the
        /// current one, and targetData is in ObjectToBuildList. In that case a new preview is built
        /// from the archetype's own prefab, size and colour. The old entry is released, and the new
        /// one takes the same index, so the list order is kept. Range highlights are refreshed on
        /// every path, including when nothing changed.
        /// </summary>
        private ObjectToBuildData TryChangeObjectToBuild(ObjectToBuildData targetData,
            IBuildableArchetype newBuildingArchetype, bool overrideMaterial)
        {
            var newData = targetData;
            if (newBuildingArchetype != null)
            {
                if (targetData.BuildingArchetype != newBuildingArchetype)
                {
                    var targetIndex = ObjectToBuildList.FindIndex(d => d == targetData);
                    if (targetIndex >= 0)
                    {
                        var prefab = newBuildingArchetype.GetPrefab();
                        newData = SpawnObjectToBuild(prefab, newBuildingArchetype.GetWidth(),
                            newBuildingArchetype.GetLength(), newBuildingArchetype.GetPrimitiveColor(),
                            newBuildingArchetype, overrideMaterial);

                        targetData.BuildingArchetype = null;
                        TryReturnToPoolOrDestroyObjectToBuildPrefabInstance(targetData);

                        ObjectToBuildList[targetIndex] = newData;
                    }
                }
            }

            WorldViewController.RangesHighlightController.RequestRefresh(true, true);

            return newData;
        }

        /// <summary>
        /// Size and colour are set before scaling, because UpdateObjectToBuildScale reads Width and
        /// Length from the data.
        /// </summary>
        private ObjectToBuildData SpawnObjectToBuild(GameObject prefabOrObjectToInstantiate, int width, int length,
            Color primitiveColor, IBuildableArchetype archetype, bool overrideMaterial)
        {
            var data = CreateNewObjectToBuild(prefabOrObjectToInstantiate, archetype);

            data.SetSize(width, length);
            data.SetPrimitiveColor(primitiveColor);

            UpdateObjectToBuildScale(data);
            UpdateObjectToBuildRenderers(data, primitiveColor, overrideMaterial);

            return data;
        }

        /// <summary>
        /// No effect is requested when the structure's centre tile is water; a structure without a
        /// centre tile still gets the effect request.
        /// </summary>
        void SpawnBuildingEffect(PCStructureInstance structureInstance)
        {
            var tile = structureInstance.CenterTile;
            if (tile != null && tile.DefinitionAsset.IsWater())
            {
                return;
            }

            PCTerrainGridController.Instance.RequestStructureEffect(structureInstance,
                TerrainGridManager.SpawnBuildingEffectObject, false);
        }

        /// <summary>
        /// Primitive example with a bonus of 0, width 3 and length 2: a building or ruin gets
        /// height min(3,2)/2 = 1 and scale (2.5, 1, 1.5), each axis at least 0.5; any other
        /// primitive gets (3, 1, 2). Non-primitive example with a bonus of 1 on a 3x2 object: the
        /// scale is the base scale plus 1/3 on each axis. The legacy world rescaler only affects
        /// the non-primitive branch.
        /// </summary>
        void UpdateObjectToBuildScale(ObjectToBuildData data)
        {
            var scale = 1f;
            if (data.BuildingArchetype != null && data.BuildingArchetype.PrefabUseLegacyWorldScale())
            {
                scale = TerrainGridManager.LegacyWorldRescaler;
            }

            if (data.IsPrimitive)
            {
                var width = data.Width + ObjectToBuildVisualScaleBonus;
                var length = data.Length + ObjectToBuildVisualScaleBonus;
                var height = Mathf.Max(1, 1 + ObjectToBuildVisualScaleBonus);
                if (data.IsBuildingOrRuins)
                {
                    height = Mathf.Min(width, length) / 2f;
                    data.ObjectTransform.localScale = new Vector3(Mathf.Max(width - 0.5f, 0.5f),
                        Mathf.Max(height, 0.5f), Mathf.Max(length - 0.5f, 0.5f));
                }
                else
                {
                    data.ObjectTransform.localScale = new Vector3(width, height, length);
                }
            }
            else
            {
                if (ObjectToBuildVisualScaleBonus != 0)
                {
                    var scaleBonus = (float)ObjectToBuildVisualScaleBonus / Mathf.Max(data.Width, data.Length);
                    data.ObjectTransform.localScale = Vector3.one * scale + Vector3.one * scaleBonus;
                }
                else
                {
                    data.ObjectTransform.localScale = Vector3.one * scale;
                }
            }
        }

        void UpdateObjectToBuildRenderers(ObjectToBuildData data, Color primitiveColor, bool overrideMaterial)
        {
            // The road check needs both a primitive preview and a PCLogisticRoad archetype, and
            // overriding needs both the caller's request and the data's own flag.
            var isPrimitiveRoad = data.IsPrimitive && data.BuildingArchetype is PCLogisticRoad;
            var doOverrideMaterial = overrideMaterial && data.ShouldOverrideMaterial;
            UpdateSharedMaterialsInObjectToBuildMeshRenderers(data.ObjectRenderers, primitiveColor,
                isPrimitiveRoad, doOverrideMaterial, 0f);
        }

        /// <summary>
        /// A null list does nothing. For a primitive road, it turns off any renderer that has a
        /// shared material whose name contains "Transparent", then moves to the next renderer.
        /// </summary>
        public void UpdateSharedMaterialsInObjectToBuildMeshRenderers(List<Renderer> renderers,
            Color primitiveColor, bool isPrimitiveRoad, bool doOverrideMaterial, float emission = 0f)
        {
            if (renderers == null)
            {
                return;
            }

            foreach (var renderer in renderers)
            {
                if (isPrimitiveRoad)
                {
                    var sharedMaterials = renderer.sharedMaterials;
                    foreach (var sharedMaterial in sharedMaterials)
                    {
                        // The implicit bool check on a Unity object is false for both null and
                        // destroyed materials, so those slots are ignored.
                        if (sharedMaterial && sharedMaterial.name.Contains("Transparent"))
                        {
                            renderer.enabled = false;
                        }
                    }

                    continue;
                }
            }
        }

        /// <summary>
        /// Swaps the override into each occupied material slot and leaves empty slots empty, so the
        /// slot count stays the same. The array is edited and then assigned back, because
        /// sharedMaterials returns a copy. A null override leaves the renderer as it was.
        /// </summary>
        public void UpdateSharedMaterialsInRenderer(Renderer targetRenderer, Material materialToOverride)
        {
            if (materialToOverride != null)
            {
                var materialsInRenderer = targetRenderer.sharedMaterials;
                for (int i = 0; i < materialsInRenderer.Length; i++)
                {
                    //Only when previous material in this slot existed.
                    if (materialsInRenderer[i])
                    {
                        materialsInRenderer[i] = materialToOverride;
                    }
                }

                targetRenderer.sharedMaterials = materialsInRenderer;
            }
        }

        /// <summary>
        /// Reading renderer.materials gives this renderer its own material instances, so the colour
        /// change does not reach other renderers that share the same assets.
        /// </summary>
        public void UpdateMaterialsParametersInRenderer(Renderer renderer, Color color, float emission = 0f)
        {
            foreach (var material in renderer.materials)
            {
                UpdateMaterialParameters(material, color, emission);
            }
        }

        /// <summary>
        /// Always sets the base and unlit colours. With a positive emission, the emissive LDR
        /// colour takes the same colour and the intensity is set; for example, emission 3 gives a
        /// glow in that colour at intensity 3. Otherwise, on materials that use emissive intensity,
        /// the glow is set to black and the intensity to the given value.
        /// </summary>
        public void UpdateMaterialParameters(Material material, Color color, float emission = 0f)
        {
            if (!material)
            {
                return;
            }
            material.SetColor(ShaderPropertyIDs.BaseColor, color);
            material.SetColor(ShaderPropertyIDs.UnlitColor, color);
            if (emission > 0)
            {
                material.SetColor(ShaderPropertyIDs.EmissiveColorLDR, color);
                material.SetFloat(ShaderPropertyIDs.EmissiveIntensity, emission);
                return;
            }
            if (material.GetInt(ShaderPropertyIDs.UseEmissiveIntensity) != 0)
            {
                material.SetColor(ShaderPropertyIDs.EmissiveColorLDR, Color.black);
                material.SetFloat(ShaderPropertyIDs.EmissiveIntensity, emission);
            }
        }

        public bool IsInBuildingMode()
        {
            // All three must hold: building is in progress, something is chosen, and the materials
            // set for new builds is not empty.
            return IsDuringBuilding() && IsSomethingChosenToBuild() && MaterialsForNewBuilds.ValueByResource.Count != 0;
        }

        /// <summary>
        /// Passes the same target object and flag to every tile; a null list returns without doing
        /// anything.
        /// </summary>
        private void MarkTileInBuildingPhase(List<PCTerrainGridTile> tiles, object targetObject, bool value = false)
        {
            if (tiles == null)
            {
                return;
            }

            foreach (var tile in tiles)
            {
                tile.MarkTileInBuildingPhase(targetObject, value);
            }
        }

        /// <summary>
        /// Returns null outside building mode, so callers only get the materials set while it is in
        /// use.
        /// </summary>
        public PCResourceSet GetMaterialsForNewBuilds()
        {
            if (!IsInBuildingMode())
            {
                return null;
            }

            return MaterialsForNewBuilds;
        }

        public void ForceClearMaterialsForBuilds()
        {
            MaterialsForNewBuilds.ClearSet();
        }

        /// <summary>
        /// The ready flag must be set before BuildReadyObject runs; afterwards the ready and
        /// path-started flags are both cleared, so the next placement starts fresh.
        /// </summary>
        public void ConstructBuilding()
        {
            IsObjectReadyToBuild = true;
            BuildReadyObject();
            CancelObjectReadyToBuild();
        }

        void CancelObjectReadyToBuild()
        {
            IsObjectReadyToBuild = false;
            IsObjectToBuildPathStarted = false;
        }

        /// <summary>
        /// The newest preview is the last entry in ObjectToBuildList; null is returned while no
        /// building is in progress.
        /// </summary>
        public Transform GetObjectToBuildTransform()
        {
            if (!IsDuringBuilding())
            {
                return null;
            }

            return ObjectToBuildList[ObjectToBuildList.Count - 1].ObjectTransform;
        }

        public ObjectToBuildData GetObjectToBuild()
        {
            if (!IsDuringBuilding())
            {
                return null;
            }

            return ObjectToBuildList[ObjectToBuildList.Count - 1];
        }

        public PCTerrainGridTile GetCurrentSelectedTile()
        {
            return SelectedTile;
        }

        /// <summary>
        /// A structure counts as selected when the selected tile is its centre tile; a null
        /// structure is never selected.
        /// </summary>
        public bool IsStructureCurrentlySelected(PCStructureInstance structure)
        {
            if (structure == null)
            {
                return false;
            }
            var curSelectedTile = GetCurrentSelectedTile();
            return curSelectedTile == structure.CenterTile;
        }

        /// <summary>
        /// Checks the chosen building first, then the chosen road, then ChoosedWatchmanToSpawn, and
        /// adds ObjectToBuildScaleBonus to the first one found. It returns 0 when nothing is chosen
        /// or none of the three is set. The null-conditional guards against a missing
        /// PCArchTestController instance.
        /// </summary>
        public int GetObjectToBuildWidth()
        {
            if (IsSomethingChosenToBuild())
            {
                if (BuildingManager.ChosenBuildingToBuild)
                {
                    return BuildingManager.ChosenBuildingToBuild.GetWidth() + ObjectToBuildScaleBonus;
                }
                else if (LogisticManager.ChosenLogisticRoadToBuild)
                {
                    return LogisticManager.ChosenLogisticRoadToBuild.GetWidth() + ObjectToBuildScaleBonus;
                }
                else if (PCArchTestController.Instance?.ChoosedWatchmanToSpawn != null)
                {
                    return PCArchTestController.Instance.ChoosedWatchmanToSpawn.GetWidth() + ObjectToBuildScaleBonus;
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses the same order of sources and the same bonus as GetObjectToBuildWidth, but reads
        /// the length.
        /// </summary>
        public int GetObjectToBuildLength()
        {
            if (IsSomethingChosenToBuild())
            {
                if (BuildingManager.ChosenBuildingToBuild)
                {
                    return BuildingManager.ChosenBuildingToBuild.GetLength() + ObjectToBuildScaleBonus;
                }
                else if (LogisticManager.ChosenLogisticRoadToBuild)
                {
                    return LogisticManager.ChosenLogisticRoadToBuild.GetLength() + ObjectToBuildScaleBonus;
                }
                else if (PCArchTestController.Instance?.ChoosedWatchmanToSpawn != null)
                {
                    return PCArchTestController.Instance.ChoosedWatchmanToSpawn.GetLength() + ObjectToBuildScaleBonus;
                }
            }

            return 0;
        }

        /// <summary>
        /// When the rotation calls for a swap, width and length trade places; for example, a 3x2
        /// object reports X = 2 and Y = 3, and 3 and 2 otherwise. Returns 0 when no building is in
        /// progress.
        /// </summary>
        public int GetSlotsXAfterRotation()
        {
            if (IsDuringBuilding())
            {
                if (ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation())
                {
                    return GetObjectToBuildLength();
                }
                else
                {
                    return GetObjectToBuildWidth();
                }
            }

            return 0;
        }

        public int GetSlotsYAfterRotation()
        {
            if (IsDuringBuilding())
            {
                if (ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation())
                {
                    return GetObjectToBuildWidth();
                }
                else
                {
                    return GetObjectToBuildLength();
                }
            }

            return 0;
        }

        public PCTerrainGridTile GetCurrentHighlightedTileWithObject()
        {
            return CurrentHighlightedTileWithObject;
        }

        /// <summary>
        /// Buildings that are not movable are ignored. The structure details view is set up only
        /// when it is not already showing, so an open panel keeps its content.
        /// </summary>
        public void StartMovingBuildingMode(IPCMovableBuilding movableBuilding)
        {
            if (!movableBuilding.Building.IsMovable)
            {
                return;
            }

            BuildingToMove = movableBuilding;

            if (!UIController.StructureDetailsView4K.IsShown)
            {
                UIController.StructureDetailsView4K?.Setup(movableBuilding.Building);
            }
        }

        public void ChangeSpecialVisibility(PCStructureInstance structureInstance, bool active)
        {
            // Structures without a world view are skipped silently; the same lookup guards the
            // effect methods below.
            var worldView = WorldViewConstructor.GetViewForStructure(structureInstance);

            if (worldView)
            {
                worldView.ChangeSpecialVisibility(active);
            }
        }

        public void AddEffectToStructure(PCStructureInstance structureInstance, GameObject effect,
            bool scaleToBuilding = false)
        {
            var worldView = WorldViewConstructor.GetViewForStructure(structureInstance);

            if (worldView)
            {
                worldView.AddOneShotEffect(effect, true, scaleToBuilding);
            }
        }

        public void RemoveEffectFromStructure(PCStructureInstance structureInstance, GameObject effect)
        {
            var worldView = WorldViewConstructor.GetViewForStructure(structureInstance);

            if (worldView)
            {
                worldView.RemoveEffect(effect);
            }
        }

        /// <summary>
        /// When asked to select, the selection is set before the camera target, so both point at
        /// the structure's world view transform.
        /// </summary>
        public void FocusCameraOnStructure(PCStructureInstance structureInstance, bool selectStructure = false,
            bool lockInput = false, bool canBeOverwrite = true)
        {
            var worldView = WorldViewConstructor.GetViewForStructure(structureInstance);

            if (worldView)
            {
                if (selectStructure)
                {
                    SetSelectedTransform(worldView.transform);
                }
                Get_Main_RTS_Camera.SetTarget(worldView.transform, lockInput, canBeOverwrite);
            }
        }

        public void FocusCameraOnTransform(Transform transform, bool lockInput = false)
        {
            // Always passes false for canBeOverwrite, unlike the structure version, whose default
            // is true.
            Get_Main_RTS_Camera.SetTarget(transform, lockInput, false);
        }

        public void FocusCameraOnMovingBuildingInstance(PCMovingBuildingInstance movingBuildingInstance)
        {
            var transform = CapsuleSpawner.GetMovingBuildingCapsuleWorldTransform(movingBuildingInstance);
            if (transform)
            {
                Get_Main_RTS_Camera.SetTarget(transform);
            }
        }

        /// <summary>
        /// Focuses on the citizen's capsule if it has one. Otherwise it looks up the tile at the
        /// citizen's tile position and focuses on, and selects, the structure there. If that tile
        /// has no structure, nothing happens.
        /// </summary>
        public void FocusCameraOnCitizen(PCCitizen citizen)
        {
            var transform = CapsuleSpawner.GetCitizenCapsuleTransform(citizen);
            if (transform)
            {
                Get_Main_RTS_Camera.SetTarget(transform);
            }
            else
            {
                var tilePos = citizen.PositionManager.TilePosIndex;
                var foundTile = TerrainGridController.GetTile(tilePos.x, tilePos.y);
                if (foundTile.TryGetStructure(out var structure))
                {
                    FocusCameraOnStructure(structure, true);
                }
            }
        }

        /// <summary>
        /// Logs an error and leaves the camera unchanged when the cluster controller, its world
        /// view list or the camera is missing. Null entries in the list are skipped, and the first
        /// view whose Cluster matches is used.
        /// </summary>
        void FocusCameraOnSelectedCluster(PCCluster cluster, bool lockInput = false)
        {
            // Check for null references to prevent NullReferenceException
            if (ClusterController == null)
            {
                Debug.LogError("ClusterController is null! Camera target will not change.");
                return;
            }

            if (ClusterController.CurrentClustersWorldViewList == null)
            {
                Debug.LogError("CurrentClustersWorldViewList is null! Camera target will not change.");
                return;
            }

            // Validate camera reference
            if (Get_Main_RTS_Camera == null)
            {
                Debug.LogError("Could not get main RTS camera!");
                return;
            }

            // Use LINQ FirstOrDefault with null and component validation
            var foundCluster = ClusterController.CurrentClustersWorldViewList
                .FirstOrDefault(c => c != null && c.Cluster == cluster);

            // Final validation before setting camera target
            if (foundCluster)
            {
                Get_Main_RTS_Camera.SetTarget(foundCluster.transform, lockInput, false);
            }
        }

        public void FocusCameraOnExplorationPoint(PCLogisticExplorationPoint explorationPoint)
        {
            var transform = WorldViewController.GetExplorationPointTransform(explorationPoint);
            if (transform)
            {
                Get_Main_RTS_Camera.SetTarget(transform);
            }
        }

        /// <summary>
        /// A UI submit while constructing goes straight into ConstructBuilding.
        /// </summary>
        private void OnUISubmitDownToConstruct()
        {
            ConstructBuilding();
        }

        /// <summary>
        /// Passes false for cancelBuilding, so returning to the default view keeps any placement in
        /// progress. Each building or road view is told about the change, and sub-billboards are
        /// refreshed only when the view is shown.
        /// </summary>
        public void SetDefaultViewVisibilty(bool show)
        {
            OnViewFilterChanged(show, false);

            foreach (var viewStructure in WorldViewController.GetBuildingOrRoadStructureInstances())
            {
                viewStructure.OnDefaultViewVisibiltyChanged(show);
            }

            if (show)
            {
                foreach (var billboardLabel in PCBillboardLabel.AllBillboardLabels)
                {
                    billboardLabel.RefreshSubBillboards();
                }
            }
        }

        /// <summary>
        /// Showing the view clears any old priority styling, fills the list again from the world
        /// view controller, rescales each billboard and refreshes labels. Hiding it clears the
        /// styling and hides every sub-billboard label.
        /// </summary>
        public void SetBuildingPriorityViewVisibilty(bool show)
        {
            OnViewFilterChanged(show);

            if (show)
            {
                UnhighlightAllPriorityViewElements();
                BuildingPriorityViewElements.AddRange(WorldViewConstructor.WorldViewController
                    .GetBuildingTypeStructuresShownInPriorityView());
                foreach (var viewStructure in BuildingPriorityViewElements)
                {
                    //Little less visible but for better readability and to make sure that content won't be invisible.
                    viewStructure.Billboards.SetScale(BillboardDefaults.BuildingScale,
                        BillboardDefaults.BuildingPriorityContentScale);
                    viewStructure.RefreshRootBillboard(false);
                }

                foreach (var billboardLabel in PCBillboardLabel.AllBillboardLabels)
                {
                    billboardLabel.RefreshSubBillboards();
                }
            }
            else
            {
                UnhighlightAllPriorityViewElements();
                foreach (var billboardLabel in PCBillboardLabel.AllBillboardLabels)
                {
                    billboardLabel.HideSubBillboardLabel();
                }
            }
        }

        /// <summary>
        /// For each listed structure, null entries are skipped, the managing billboard is removed
        /// where billboards exist, and emission is switched off; the list is then emptied.
        /// </summary>
        void UnhighlightAllPriorityViewElements()
        {
            if (BuildingPriorityViewElements.Count > 0)
            {
                foreach (var viewStructure in BuildingPriorityViewElements)
                {
                    if (viewStructure == null)
                    {
                        continue;
                    }

                    if (viewStructure.HaveBillboards)
                    {
                        viewStructure.Billboards.RemoveManagingBillboard(null);
                    }

                    viewStructure.UpdateRenderersEmission(false, Color.black, -1);
                }

                BuildingPriorityViewElements.Clear();
            }
        }

        /// <summary>
        /// Does nothing unless the priority view is active. With a structure given, add puts it in
        /// once, and only if it is shown in the priority view; otherwise it is removed. With no
        /// structure, the whole list is rebuilt from the world view controller.
        /// </summary>
        public void RefreshBuildingPriorityViewElements(PCWorldViewStructure viewStructure = null, bool add = true)
        {
            if (!BuildingPriorityView.Value.IsActiveView())
            {
                return;
            }

            if (viewStructure)
            {
                if (add && viewStructure.IsBuildingShownInPriorityView())
                {
                    if (!BuildingPriorityViewElements.Contains(viewStructure))
                    {
                        BuildingPriorityViewElements.Add(viewStructure);
                    }
                }
                else if (!add)
                {
                    BuildingPriorityViewElements.Remove(viewStructure);
                }
            }
            else
            {
                //Clear list because it wasn't used for making call, so we just refresh whole view list.
                BuildingPriorityViewElements.Clear();
                BuildingPriorityViewElements.AddRange(WorldViewConstructor.WorldViewController
                    .GetBuildingTypeStructuresShownInPriorityView());
            }
        }

        /// <summary>
        /// These three filters need only the shared filter-change handling.
        /// </summary>
        public void SetNeedsFilterViewVisibilty(bool show)
        {
            OnViewFilterChanged(show);
        }

        public void SetDepositFilterViewVisibilty(bool show)
        {
            OnViewFilterChanged(show);
        }

        public void SetClusterFilterViewVisibilty(bool show)
        {
            OnViewFilterChanged(show);
        }

        /// <summary>
        /// Any change in a cluster's tile range marks the interaction pixels of every section for
        /// clearing.
        /// </summary>
        void OnTilesInClusterRangeChanged(PCCluster cluster)
        {
            MarkToClearInteractionPixelsForAllSections();
        }

        /// <summary>
        /// Starts at -1, a value no Unity frame count can equal.
        /// </summary>
        private int LastClearInteractionPixelsForAllSectionsAtFrame = -1;

        /// <summary>
        /// Showing a filter cancels an active deposit scavenge, deselects, cancels building unless
        /// told not to, and hides the view panels. The refresh marks for the heatmap, billboard
        /// clusters and billboard groups run on both show and hide.
        /// </summary>
        private void OnViewFilterChanged(bool show, bool cancelBuilding = true)
        {
            if (show)
            {
                if (DepositGroupSelectionController.IsActiveView)
                {
                    DepositGroupSelectionController.CancelScavenge();
                }
                
                DeselectCurrent();
                if (cancelBuilding)
                {
                    CancelBuilding();
                }

                if (UIController)
                {
                    UIController.HideViewPanels();
                }
            }

            PCHeatmapController.MarkToRefresh();
            PCBillboardsClusterManager.MarkToRefresh();
            PCUIBillboardsView.MarkToRefreshGroups();
        }

        /// <summary>
        /// -1 stands for no earlier rotation index, since the live index stays in the 0 to 3 range.
        /// </summary>
        private int PreviousObjectToBuildRotationIndex = -1;

        /// <summary>
        /// Steps through four rotation indices, wrapping from 3 back to 0, and only while building.
        /// Input directions and cluster colour availability are then marked for refresh.
        /// </summary>
        private void OnRotateBuildingButtonDown()
        {
            if (IsDuringBuilding())
            {
                ObjectToBuildRotationIndex++;
                if (ObjectToBuildRotationIndex >= 4)
                {
                    ObjectToBuildRotationIndex = 0;
                }

                //This means that we need to refresh everything because rotation may change input directions!
                MarkToClearInteractionPixelsForAllSections();
                MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
            }
        }

        /// <summary>
        /// Removes the same method groups that this class attaches to the input manager, the
        /// terrain grid controller and the tech tree state, so those sources no longer call into a
        /// destroyed component. It then releases the materials set, drops references to
        /// controllers, views and tiles, clears its own events, and empties its collections.
        /// </summary>
        private void OnDestroy()
        {
            // Unsubscribe from input manager events
            if (InputManager != null)
            {
                InputManager.UISubmitButtonDown -= SelectCurrentHighlightedViewBase;
                InputManager.UISubmitButtonDown -= HandleUISubmitButtonDown;
                InputManager.EventUICancelLongPress -= DeselectCurrentHighlightedViewBase;
                InputManager.RotateBuildingButtonDown -= OnRotateBuildingButtonDown;
            }

            // Unsubscribe from terrain grid controller events
            if (TerrainGridController)
            {
                TerrainGridController.EventBuildingMoveRequested -= StartMovingBuildingMode;
                TerrainGridController.EventStructureFocusRequested -= FocusCameraOnStructure;
                TerrainGridController.EventDeselectCurrentRequested -= DeselectCurrent;
                TerrainGridController.EventSpecialVisibilityActivate -= ChangeSpecialVisibility;
                TerrainGridController.EventStructureAddEffectRequested -= AddEffectToStructure;
                TerrainGridController.EventStructureRemoveEffectRequested -= RemoveEffectFromStructure;
                TerrainGridController.EventMovingBuildingInstanceFocusRequested -= FocusCameraOnMovingBuildingInstance;
                TerrainGridController.EventTransformFocusRequested -= FocusCameraOnTransform;
                TerrainGridController.EventSelectedClusterFocusRequested -= FocusCameraOnSelectedCluster;
                TerrainGridController.EventCitizenFocusRequested -= FocusCameraOnCitizen;
                TerrainGridController.EventExplorationPointFocusRequested -= FocusCameraOnExplorationPoint;
            }

            // Unsubscribe from technology tree events
            if (TechTreeManager)
            {
                // The tech tree state is read through GetState at teardown to detach the
                // perk-unlocked handler.
                TechTreeManager.GetState().EventPerkUnlocked -= RefreshSelectedDepositLockedByTechBillboard;
            }

            // Clean up material collections
            if (MaterialsForNewBuilds)
            {
                DestroyImmediate(MaterialsForNewBuilds);
            }

            // Clean up references to other controllers and helpers
            WorldObjectController = null;
            WorldViewController = null;

            TerrainGridFogOfWarController = null;
            TerrainGridRoadsDrawerController = null;

            WorldViewConstructor = null;

            CapsuleSpawner = null;

            DepositGroupSelectionController = null;
            PathLinesController = null;
            HeatmapController = null;
            ClusterController = null;
            ClusterDivideSelectionController = null;
            ExplorationPointsSelectionController = null;
            PathFinding = null;

            // Clean up UI references
            UIController = null;
            BuildingDetailsView = null;
            UpgradeBuildingWithRangeToVisualizeWithBaseInstance = null;

            // Clear event subscriptions
            EventCapsuleSelected = null;
            EventCapsuleDeselected = null;
            EventMovingBuildingInstanceSelected = null;
            EventPierTransportInstanceSelected = null;
            EventPierTransportInstanceDeselected = null;
            EventMovingBuildingInstanceDeselected = null;
            EventTransformDeselected = null;
            RoadDeconstructionModeCanceled = null;
            StructureSelectedEvent = null;
            EventRefreshStructureDetailsView = null;
            StructureDeselectedEvent = null;

            BackgroundClickAction = null;

            // Clear tile references
            SelectedTile = null;
            CurrentHighlightedTileWithObject = null;
            TargetTile = null;

            RoadDeconstructionStartTile = null;
            LastRoadDeconstructionTile = null;
            NearBestTileForObjectToBuild = null;
            LastStructureToBuildTile = null;
            LastTileErrorForWhichErrorMsgWasPresented = null;
            DoNotShowBuildErrorMessagesForThisTile = null;
            LastCheckedTile = null;
            StructureBuildingStartTile = null;
            PrevTileUnderCursor = null;

            // Clear collections
            ObjectToBuildList?.Clear();
            UnreachableTilesForCurrentPathFindWithTileGroundCheck?.Clear();
            PrefabToInstanceArchetype?.Clear();
            PrefabToInstancesPool?.Clear();

            DestroyImmediate(MaterialsForNewBuilds);
            MaterialsForNewBuilds = null;

            // Clear mode change event subscribers
            EventClusterFlagModeChanged = null;
            EventExplorationFlagModeChanged = null;

            // Clear UI elements
            BuildingPriorityViewElements?.Clear();
        }
    }
}
