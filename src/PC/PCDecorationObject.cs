/*
 * Places and drives a decoration object on the terrain grid, and answers the building-archetype
 * interfaces with fixed values. InstantiatePrefab creates a copy through the grid controller's
 * factory, registers it on the tile under its position and sets its scale. That copy's LateUpdate
 * tracks whether the selection controller highlights it and whether the RTS camera follows it,
 * calling OnStateChanged only when either flag flips. OnStateChanged maps the two flags to a mesh
 * tint and a render layer, with Selected taking precedence over Highlighted. When the collider
 * sits on a separate object, LateUpdate also keeps it halfway between the decoration and the
 * camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PC.Citizens;
using PC.TerrainGrid;
using PC.WorldView;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Zenject;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PC
{
    public class PCDecorationObject : SerializedMonoBehaviour, IVisibleDecoration, IBuildableArchetype, IVisibleArchetype
    {
        [Inject] private IGameManager GameManager;
        [Inject] private PCTerrainGridManager TerrainGridManager;
        /// <summary>
        /// Resolved on first access to Value.
        /// </summary>
        [Inject] private LazyInject<PCTerrainGridController> TerrainGridController;
        [Inject] private LazyInject<PCTerrainGridSelectionController> TerrainGridSelectionController;
        
        public Collider MyCollider;
        public SkinnedMeshRenderer SkinnedMeshRenderer;
        /// <summary>
        /// Created and initialized on the first SetMeshColor for a skinned mesh; stays null for
        /// sprite decorations.
        /// </summary>
        private PCChangeMeshColor ChangeMeshColor;
        public SpriteRenderer SpriteRenderer;
        /// <summary>
        /// Starts empty; this class only reads it.
        /// </summary>
        public List<PCTilesDefinitionsGroupInstance> TilesGroups { get; } = new List<PCTilesDefinitionsGroupInstance>();

        /// <summary>
        /// Added on each axis to the base scale; LateUpdate also uses it to size the detached
        /// collider.
        /// </summary>
        public float ScaleBonus;
        
        /// <summary>
        /// Runs on an existing object but builds from GetPrefab, not from this object; the copy is
        /// rotated 90 degrees per rotationIndex around Y and parented to the grid controller. Scale
        /// is the legacy rescaler plus scaleBonus on each axis, so a rescaler of 2 and a bonus of
        /// 0.5 give (2.5, 2.5, 2.5). PrefabUseLegacyWorldScale returns true, so the rescaler is
        /// always applied.
        /// </summary>
        public GameObject InstantiatePrefab(Vector3 visualPosition, int rotationIndex, float scaleBonus)
       {
            PCDecorationObject newStructure = PCTerrainGridController.Instance.GenericMonoFactory.Create(GetPrefab().GetComponent<PCDecorationObject>(), visualPosition, Quaternion.Euler(0, 90 * rotationIndex,0),PCTerrainGridController.Instance.transform);
            // Tile registration uses the spawn position and happens before the scale is set.
            newStructure.AssignToTile();
            newStructure.ScaleBonus = scaleBonus;
            float legacyModifierForOneTileWorlds = 1;
            if (PrefabUseLegacyWorldScale())
            {
                legacyModifierForOneTileWorlds = PCTerrainGridController.Instance.TerrainGridManager.LegacyWorldRescaler;
            }
            newStructure.transform.localScale = Vector3.one*legacyModifierForOneTileWorlds + Vector3.one * scaleBonus;
            
            return newStructure.gameObject;
       }
       
        public void AssignToTile()
        {
            // A position with no tile leaves the decoration unregistered.
            PCTerrainGridTile tile = PCTerrainGridController.Instance.GetTileAtPos(transform.position);
            if (tile != null)
            {
                tile.Content.VisibleDecoration = this;
            }
        }

        /// <summary>
        /// Each read of the property yields a fresh iterator; it waits one frame, then re-enables
        /// the collider unless the object was destroyed in between.
        /// </summary>
        private IEnumerator EnableBoxColliderCoroutine
        {
            get
            {
                yield return null;
                if (!gameObject.SafeIsUnityNull())
                {
                    MyCollider.enabled = true;
                }
            }
        }
        
        /// <summary>
        /// Turns the collider off and back on a frame later. StartCoroutine needs an active object,
        /// which is why activeInHierarchy is checked; an inactive object keeps its collider as it
        /// is.
        /// </summary>
        private void ReenableBoxCollider()
        {
            if (MyCollider && gameObject.activeInHierarchy)
            {
                MyCollider.enabled = false;
                StartCoroutine(EnableBoxColliderCoroutine);
            }
        }

        /// <summary>
        /// Last seen states, compared in each LateUpdate so OnStateChanged fires only on a change.
        /// </summary>
        private bool Highlighted;
        private bool Selected;
        
        private void LateUpdate()
        {
            // Checks the injected wrapper itself; the resolved controller is tested separately
            // below with SafeIsUnityNull.
            if (TerrainGridSelectionController == null)
            {
                return;
            }
            if (!GameManager.IsGameStarted())
            {
                return;
            }
            
            if (!TerrainGridSelectionController.Value.SafeIsUnityNull())
            {
                // Highlight requires the highlighted transform to be this exact transform; a child
                // transform does not count.
                if (TerrainGridSelectionController.Value.CurrentHighlightedTransform == transform)
                {
                    if (!Highlighted)
                    {
                        Highlighted = true;
                        OnStateChanged();
                    }
                }
                else
                {
                    if (Highlighted)
                    {
                        Highlighted = false;
                        OnStateChanged();
                    }
                }
            }
            
            if (!TerrainGridController.Value.SafeIsUnityNull())
            {
                RTS_Camera rTS_Camera = RTS_Camera.Instance;

                // Only a collider on its own object is moved; a collider on the decoration itself
                // stays in place.
                if (MyCollider && MyCollider.gameObject != gameObject)
                {
                    // The target is the midpoint between decoration and camera; the move and
                    // rescale run only when that point differs from the collider's position, so a
                    // still camera causes no transform writes.
                    if (!Vector3.Lerp(transform.position, rTS_Camera.transform.position, 0.5f).IsAlmostEqual(MyCollider.gameObject.transform.position))
                    {
                        MyCollider.gameObject.transform.position = Vector3.Lerp(transform.position, rTS_Camera.transform.position, 0.5f);
                        float legacyModifierForOneTileWorlds = 1;
                        if (PrefabUseLegacyWorldScale())
                        {
                            legacyModifierForOneTileWorlds = TerrainGridManager.LegacyWorldRescaler;
                        }
                        // Half the decoration's scale: a rescaler of 2 and a ScaleBonus of 0.5
                        // give 1.25 on each axis.
                        MyCollider.gameObject.transform.localScale = (Vector3.one*legacyModifierForOneTileWorlds + Vector3.one * ScaleBonus) * 0.5f;
                        // While time is stopped and billboard interaction is allowed, the collider
                        // is cycled off and on after each move.
                        if (Time.timeScale == 0 && TerrainGridSelectionController.Value.CanInteractWithBillboards)
                        {
                            ReenableBoxCollider();
                        }
                    }
                }
                
                if (rTS_Camera)
                {
                    // Selected means the RTS camera is following this transform.
                    if (rTS_Camera.targetFollow == transform)
                    {
                        if (!Selected)
                        {
                            Selected = true;
                            OnStateChanged();
                        }
                    }
                    else
                    {
                        if (Selected)
                        {
                            Selected = false;
                            OnStateChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the whole game object, not just this component.
        /// </summary>
        public void Dispose()
        {
            Destroy(gameObject);
        }
        
        private void OnStateChanged()
        {
            // Selected wins over Highlighted for the tint; either one enables the layer switch.
            bool outlineEnabled = Selected || Highlighted;
            
            if (Selected)
            {
                SetInteractionMeshColor(PCWorldViewController.EInteractionState.Selected);
            }
            else if (Highlighted)
            {
                SetInteractionMeshColor(PCWorldViewController.EInteractionState.Highlighted);
            }
            else
            {
                ResetMeshColor();
            }

            // The layer goes on the sprite renderer's object if there is one, else on the skinned
            // mesh's object, else on this object: 13 while either flag is set, 0 otherwise.
            if (outlineEnabled)
            {
                if (SpriteRenderer)
                {
                    SpriteRenderer.gameObject.layer = 13;
                }
                else if (SkinnedMeshRenderer)
                {
                    SkinnedMeshRenderer.gameObject.layer = 13;
                }
                else
                {
                    gameObject.gameObject.layer = 13;
                }
            }
            else
            {
                if (SpriteRenderer)
                {
                    SpriteRenderer.gameObject.layer = 0;
                }
                else if (SkinnedMeshRenderer)
                {
                    SkinnedMeshRenderer.gameObject.layer = 0;
                }
                else
                {
                    gameObject.gameObject.layer = 0;
                }
            }
        }
        
        public void SetInteractionMeshColor(PCWorldViewController.EInteractionState state)
        {
            // The tint comes from PCWorldViewController.GetNewColorForMesh for the state, with
            // white as the base color and this component's instance ID.
            SetMeshColor(PCWorldViewController.GetNewColorForMesh(state, Color.white, GetInstanceID()));
        }
        
        /// <summary>
        /// Packs the arguments into channels: red is colorIndex/256, green is
        /// outlineStyleIndex/256, blue is variant unscaled and alpha is intensity. For example,
        /// colorIndex 64 and outlineStyleIndex 128 give red 0.25 and green 0.5.
        /// </summary>
        public void SetMeshColor(int colorIndex, int outlineStyleIndex, int variant = 0, float intensity = 1)
        {
            Color newColor = new Color(colorIndex / 256f, outlineStyleIndex / 256f, variant, intensity);
            SetMeshColor(newColor);
        }
        
        /// <summary>
        /// A sprite renderer takes the color directly and ends the call. Otherwise a skinned mesh
        /// gets it through PCChangeMeshColor, set up from its shared mesh on first use and switched
        /// active. With neither renderer, nothing happens.
        /// </summary>
        public void SetMeshColor(Color newColor)
        {
            if (SpriteRenderer)
            {
                SpriteRenderer.color = newColor;
                return;
            }
            
            if (SkinnedMeshRenderer)
            {
                if (ChangeMeshColor == null)
                {
                    ChangeMeshColor = new PCChangeMeshColor();
                }
                if (!ChangeMeshColor.WasInitialized)
                {
                    ChangeMeshColor.Initialize(SkinnedMeshRenderer, SkinnedMeshRenderer.sharedMesh);
                }

                if (ChangeMeshColor != null)
                {
                    if (!ChangeMeshColor.Active)
                    {
                        ChangeMeshColor.Active = true;
                    }
                    ChangeMeshColor.SetColor(newColor);
                }
            }
        }

        /// <summary>
        /// Mirrors SetMeshColor: a sprite returns to white, and a skinned mesh helper is reset and
        /// deactivated only if it was active, so repeated calls change nothing more.
        /// </summary>
        public void ResetMeshColor()
        {
            if (SpriteRenderer)
            {
                SpriteRenderer.color = Color.white;
                return;
            }
            
            if (ChangeMeshColor != null && ChangeMeshColor.Active)
            {
                ChangeMeshColor.Reset();
                ChangeMeshColor.Active = false;
            }
        }

        public EVisibleObjectType GetVisibleObjectType()
        {
            return EVisibleObjectType.Decoration;
        }

        /// <summary>
        /// The footprint is fixed at one tile; GetWidth, GetLength and GetSize agree.
        /// </summary>
        public int GetWidth()
        {
            return 1;
        }

        public int GetLength()
        {
            return 1;
        }

        public Vector2Int GetSize()
        {
            return Vector2Int.one;
        }

        /// <summary>
        /// Asset ID and display name are both the Unity object name; name keys, descriptions and
        /// icon are empty or null.
        /// </summary>
        public string GetAssetID()
        {
            return name;
        }

        public string GetName()
        {
            return name;
        }

        public string GetNameKey()
        {
            return "";
        }

        public string GetDescription()
        {
            return "";
        }

        public string GetDescriptionKey()
        {
            return "";
        }

        public Sprite GetIcon()
        {
            return null;
        }

        /// <summary>
        /// Null when PCArchTestController.Instance is null; the prefab getters below forward here
        /// and ignore their arguments.
        /// </summary>
        public GameObject GetPrefab()
        {
            return PCArchTestController.Instance?.WatchmanPrefab;
        }

        public GameObject GetRandomPrefabVariant()
        {
            return GetPrefab();
        }
        
        public GameObject GetPrefabVariantByName(string variantName)
        {
            return GetPrefab();
        }

        public bool IsPrefabWithGivenNameAvailableForThisBuilding(string prefabName)
        {
            // Compares against the single prefab's name only.
            return GetPrefab().name == prefabName;
        }

        /// <summary>
        /// Always true, so InstantiatePrefab and LateUpdate always scale by LegacyWorldRescaler.
        /// </summary>
        public bool PrefabUseLegacyWorldScale()
        {
            return true;
        }

        public Color GetPrimitiveColor()
        {
            return Color.white;
        }

        public bool IsOnWaterSurface()
        {
            return false;
        }

        public bool HaveTilesGroups()
        {
            return TilesGroups.Count > 0;
        }

        public bool IsSingleTilesGroups()
        {
            return TilesGroups.Count == 1;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException on an empty list; HaveTilesGroups reports whether an
        /// element exists.
        /// </summary>
        public PCTilesDefinitionsGroupInstance GetFirstTilesGroup()
        {
            return TilesGroups[0];
        }

        public EStructureType GetStructureType()
        {
            return EStructureType.Storage;
        }

        /// <summary>
        /// Construction data is absent: resource sets, skill slots and the UI category are null,
        /// and point and slot counts are 0.
        /// </summary>
        public PCResourceSet GetConstructionMaterials()
        {
            return null;
        }
        public PCResourceSet GetDefaultDeconstructionProducts()
        {
            return null;
        }

        public PCResourceSet GetUpgradeProducts()
        {
            return null;
        }

        public int GetConstructingProductionPoints()
        {
            return 0;
        }

        public int GetPackingProductionPoints()
        {
            return 0;
        }

        public int GetUnpackingProductionPoints()
        {
            return 0;
        }

        public int GetConstructingWorkforceSlots()
        {
            return 0;
        }

        /// <summary>
        /// A new one-element list on each call; the element is null whenever GetPrefab returns
        /// null.
        /// </summary>
        public List<GameObject> GetAllAvailablePrefabs()
        {
            return new List<GameObject>() { GetPrefab() };
        }

        /// <summary>
        /// Always buildable; the construction command callbacks below do nothing.
        /// </summary>
        public bool CanBuildNow()
        {
            return true;
        }

        public void OnConstructionCommandCanceled(PCConstructionCommand command)
        {
        }

        public void OnConstructionCommandFinished(PCConstructionCommand command, bool isNewBuilding)
        {
        }

        public void OnBuildingConstructionCommandDisposed(PCConstructionCommand command)
        {
            
        }

        public Dictionary<PCCitizenSkill, int> GetConstructionSlotsBySkills()
        {
            return null;
        }

        public string GetBlueprintSoundName()
        {
            return string.Empty;
        }

        public PCBuildingUiCategoryAsset GetBuildingCategory()
        {
            return null;
        }
    }
}
