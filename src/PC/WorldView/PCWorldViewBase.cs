/*
 * Manages the visuals of one placed world object. It spawns prefab instances (ObjectData) and
 * particle or VFX effects (EffectsData) under its own transform, takes them from the controller's
 * per-prefab pools when it can, and hands them back on removal. The Mark methods only set flags
 * for billboard and details-panel refreshes. OnLateUpdate carries out those refreshes once per
 * frame and also eases mesh emission toward its target. Tint, layer and LOD changes are pushed
 * down to every ObjectData. Structure data such as construction progress, building modes, resource
 * deposits and needed services comes through GetAsStructureInstance, which yields null for views
 * that are not structure views. BaseInitialize must run before OnLateUpdate, because the billboard
 * set it creates is used there without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using VM;
using PC.Buildings;
using PC.Citizens;
using PC.TerrainGrid;
using PC.UI;
using UnityEngine.Serialization;
using UnityEngine.VFX;
using Zenject;
using Debug = UnityEngine.Debug;

namespace PC.WorldView
{
	public class PCWorldViewBase
		: SerializedMonoBehaviour
			, ISelectableVMScriptableObject
			, IVisibleObjectInstance
	{
		public Action<bool> SelectionChangedEvent;

		/// <summary>
		/// Center tile passed to BaseInitialize. Its Content drives SelectableVMScriptableObject,
		/// and its GroundNormalVector is used when AddObject aligns objects to the ground.
		/// OnDestroy clears it.
		/// </summary>
		[SerializeField]
		public PCTerrainGridTile TerrainGridTile { get; protected set; }
		[SerializeField]
		public Vector3 CenterPosition { get; private set; }
		[SerializeField]
		public int RotationIndex { get; private set; }
		[SerializeField]
		public Vector2Int SlotsSizeInWorld { get; private set; }
		/// <summary>
		/// Distance from this view's origin up to the top of the tallest enabled box collider, as
		/// computed by GetCurrentContentHeight. It is recomputed in Start, after each add or remove
		/// of objects, and in AddObject's early-return path when it is still zero.
		/// </summary>
		[SerializeField]
		public float ContentHeight { get; private set; }

		[Inject]
		public PCTerrainGridController TerrainGridController;
		[Inject]
		public PCWorldViewController WorldViewController;
		[Inject]
		public PCTerrainGridManager TerrainGridManager;
		[Inject]
		protected PCBuildingManager BuildingManager;
		[Inject]
		protected PCBuildingModesManager BuildingModesManager;
		[Inject]
		private PCBillboardDefaultsAsset billboardDefaults;

		/// <summary>
		/// Spawned visuals owned by this view. AddObject fills it from the pool or with new
		/// instances, and RemoveObject or RemoveAllObjects hands entries back. Tint, layer,
		/// emission and visibility changes all loop over this list.
		/// </summary>
		[SerializeField]
		public List<ObjectData> Objects = new List<ObjectData>();
		/// <summary>
		/// Live effects. AddEffect looks an entry up by prefab and reuses it instead of spawning a
		/// second one. Removal takes the entry out of this list and hands its instance to the
		/// controller or destroys it.
		/// </summary>
		[SerializeField]
		public List<EffectsData> Effects = new List<EffectsData>();
		/// <summary>
		/// Starts at -1, a value no Unity layer can have, so the first SetLayer call always goes
		/// through.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		public int CurrentLayerIndex = -1;
		/// <summary>
		/// Set through ParentViewBase by ObjectData.UpdateRenderersEmission, and cleared by
		/// LateUpdateObjects once no object still differs from its emission target. This lets idle
		/// views skip the per-object loop.
		/// </summary>
		[SerializeField]
		private bool SomeObjectIsDirty = false;
		public PCBillboards Billboards;
		/// <summary>
		/// The three DoRefresh flags are set by the Mark methods and consumed in OnLateUpdate, so
		/// several requests within one frame collapse into a single refresh.
		/// </summary>
		private bool DoRefreshBillboards = false;
		private bool DoRefreshRootBillboard = false;
		private bool DoRefreshDetailsViewPanel = false;
		/// <summary>
		/// Black stands for "no default tint": TryResetMeshColor re-applies any non-black value and
		/// otherwise resets the meshes.
		/// </summary>
		public Color DefaultMeshColor = Color.black;
		[SerializeField]
		public bool AlignObjectToGroundNormal = false;
		[SerializeField]
		public bool IsRoadConnector = false;
		/// <summary>
		/// OnDestroy invokes this with the view and then drops it. The invoke is skipped while the
		/// game is reloading or quitting.
		/// </summary>
		[SerializeField]
		public Action<PCWorldViewBase> OnDestroyCallbacks = null;
		[SerializeField]
		public Action CleanTerrainAction = null;
		[SerializeField]
		public List<PCTerrainGridTile> OccupiedTilesToCleanTerrain = null;
		/// <summary>
		/// Set in OnDestroy. If it is already true when OnDestroy runs, an error is logged first.
		/// </summary>
		[NonSerialized]
		public bool Destroyed = false;
		/// <summary>
		/// Last value passed to RefreshLayer. AutoRefreshLayer replays it.
		/// </summary>
		[NonSerialized]
		public bool IsActiveLayer = false;

		[Inject]
		private VMSerializableScriptableObject.VMGenericFactory GenericFactory;
		
		// use only for tests or special cases, or when i wanted to remove from console some things that were to spammy
		public const bool IsLogging = false;

		/// <summary>
		/// Gives selection the structure standing on the center tile. It yields null when there is
		/// no tile, the tile has no content, or the content is not a structure.
		/// </summary>
		public VMScriptableObject SelectableVMScriptableObject
		{
			get
			{
				var structureTile = TerrainGridTile?.Content;
				if ( structureTile == null || !structureTile.IsSomeStructure() )
				{
					return null;
				}
				return structureTile.GetStructure();
			}
		}

		public bool HaveBillboards => Billboards != null;

		/// <summary>
		/// Binds the view to the grid and places it. The world position becomes centerPosition, and
		/// the local yaw becomes 90 degrees per rotation step. It also creates the billboard set
		/// that OnLateUpdate and every billboard method depend on.
		/// </summary>
		public void BaseInitialize(PCTerrainGridController terrainGridController, Vector3 centerPosition, PCTerrainGridTile centerTile, int rotationIndex,Vector2Int slotsSizeInWorld, Transform root )
		{
			TerrainGridController = terrainGridController;
			TerrainGridManager = TerrainGridController.TerrainGridManager;
			TerrainGridTile = centerTile;

			CenterPosition = centerPosition;
			RotationIndex = rotationIndex;
			SlotsSizeInWorld = slotsSizeInWorld;

			gameObject.SetParent(root);
			gameObject.transform.position = centerPosition;
			// Rotation index 1 gives 90 degrees and index 3 gives 270 degrees about Y. Index 4
			// wraps back to the same pose as index 0.
			gameObject.transform.localRotation = Quaternion.Euler(0, 90 * RotationIndex, 0);

			Billboards = new PCBillboards();
			// Billboard scales come from the injected defaults asset, so injection has to happen
			// before this call.
			Billboards.Initialize(WorldViewController, transform, billboardDefaults.BuildingScale, billboardDefaults.BuildingContentScale);
		}

		public virtual void Select()
		{
		}

		/// <summary>
		/// Keeps RotationIndex and the transform's yaw in step. Setting the property alone would
		/// leave the model facing the old direction.
		/// </summary>
		protected virtual void UpdateRotationIndex(int newRotationIndex)
		{
			RotationIndex = newRotationIndex;
			gameObject.transform.localRotation = Quaternion.Euler(0, 90*RotationIndex, 0);
		}

		public virtual void Start()
		{
			// Takes the first height reading once the objects created before Start exist.
			ContentHeight = GetCurrentContentHeight();
		}

		/// <summary>
		/// The base versions of AutoRefresh, RefreshDetailsViewPanel, RefreshBillboards,
		/// RefreshRootBillboard and ExistContent only log an error (ExistContent also returns
		/// false). A view that reaches them through OnLateUpdate or a caller logs on every call.
		/// </summary>
		public virtual void AutoRefresh()
		{
			Debug.LogError("Implement me! " + this);
		}

		/// <summary>
		/// Defers the panel refresh to the next OnLateUpdate, so repeated marks in one frame cost a
		/// single refresh.
		/// </summary>
		public void MarkToRefreshDetailsViewPanel()
		{
			DoRefreshDetailsViewPanel = true;
		}

		public virtual void RefreshDetailsViewPanel()
		{
			Debug.LogError("Implement me! " + this);
		}

		/// <summary>
		/// Asks for a full billboard refresh in the next OnLateUpdate. A full refresh also clears
		/// any pending root-only request.
		/// </summary>
		public void MarkToRefreshBillboards()
		{
			DoRefreshBillboards = true;
		}

		/// <summary>
		/// Asks for a root-only billboard refresh. It is ignored in a frame where a full refresh
		/// already runs.
		/// </summary>
		public void MarkToRefreshRootBillboard()
		{
			DoRefreshRootBillboard = true;
		}

		public virtual void RefreshBillboards()
		{
			Debug.LogError("Implement me! " + this);
		}
		
		public virtual void RefreshRootBillboard(bool defaultViewIsActive)
		{
			Debug.LogError("Implement me! " + this);
		}

		public virtual bool ExistContent()
		{
			Debug.LogError("Implement me! " + this);
			return false;
		}

		public virtual void UpdateNameByContent()
		{
			// A view centered at (12.5, 0, 4) is named "View Base [12.5, 4]". Only the x and z
			// coordinates are used.
			gameObject.name = $"View Base [{CenterPosition.x}, {CenterPosition.z}]";
		}

		/// <summary>
		/// The base versions log an error and return false, so callers see a failed destroy unless
		/// a derived view overrides them.
		/// </summary>
		public virtual bool TryDestroyViewObject()
		{
			Debug.LogError("DestroyViewObject: No Override! - We shouldn't be here!");
			return false;
		}

		public virtual bool TryDestroyObject()
		{
			Debug.LogError("TryDestroyObject: No Override! - We shouldn't be here!");
			return false;
		}

		/// <summary>
		/// Called when the view is attached to a structure. It shows or hides the needed-service
		/// billboard, turns on emergency-shift visuals if a shift is running, and then listens for
		/// services entering or leaving range.
		/// </summary>
		public void NotifyViewWasRegisteredToStructure(PCStructureInstance structureInstance)
		{
			RefreshNeededServiceBillboard(false);
			RefreshEmergencyShift(structureInstance);
			
			if (structureInstance.FunctionsInfluencesCache == null)
			{
				return;
			}
			
			// These subscriptions are only undone by NotifyViewWasUnregisteredFromStructures.
			// Registering twice without unregistering would attach the handlers twice.
			structureInstance.FunctionsInfluencesCache.OnRegisteredServiceEvent += OnRegisteredService;
			structureInstance.FunctionsInfluencesCache.OnUnregisteredServiceEvent += OnUnregisteredService;
		}

		/// <summary>
		/// Force-hides the needed-service billboard instead of checking range, because the view is
		/// leaving the structure. It also drops billboards for services that this structure's
		/// building provides.
		/// </summary>
		public void NotifyViewWasUnregisteredFromStructures(PCStructureInstance structureInstance)
		{
			RefreshNeededServiceBillboard(true);
			Billboards.RemoveAnyServiceBillboardProvidedByBuilding(structureInstance.GetBuildableArchetype() as PCBuilding);
			
			if (structureInstance.FunctionsInfluencesCache == null)
			{
				return;
			}
			
			structureInstance.FunctionsInfluencesCache.OnRegisteredServiceEvent -= OnRegisteredService;
			structureInstance.FunctionsInfluencesCache.OnUnregisteredServiceEvent -= OnUnregisteredService;
		}

		/// <summary>
		/// Order matters. Emission easing runs first, then the details panel, then billboards, so
		/// billboard refreshes see any panel state updated in the same frame.
		/// </summary>
		public virtual void OnLateUpdate()
		{
			LateUpdateObjects();
			LateUpdateDetailsViewPanel();
			LateUpdateBillboards();
		}
		
		/// <summary>
		/// Does nothing unless some object has asked for an emission change since the last settled
		/// frame.
		/// </summary>
		private void LateUpdateObjects()
		{
			if(SomeObjectIsDirty)
			{
				// Goes in reverse order. Each object eases its emission and clears its own
				// dirty flag once the target is reached.
				for (int i = Objects.Count-1; i >= 0; i--)
				{
					Objects[i].OnLateUpdate();
				}
			    
			    // The flag stays set while any object still differs from its target, so easing
			    // continues over several frames until every object settles.
			    SomeObjectIsDirty = Objects.Exists(o => o.ShouldUpdateEmissionInRenderers());
			}
		}

		private void LateUpdateDetailsViewPanel()
		{
			// The flag is cleared before RefreshDetailsViewPanel runs. A refresh that marks the
			// panel again is therefore carried into the next frame instead of being lost.
			if (DoRefreshDetailsViewPanel)
			{
				DoRefreshDetailsViewPanel = false;
				RefreshDetailsViewPanel();
			}
		}

		/// <summary>
		/// Overridable, so derived views can force or suppress the full billboard refresh beyond
		/// the plain flag.
		/// </summary>
		protected virtual bool ShouldRefreshBillboards()
		{
			return DoRefreshBillboards;
		}
		
		private void LateUpdateBillboards()
		{
			// A full refresh also covers the root billboard, which is why it clears both flags.
			// The root-only path runs only when no full refresh happened this frame.
			if (ShouldRefreshBillboards())
			{
				RefreshBillboards();
				DoRefreshBillboards = false;
				DoRefreshRootBillboard = false;
			}
			else if (DoRefreshRootBillboard)
			{
				// The root billboard is refreshed with the default view's current active state as
				// its argument.
				RefreshRootBillboard(WorldViewController.DefaultView.Value.IsActiveView());
				DoRefreshRootBillboard = false;
			}

			// Runs on every call whatever the flags say, so per-frame billboard work continues
			// even when nothing was marked.
			Billboards.OnLateUpdate();
		}

		public virtual void OnDestroy()
		{
			// During a reload or quit, objects and effects are not handed back to pools and
			// callbacks are not raised. Only the references below are cleared.
			if (!PCGameController.gameReloadingOrQuitting)
			{
				RemoveAllObjects();
			    // Passing true also removes effects that were registered as manual-remove only, so
			    // nothing stays parented to a dying view.
			    RemoveAllEffects(true);

				if(Destroyed)
				{
					Debug.LogError("Non conventional destroyed was used");
				}

				Destroyed = true;
				OnDestroyCallbacks?.Invoke(this);
			}

			// These references are cleared on every path, including reload or quit, so the
			// destroyed view does not keep callbacks, tiles or cleanup actions alive.
			OnDestroyCallbacks = null;
			CleanTerrainAction = null;
			OccupiedTilesToCleanTerrain = null;
			TerrainGridTile = null;
		}

		/// <summary>
		/// Replaces every material slot on each renderer of the first object spawned from this
		/// prefab with the same material. The slot count is kept. Nothing happens if no object uses
		/// the prefab.
		/// </summary>
		public void SwitchMaterials(GameObject prefab, Material material)
		{
			ObjectData objectData = Objects.Find(a => a.ObjectPrefab.Equals(prefab));
			
			if(objectData != null)
			{
				foreach (var mR in objectData.MeshRenderers)
				{
					if (mR)
					{
						// A new array is built because sharedMaterials must be assigned as a whole
						// for the change to reach the renderer.
						var materials = new Material[mR.sharedMaterials.Length];

						for (int i = 0; i < materials.Length; i++)
						{
							materials[i] = material;
						}
						// we must be shared material, better for drawing and we usually doesn't use that (usually only setColor method)
						mR.sharedMaterials = materials;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns whether an object for this prefab already exists. AddObject uses that to recolor
		/// instead of spawning a duplicate.
		/// </summary>
		public bool SetColorToObject(GameObject prefab, Color primitiveColor)
		{
			ObjectData objectData = Objects.Find(a => a.ObjectPrefab.Equals(prefab));
			
			if(objectData != null)
			{
				objectData.SetDefaultColor(primitiveColor);
				return true;
			}

			return false;
		}

		public void SetLayerToObject(GameObject prefab, int layer)
		{
			ObjectData objectData = Objects.Find(a => a.ObjectPrefab.Equals(prefab));
			
			if(objectData != null)
			{
				objectData.SetLayer(layer);
			}
		}

		public virtual void SetLayer(int layer)
		{
			// Skips redundant work when the layer is unchanged. Otherwise it records the layer and
			// pushes it to each object's opaque renderers.
			if (CurrentLayerIndex == layer)
			{
				return;
			}

			CurrentLayerIndex = layer;
			
			foreach (var data in Objects)
			{
				data.SetLayer(layer);
			}
		}

		public virtual void AutoRefreshLayer()
		{
			RefreshLayer(IsActiveLayer);
		}

		public virtual void RefreshLayer(bool active)
		{
			// Only records the state here. Derived views that override this can act on it, and
			// AutoRefreshLayer replays the stored value.
			IsActiveLayer = active;
		}

		public virtual void SetInteractionMeshColor(PCWorldViewController.EInteractionState state)
		{
			// The color comes from the interaction state, the current default tint and this
			// instance's id. It is applied without becoming the default, so TryResetMeshColor can
			// restore the previous look.
			SetMeshColor(PCWorldViewController.GetNewColorForMesh(state, DefaultMeshColor, GetInstanceID()), false);
		}

		public virtual void SetMeshColor(int colorIndex, int outlineStyleIndex, int variant = 0, float intensity = 1f, bool asDefault = false)
		{
			// Packs the indices into color channels: r = colorIndex/256, g =
			// outlineStyleIndex/256, b = variant, a = intensity. For example, colorIndex 64 and
			// outlineStyleIndex 128 give r = 0.25 and g = 0.5.
			var newColor = new Color(colorIndex / 256f, outlineStyleIndex / 256f, variant, intensity);
			SetMeshColor(newColor, asDefault);
		}

		/// <summary>
		/// Pushes the color to every object. With asDefault it is also stored as the default that
		/// TryResetMeshColor falls back to.
		/// </summary>
		public virtual void SetMeshColor(Color newColor, bool asDefault = false)
		{
			foreach (var tile in Objects)
			{
				tile.SetMeshColor(newColor);
			}

			if (asDefault)
			{
				SetDefaultMeshColor(newColor);
			}
		}

		public virtual void SetDefaultMeshColor(Color newColor)
		{
			DefaultMeshColor = newColor;
		}
		
		public virtual void ResetDefaultMeshColor(bool andCurrentColorToo = true)
		{
			// Black clears the default tint. With andCurrentColorToo the meshes are then reset as
			// well, through TryResetMeshColor, which now resets them because the default is black.
			DefaultMeshColor = Color.black;
			if (andCurrentColorToo)
			{
				TryResetMeshColor();
			}
		}

		public virtual void TryResetMeshColor()
		{
			// A non-black default is re-applied. Otherwise each object goes back to its untinted
			// state.
			if (DefaultMeshColor != Color.black)
			{
				SetMeshColor(DefaultMeshColor);
			}
			else
			{
				ResetMeshColor();
			}
		}
		
		public virtual void ResetMeshColor()
		{
			foreach (var tile in Objects)
			{
				tile.ResetMeshColor();
			}
		}

		/// <summary>
		/// Builds an ObjectData around a new instance of the prefab, or around existingObject if
		/// one is given. It positions the instance unless it came straight from a save-loaded
		/// editor object, and caches its renderers, controllers, colliders and LOD groups.
		/// AddObject calls this when the pool has nothing for the prefab.
		/// </summary>
		public static ObjectData CreateObjectData(IGameManager gameManager, PCTerrainGridManager terrainGridManager, GameObject prefab, Vector3 structureCenterPosition, Vector3 localPosition, Quaternion localRotation, Vector3 localScale,
			Transform defaultParentRoot, Transform newParent, int width, int length, bool prefabUseLegacyWorldScale, GameObject existingObject = null)
		{
			var objectData = new ObjectData();
			objectData.TerrainGridManager = terrainGridManager;
			objectData.BuildingManager = terrainGridManager.BuildingManager;

			var visibleObjectPrefabProperties = prefab.GetComponent<PCVisibleObjectPrefabProperties>();
			// An object counts as primitive only when the prefab carries properties marked
			// primitive.
			objectData.IsPrimitive = !visibleObjectPrefabProperties.SafeIsUnityNull() && visibleObjectPrefabProperties.IsPrimitive;
			// Materials are overridden for primitives. Otherwise they are overridden only when the
			// prefab is not flagged NotEditable and either lacks the properties component or is
			// not marked as a textured prefab.
			objectData.ShouldOverrideMaterial = objectData.IsPrimitive || (!((int)prefab.hideFlags).HasFlag((int)HideFlags.NotEditable) && (visibleObjectPrefabProperties.SafeIsUnityNull() || !visibleObjectPrefabProperties.IsTexturedPrefab));
			
			objectData.DefaultParentRoot = defaultParentRoot;
			objectData.ObjectPrefab = prefab;
			objectData.LocalPosition = localPosition;
			objectData.StructureCenterPosition = structureCenterPosition;
			// With the legacy-scale flag, the prefab's own scale is multiplied by the grid's
			// rescaler. For example, scale (1, 1, 1) and rescaler 2 give (2, 2, 2).
			objectData.DefaultLocalScale = prefab.transform.localScale * (prefabUseLegacyWorldScale ? terrainGridManager.LegacyWorldRescaler : 1);
			
			if (existingObject != null)
			{
				// Reused editor objects keep their saved transform only while the game is loading
				// from a save. FreshFromEditor gates the transform block below and is reset at the
				// end.
				objectData.FreshFromEditor = gameManager.IsGameLoadingFromSave();
				
				objectData.VisualObject = existingObject;
				objectData.VisualObject.name = "FromEditor " + objectData.VisualObject.name;
			}
			else
			{
				objectData.VisualObject = Instantiate(prefab);
				objectData.VisualObject.name = "InGame " + objectData.VisualObject.name;
			}
			
			objectData.PhaseVisibilityController = objectData.VisualObject.GetComponent<PCWorldViewPhaseVisibilityController>();
			if (objectData.PhaseVisibilityController != null)
			{
				// Applies the current schedule phase straight away, so a freshly spawned object
				// does not show the wrong phase until the next phase change.
				objectData.PhaseVisibilityController.RefreshVisibility(terrainGridManager.BuildingManager.CitizenManager.ScheduleManager.Phase);
			}
			
			// The visible-object components are initialised once here. AddObject later binds them
			// to a view base.
			objectData.VisibleObjectComponents = objectData.VisualObject.GetComponents<IVisibleObjectComponentFromPrefabInstance>();
			if (objectData.VisibleObjectComponents != null)
			{
				foreach (var visibleObjectComponentInstance in objectData.VisibleObjectComponents)
				{
					visibleObjectComponentInstance.Initialize();
				}
			}
			
			objectData.PrefabModificator = objectData.VisualObject.GetComponent<PrefabModificatorComponent>();
			objectData.BridgeVisualController = objectData.VisualObject.GetComponent<PCWorldViewBridgeVisualController>();
			objectData.VisualObjectModificator = objectData.VisualObject.GetComponent<VisualObjectsModificatorComponent>();
			// Platform prefabs keep their box collider as the only collider. All other prefabs get
			// mesh colliders instead.
			var isPlatform = objectData.PrefabModificator && objectData.PrefabModificator.IsPlatformPrefab;

			if (objectData.VisualObject.transform.parent != newParent)
			{
				// The world transform is kept during reparenting. The local values set just below
				// then place the object relative to the new parent.
				objectData.VisualObject.transform.SetParent(newParent, true);
			}
			if (!objectData.FreshFromEditor)
			{
				// creating vm visual
				objectData.VisualObject.transform.localPosition = localPosition;
				objectData.VisualObject.transform.localRotation = localRotation;
				var targetScale = objectData.DefaultLocalScale;
				// A zero localScale means "no override" and keeps the prefab's default scale.
				// Whichever scale wins becomes DefaultLocalScale.
				if (!localScale.IsAlmostEqual(Vector3.zero))
				{
					targetScale = localScale;
				}
				objectData.VisualObject.transform.localScale = objectData.DefaultLocalScale = targetScale;
				
				// for now we just remove all if it was created by prefab (sizeless)
				if (objectData.VisualObjectModificator)
				{
					objectData.VisualObjectModificator.RemoveAllWithTargetTransform(objectData.VisualObject.transform);
					objectData.VisualObjectModificator.DestroyIfIsEmpty();
				}
			}

			// Activated before the renderer scan, although inactive children are included anyway
			// through the true flag.
			objectData.VisualObject.TrySetActive(true);

			// Renderers on the Chunk layer or any higher layer index are left out. The resulting
			// list is what tinting, emission and material overrides work on.
			objectData.MeshRenderers = objectData.VisualObject.GetComponentsInChildren<MeshRenderer>(true).Where(mr => mr.gameObject.layer < (int)EPCGameLayer.Chunk).ToList();
			// Snapshot of each renderer's original shared materials. UpdateRenderersEmission hands
			// these back when emission is switched off.
			objectData.SharedMaterials = objectData.MeshRenderers.ToDictionary(mr => mr, mr => mr.sharedMaterials);
			// filtering out the meshes that we don't need to get LODGoup in ForceLOD method below
			objectData.OpaqueMeshRendererObjects = objectData.MeshRenderers
				.Where(mr => !PCTerrainGridSelectionManager.IsTransparentMeshRenderer(mr))
				.Select(mr => mr.gameObject)
				.ToList();

			// WorldViewBuildingsHasAnyMode lets UpdateBuildingMode skip objects whose buildings
			// have no modes. The scan stops at the first building with one.
			objectData.WorldViewBuildings = objectData.VisualObject.GetComponentsInChildren<PCWorldViewBuilding>(true);
			objectData.WorldViewBuildingsHasAnyMode = false;
			if (objectData.WorldViewBuildings != null)
			{
				foreach (var building in objectData.WorldViewBuildings)
				{
					if (building.ModesCount > 0)
					{
						objectData.WorldViewBuildingsHasAnyMode = true;
						break;
					}
				}
			}
			objectData.WorldViewResourceVisualControllers = objectData.VisualObject.GetComponentsInChildren<PCWorldViewResourceVisualController>();

			objectData.WorldViewProgressVisualController = objectData.VisualObject.GetComponentsInChildren<PCWorldViewProgressVisualController>();
			
			objectData.WorldViewSpecialVisibilityController = objectData.VisualObject.GetComponentsInChildren<PCWorldViewSpecialVisibilityController>();

			objectData.WorldViewDerelictVisualControllers = objectData.VisualObject.GetComponentsInChildren<PCWorldViewDerelictVisualController>();

			objectData.Width = width;
			objectData.Length = length;

			objectData.BoxCollider = objectData.VisualObject.GetComponent<BoxCollider>();
			// A disabled box collider is treated as missing. Missing box colliders are flagged
			// through WasAutoCreatedBoxCollider.
			if (objectData.BoxCollider && !objectData.BoxCollider.enabled)
			{
				objectData.BoxCollider = null;
			}
			if (!objectData.BoxCollider)
			{
				objectData.WasAutoCreatedBoxCollider = true;
			}

			objectData.Colliders = new List<Collider>();

			var allowAddingMeshColliders = true;
			if (objectData.BoxCollider)
			{
				// For non-platform prefabs the box collider is disabled and mesh colliders are
				// added per renderer. GetCurrentContentHeight only counts enabled boxes.
				if (isPlatform == false)
				{
					objectData.BoxCollider.enabled = false;
				}
				else
				{
					objectData.Colliders.Add(objectData.BoxCollider);
					allowAddingMeshColliders = false;
				}
			}
			if (allowAddingMeshColliders)
			{
				foreach (var renderer in objectData.MeshRenderers)
				{
					// A renderer yields a collider only when TryCreateMeshColliderForRenderer
					// returns one. Renderers without one are simply not selectable through a
					// collider.
					var collider = PCTerrainGridSelectionManager.TryCreateMeshColliderForRenderer(renderer);
					if (collider)
					{
						objectData.Colliders.Add(collider);
					}
				}
			}

			if (objectData.BoxCollider)
			{
				// The box's center and size are kept as defaults for FixBoxCollider. Without a
				// box, a unit box at the origin serves as the default.
				objectData.BoxCollider.transform.tag = "target";
				objectData.DefaultColliderCenter = objectData.BoxCollider.center;
				objectData.DefaultColliderSize = objectData.BoxCollider.size;
			}
			else
			{
				objectData.DefaultColliderCenter = Vector3.zero;
				objectData.DefaultColliderSize = Vector3.one;
			}
			
			PCTerrainGridSelectionManager.TryCreateRigidBodyForObject(objectData.VisualObject);

			// The LOD group is added first so the lookup below finds it. SetLayer and tinting rely
			// on this array to force or release LODs.
			LODGroupRuntimeController.AddLODGroupIfNotExist(objectData.VisualObject);
			// get LODGroup after we created it
			objectData.LODGroupRuntimeControllers = objectData.VisualObject.GetComponentsInChildren<LODGroup>(true);
			
			objectData.ConstructionsCount = 0;

			// Cleared so the flag only affects the transform handling above and does not leak into
			// later reuse.
			objectData.FreshFromEditor = false;
			
			return objectData;
		}
		
		/// <summary>
		/// Adds one visual for the prefab and returns it. It returns null when the prefab is
		/// missing or an object for this prefab already exists (that one is only recolored).
		/// Otherwise it takes a pooled instance, preferring one left at this same center, or
		/// creates a new one. It then scales it, fixes its collider, tints it and records it.
		/// </summary>
		public ObjectData AddObject(GameObject prefab, Vector3 localPosition, Quaternion localRotation, Vector3 localScale,
			Transform defaultParentRoot, int width, int length, Color primitiveColor, int scaleBonus, float visualScaleBonus, bool prefabUseLegacyWorldScale)
		{
			if(!prefab)
			{
				Debug.LogError(name + " AddObject: No prefab!");
				return null;
			}

			// Re-adding an existing prefab only recolors it. Content height is recomputed only if
			// it is still zero, and progress visuals are rebound.
			if(SetColorToObject(prefab, primitiveColor))
			{
				if (ContentHeight == 0f)
				{
					ContentHeight = GetCurrentContentHeight();
				}

				RebindProgressVisualization();

				return null;
			}

			ObjectData objectData = null;
			var fromEditor = false;
			List<ObjectData> worldViewObjectDataListPool = null;
			
			// The pool is scanned from the end. It looks for an entry whose saved center matches
			// this view in x and z, and along the way remembers the highest-index inactive entry
			// as a fallback.
			if (WorldViewController && WorldViewController.PrefabToWorldViewObjectDataListPool.TryGetValue(prefab, out worldViewObjectDataListPool) && worldViewObjectDataListPool.Count > 0)
			{
				// for items from editor
				var lastInactiveItemIndex = worldViewObjectDataListPool.Count - 1;
				var foundLastInactiveItemIndex = false;
				// Example: a pool of three where entries 0 and 1 are inactive, entry 2 is active,
				// and none match this center. The scan notes index 1 as the fallback, and that
				// entry is taken below. With no inactive entries the fallback stays at the last
				// index.
				for (int i = worldViewObjectDataListPool.Count - 1; i >= 0; i--)
				{
					var data = worldViewObjectDataListPool[i];
					
					if (!foundLastInactiveItemIndex && !data.VisualObject.activeSelf)
					{
						lastInactiveItemIndex = i;
						foundLastInactiveItemIndex = true;
					}
					
					// Only x and z are compared, so an entry left at the same map spot is reused
					// even if the ground height differs.
					if (data.StructureCenterPosition.x.IsAlmostEqual(CenterPosition.x) &&
					    data.StructureCenterPosition.z.IsAlmostEqual(CenterPosition.z))
					{
						objectData = data;
						
						if (objectData.VisualObject.TryGetComponent(out PCDontDeactivateWhenReturningToPool dontDeactivateComponent))
						{
							dontDeactivateComponent.OnGetFromPool();
						}
						
						fromEditor = true;
						// A reused entry is removed from the pool and from the deactivation queue,
						// so the controller will not hide it after it has been handed out.
						worldViewObjectDataListPool.RemoveAt(i);
						WorldViewController.ObjectsToDeactivate.Remove(data.VisualObject);
						break;
					}
				}
				if (objectData == null)
				{
					// we did not found any from the same structure, so we pick the last from normal list
					
					objectData = worldViewObjectDataListPool[lastInactiveItemIndex];
					worldViewObjectDataListPool.RemoveAt(lastInactiveItemIndex);
					WorldViewController.ObjectsToDeactivate.Remove(objectData.VisualObject);
				}
			}

			// True only for freshly created data. It forces SetDefaultColor further down even when
			// the colors already compare equal.
			var fromEditorOrSave = false;
			if (objectData == null)
			{
				fromEditorOrSave = true;
				objectData = CreateObjectData(TerrainGridController.GameManager, TerrainGridManager, prefab, CenterPosition, localPosition, localRotation, localScale, defaultParentRoot, transform,
					width + scaleBonus, length + scaleBonus, prefabUseLegacyWorldScale);
				
				InitViewBuildings(objectData);
				InitResourceVisualization(objectData);
			}
			else
			{
				// Pooled data is re-activated and moved under this view, and its recorded center
				// is updated so later pool lookups match this view.
				objectData.VisualObject.TrySetActive(true);
				objectData.VisualObject.transform.SetParent(transform, true);
				objectData.StructureCenterPosition = CenterPosition;
				
				// we must copy transformation of existing objects
				if (objectData.FreshFromEditor || fromEditor)
				{
					objectData.LocalPosition = objectData.VisualObject.transform.localPosition;
					objectData.VisualObject.transform.localRotation = objectData.VisualObject.transform.localRotation;
					objectData.DefaultLocalScale = objectData.VisualObject.transform.localScale;
				}
				else
				{
					// creating vm visual
					objectData.LocalPosition = objectData.VisualObject.transform.localPosition = localPosition;
					objectData.VisualObject.transform.localRotation = localRotation;
					// A zero scale keeps the stored default scale, the same convention
					// CreateObjectData uses.
					if (localScale.IsAlmostEqual(Vector3.zero))
					{
						localScale = objectData.DefaultLocalScale;
					}
					objectData.DefaultLocalScale = objectData.VisualObject.transform.localScale = localScale;
				}
				
				InitViewBuildings(objectData);
				InitResourceVisualization(objectData);
			}
			
			// note: we need ... because one of the components sets entire controller, but entire controller is persistent (same for multiple things same structure)..
			// so entire controller must ignore record from prev usage, when it was unbinded,
			// even if entire controller boolean is set in a component not destroyed
			objectData.ReassignVisibleObjectComponentsToViewBase(this);
			
			// Road connectors and views without a tile keep their authored orientation.
			var needToAlignObjectToGroundNormal = AlignObjectToGroundNormal && TerrainGridTile != null && !IsRoadConnector;
			
			if (needToAlignObjectToGroundNormal)
			{
				// The tile normal is rotated by the view's inverse yaw so it is expressed in the
				// view's frame. The object's local yaw is then zeroed, which keeps only the tilt.
				objectData.VisualObject.transform.up = Quaternion.Euler(0, -transform.localRotation.eulerAngles.y, 0) * TerrainGridTile.GroundNormalVector;
				objectData.VisualObject.transform.localRotation = Quaternion.Euler(objectData.VisualObject.transform.localRotation.eulerAngles.x, 0, objectData.VisualObject.transform.localRotation.eulerAngles.z);
			}
				
			// Primitives are sized from the footprint. For width 3, length 2 and bonus 0.5, the
			// default branch gives (3.5, 1.5, 2.5). "Building" and "Ruins" prefabs use half the
			// smaller side as height: min(3.5, 2.5)/2 = 1.25, giving (3.4, 1.25, 2.4).
			if (objectData.IsPrimitive)
			{
				var visualScaleBonusWidth = width + visualScaleBonus;
				var visualScaleBonusHeight = length + visualScaleBonus;
				var HeightScale = Mathf.Max(1f, 1f + visualScaleBonus);
				if (prefab.name.Contains("Building") || prefab.name.Contains("Ruins"))
				{
					// The minimums of 0.9 and 0.5 keep very small footprints from producing a
					// model smaller than a tile.
					HeightScale = Mathf.Min(visualScaleBonusWidth, visualScaleBonusHeight) / 2f;
					// note: RoadIntersection (Building) was to small
					objectData.DefaultLocalScale = objectData.VisualObject.transform.localScale = new Vector3(Mathf.Max(visualScaleBonusWidth-0.1f, 0.9f), Mathf.Max(HeightScale, 0.5f), Mathf.Max(visualScaleBonusHeight-0.1f, 0.9f));
				}
				else
				{
					objectData.DefaultLocalScale = objectData.VisualObject.transform.localScale = new Vector3(visualScaleBonusWidth, HeightScale, visualScaleBonusHeight);
				}
			}
			else if (visualScaleBonus != 0)
			{
				// The bonus is spread over the larger side and added to each axis. With bonus 1,
				// width 2 and length 4, 0.25 is added, so scale (1, 1, 1) becomes (1.25, 1.25,
				// 1.25).
				var percentBonus = (float) visualScaleBonus / Mathf.Max(width, length);
				objectData.DefaultLocalScale = objectData.VisualObject.transform.localScale = new Vector3(objectData.DefaultLocalScale.x + percentBonus, objectData.DefaultLocalScale.y + percentBonus, objectData.DefaultLocalScale.z + percentBonus);
			}
			else
			{
				// Reapplies the stored default, so pooled objects lose any scale left over from
				// earlier use.
				objectData.VisualObject.transform.localScale = objectData.DefaultLocalScale;
			}
			
			if (objectData.VisualObjectModificator)
			{
				// Refreshed after scaling so the modificator works with the final transform.
				objectData.VisualObjectModificator.ForceRefresh();
			}

			// The collider is sized on the footprint including scaleBonus, not the visual bonus.
			objectData.FixBoxCollider(width + scaleBonus, length + scaleBonus);

			// SetDefaultColor returns early on equal colors. New data is forced through so its
			// materials get their override.
			if (fromEditorOrSave || objectData.DefaultColor != primitiveColor)
			{
				objectData.SetDefaultColor(primitiveColor);
			}
		
			Objects.Add(objectData);
		
			RebindProgressVisualization();
			
			// Resets every object's tint to black and makes black the default. For fresh data,
			// black is already the stored tint, so this mainly builds its color-change list.
			SetMeshColor(Color.black, true);

			ContentHeight = GetCurrentContentHeight();
			
			return objectData;
		}

		/// <summary>
		/// Prepares the building sub-visuals of a new or reused object. It sets their archetype,
		/// then their mode, then the per-building percent limits, and finally shows either
		/// construction progress or the finished state. It returns early when the object has no
		/// buildings.
		/// </summary>
		private void InitViewBuildings(ObjectData objectData)
		{
			var hasBuildingsArray = objectData.WorldViewBuildings != null && objectData.WorldViewBuildings.Length != 0;
			if (!hasBuildingsArray)
			{
				return;
			}
			
			// Records the frame of this setup; CreatedAtFrame is only written here.
			objectData.CreatedAtFrame = Time.frameCount;

			var structureInstance = GetAsStructureInstance();
			
			if (objectData.VisualObject && objectData.VisualObject.TryGetComponent(out PCVisibleObjectPrefabProperties structurePrefabProperties))
			{
				structurePrefabProperties.SetPreferredStructure(structureInstance);
			}

			// if processor progress is not visualized it also means that structure is buildable
			var constructionProgress = 0f;
			// -1 means "not under construction" and leads to ShowBuilded below. A construction
			// whose content is not a PCConstructionCommand keeps 0 and shows empty progress.
			if (structureInstance && structureInstance.IsConstructingCommand())
			{
				var constructionCommand = structureInstance.GetStructureContent() as PCConstructionCommand;
				if (constructionCommand != null)
				{
					constructionProgress = constructionCommand.GetProductionProgress();
				}
			}
			else
			{
				constructionProgress = -1f;
			}
			
			// step1 - init variants
			for (int i = 0; i < objectData.WorldViewBuildings.Length; i++)
			{
				var worldObjectBuilding = objectData.WorldViewBuildings[i];
				if (worldObjectBuilding)
				{
					worldObjectBuilding.SetAssetObject(structureInstance.GetBuildableArchetype() as VMScriptableObject);
				}
			}
			// step2 - init modes
			UpdateBuildingMode(objectData);
			// step3 - update specific
			var buildingInstance = structureInstance.BuildingInstance;
			// ConstructionPercentLimits runs in parallel with WorldViewBuildings by index. A
			// shorter limits array logs an error and leaves the extra buildings at their current
			// PercentLimit.
			for (int i = 0; i < objectData.WorldViewBuildings.Length; i++)
			{
				var worldObjectBuilding = objectData.WorldViewBuildings[i];
				if (worldObjectBuilding)
				{
					if (buildingInstance && buildingInstance.ConstructionPercentLimits != null)
					{
						if (i >= buildingInstance.ConstructionPercentLimits.Length)
						{
							Debug.LogError(buildingInstance + " has less ConstructionPercentLimits than WorldViewBuildings");
						}
						else
						{
							worldObjectBuilding.PercentLimit = buildingInstance.ConstructionPercentLimits[i];
						}
					}

					worldObjectBuilding.Init();
					// Example: a construction at 0.4 progress calls SetProgress(0.4). A finished
					// building (-1) calls ShowBuilded instead.
					if (constructionProgress >= 0)
					{
						worldObjectBuilding.SetProgress(constructionProgress, structureInstance.IsThisBuildingOverrideCommand);
					}
					else
					{
						worldObjectBuilding.ShowBuilded();
					}
				}
			}
		}

		/// <summary>
		/// Chooses the building mode from the structure's current content and applies its id to
		/// every building sub-visual. A null id is applied when nothing qualifies, such as when the
		/// view is not a structure.
		/// </summary>
		private void UpdateBuildingMode(ObjectData objectData)
		{
			if (!objectData.WorldViewBuildingsHasAnyMode)
			{
				// building have zero modes so no update is needed
				return;
			}
			
			var hasBuildingsArray = objectData.WorldViewBuildings != null && objectData.WorldViewBuildings.Length != 0;
			if (!hasBuildingsArray)
			{
				return;
			}

			PCBuildingModeInstance worldObjectBuildingModeInstance = null;
			
			var structureInstance = GetAsStructureInstance();
			if (structureInstance)
			{
				var structureContent = structureInstance.GetStructureContent();

				if (structureContent is PCConstructionCommand constructionCommand)
				{
					if (constructionCommand.GetBuildableArchetype() is PCBuilding building)
					{
						// For a pending construction, the first function whose related mode exists
						// and is unlocked decides the mode.
						var buildingFunction = building.Functions.FirstOrDefault(f => f.RelatedBuildingMode && !f.RelatedBuildingMode.IsLocked());
						if (buildingFunction && buildingFunction.RelatedBuildingMode)
						{
							worldObjectBuildingModeInstance = buildingFunction.RelatedBuildingMode;
						}
					}
				}
				else if (structureContent is PCDeconstructionCommand deconstructionCommand)
				{
					// For a demolition, the mode of the building being torn down is preferred. It
					// falls back to the archetype's first unlocked mode when the target is not a
					// building instance.
					if (deconstructionCommand.GetInstanceToDeconstruct() is PCBuildingInstance instanceToDeconstruct)
					{
						if (instanceToDeconstruct.ActiveFunction && instanceToDeconstruct.ActiveFunction.Function.RelatedBuildingMode)
						{
							worldObjectBuildingModeInstance = instanceToDeconstruct.ActiveFunction.Function.RelatedBuildingMode;
						}
					}
					// note: we need it
					else if (deconstructionCommand.GetBuildableArchetype() is PCBuilding building)
					{
						var buildingFunction = building.Functions.FirstOrDefault(f => f.RelatedBuildingMode && !f.RelatedBuildingMode.IsLocked());
						if (buildingFunction && buildingFunction.RelatedBuildingMode)
						{
							worldObjectBuildingModeInstance = buildingFunction.RelatedBuildingMode;
						}
					}
				}
				else if (structureContent is PCBuildingInstance replacingOrNewBuildingInstance)
				{
					// A placed or replacing building shows the mode of its active function, if
					// that function has one.
					if (replacingOrNewBuildingInstance.ActiveFunction && replacingOrNewBuildingInstance.ActiveFunction.Function.RelatedBuildingMode)
					{
						worldObjectBuildingModeInstance = replacingOrNewBuildingInstance.ActiveFunction.Function.RelatedBuildingMode;
					}
				}
			}

			var modeId = worldObjectBuildingModeInstance?.GetId();
			foreach (var worldObjectBuilding in objectData.WorldViewBuildings)
			{
				worldObjectBuilding.SetMode(modeId);
			}
		}

		protected void OnModeActivityChangedInBuilding(PCBuildingModeInstance modeInstance, PCBuildingInstance buildingInstance)
		{
			// note:if not ignored - it crashes lot of times
			if (buildingInstance.InitializingFunctions)
			{
				return;
			}
			
			foreach (var objectData in Objects)
			{
				UpdateBuildingMode(objectData);
			}
		}

		/// <summary>
		/// Shows how full a resource deposit is on each resource controller of the object. Each
		/// controller also triggers the regeneration-effect check with the same percent.
		/// </summary>
		private void InitResourceVisualization(ObjectData objectData)
		{
			var hasBuildingsArray = objectData.WorldViewResourceVisualControllers != null && objectData.WorldViewResourceVisualControllers.Length != 0;
			if (!hasBuildingsArray)
			{
				return;
			}
			
			var structureInstance = GetAsStructureInstance();
			if (structureInstance && structureInstance.HasResourceDepositInstance())
			{
				var percent = structureInstance.GetResourceDepositInstance().GetTotalResourcesPercent();
				foreach (var worldObjectResourceVisual in objectData.WorldViewResourceVisualControllers)
				{
					worldObjectResourceVisual.SetPercent(percent);
					HandleResourceRegenerationEffect(percent);
				}
			}
		}

		/// <summary>
		/// An empty deposit (percent about 0) shows the deposit's regeneration effect at the view
		/// origin. Any other percent removes all effects that are not manual-remove only, not just
		/// that one.
		/// </summary>
		protected void HandleResourceRegenerationEffect(float percentage)
		{
			var structureInstance = GetAsStructureInstance();
			if (structureInstance == null)
			{
				return;
			}

			var resourceDepositInstance = structureInstance.GetResourceDepositInstance();
			if (resourceDepositInstance == null)
			{
				return;
			}

			var regenerationEffect = resourceDepositInstance.ResourceDeposit.Asset.ResourceRegenerationEffect;
			if (regenerationEffect == null)
			{
				return;
			}
			
			if (Mathf.Approximately(percentage, 0f))
			{
				AddEffect(regenerationEffect, Vector3.zero, Color.black, false, false, false, false);
			}
			else
			{
				RemoveAllEffects();
			}
		}

		/// <summary>
		/// Hook run after objects are added. The base version does nothing.
		/// </summary>
		protected virtual void RebindProgressVisualization()
		{
			
		}
		
		/// <summary>
		/// The object goes back to the controller's pool when there is a controller. Otherwise its
		/// instance is destroyed. Either way, content height is recomputed without it.
		/// </summary>
		public void RemoveObject(ObjectData objData)
		{
			Objects.Remove(objData);

			if (WorldViewController)
			{
				WorldViewController.ReturnObjectToPool(objData, true);
			}
			else if(objData.VisualObject)
			{
				Destroy(objData.VisualObject);
			}

			ContentHeight = GetCurrentContentHeight();
		}
		
		public void RemoveAllObjects(GameObject withPrefab = null)
		{
			// A null prefab turns into a null list, which removes every object.
			RemoveAllObjects(withPrefab ? new List<GameObject> {withPrefab} : null);
		}

		public void RemoveAllObjects(List<GameObject> withPrefabs)
		{
			// Iterates backwards so that RemoveAt never shifts entries not yet visited.
			for (int i = Objects.Count-1; i >= 0; i--)
			{
				var data = Objects[i];
				
				// The double negation reads as "the object's prefab equals at least one prefab in
				// the list".
				if(withPrefabs == null || !withPrefabs.All(prefab => !data.ObjectPrefab.Equals(prefab)))
				{
					if (WorldViewController)
					{
						WorldViewController.ReturnObjectToPool(data, true);
					}
					else if (data.VisualObject)
					{
						Destroy(data.VisualObject);
					}
					
					Objects.RemoveAt(i);
				}
			}
			
			ContentHeight = GetCurrentContentHeight();

			// Detaches the mode-change handler from the modes manager's state. In C#, removing a
			// handler that was never added has no effect.
			BuildingModesManager.GetState().EventModeActivityChangedInBuilding -= OnModeActivityChangedInBuilding;
		}
		
		protected void RefreshEmergencyShift(PCStructureInstance structureInstance)
		{
			// This only switches the emergency visuals on, when the primary workforce has an
			// emergency shift active. Switching them off goes through SetEmergencyShiftVisibility.
			if (!structureInstance || !structureInstance.BuildingInstance || !structureInstance.BuildingInstance.GetPrimaryWorkforce() || !structureInstance.BuildingInstance.GetPrimaryWorkforce().IsEmergencyShiftActive)
			{
				return;
			}
			
			SetEmergencyShiftVisibility(true);
		}

		protected void SetEmergencyShiftVisibility(bool visibility)
		{
			// Only objects that carry a phase visibility controller take part.
			foreach (var objectData in Objects)
			{
				if (objectData.PhaseVisibilityController)
				{
					objectData.PhaseVisibilityController.SetEmergencyShiftVisibility(visibility);
				}
			}
		}

		public void SetRootBillboard(string text, Sprite icon, Color color, float overrideAlpha = 1f, bool activeRotator = false,
			string bottomText = "", bool showLabelWarningIcon = false, bool isWarningRootBillboard = false, EBillboardBackgroundStyle bgStyle = EBillboardBackgroundStyle.DefaultBgEnabled, ERootBillboardFillerStyle fillerStyle = ERootBillboardFillerStyle.NoFiller)
		{
			// With no icon, no text and no bottom text there is nothing to show, so the root
			// billboard is hidden instead.
			if (!CanSetRootBillboard(text, icon, bottomText))
			{
				HideRootBillboard();
				return;
			}
			
			ForceSetRootBillboard(text, icon, color, overrideAlpha, activeRotator, bottomText, showLabelWarningIcon, isWarningRootBillboard, bgStyle, fillerStyle);
		}

		public void ForceSetRootBillboard(string text, Sprite icon, Color color, float overrideAlpha = 1f, bool activeRotator = false,
			string bottomText = "", bool showLabelWarningIcon = false, bool isWarningRootBillboard = false, EBillboardBackgroundStyle bgStyle = EBillboardBackgroundStyle.DefaultBgEnabled, ERootBillboardFillerStyle fillerStyle = ERootBillboardFillerStyle.NoFiller)
		{
			// Hides the current root billboard first if it shows a different icon. The call below
			// then adds or refreshes the root entry, and its warning-icon flag is set on the
			// returned billboard.
			HideRootBillboardIfOtherIcon(icon);
			
			Billboards.AddOrRefreshBillboard(EBillboardType.Root, text, icon, color, overrideAlpha, false,
				isWarningRootBillboard, activeRotator, null, bottomText, false, bgStyle, fillerStyle).EnableWarningIcon = showLabelWarningIcon;
		}
		
		public bool CanSetRootBillboard(string text, Sprite icon, string bottomText)
		{
			// One non-empty element is enough. A root billboard with only bottom text is allowed.
			return icon != null || !string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(bottomText);
		}

		private void HideRootBillboardIfOtherIcon(Sprite icon)
		{
			Billboards.HideRootIfOtherIcon(icon);
		}

		public virtual void HideRootBillboard()
		{
			Billboards.HideRoot();
		}

		public virtual void HideAllBillboards()
		{
			Billboards.HideAll();
		}

		public PCStructureInstance GetAsStructureInstance()
		{
			// Only structure views have a structure. Every other view gets null, and callers check
			// for that.
			return (this as PCWorldViewStructure)?.Structure;
		}
		
		public PCStructureInstance GetAsStructureInstanceIfExist()
		{
			// Also requires the structure view to report that its structure instance exists.
			if (this is PCWorldViewStructure { ExistStructureInstance: true } worldViewTileStructure)
			{
				return worldViewTileStructure.Structure;
			}
			return null;
		}
		
		public PCResourceDepositInstance GetStructureDepositInstance(bool includeHiddenInFogOfWarStructures = false)
		{
			var structureInstance = GetAsStructureInstance();
			// A structure with visibility 0 counts as hidden and yields null unless hidden
			// structures are explicitly included.
			if (!structureInstance || (!includeHiddenInFogOfWarStructures && structureInstance.Visibility == 0))
			{
				return null;
			}
			
			return structureInstance.GetResourceDepositInstance();
		}
		
		protected string GetWorkforceLabel(PCCitizenWorkforce workforce)
		{
			if (workforce)
			{
				// Workers are treated as away only when the workforce has members but none of its
				// working citizens is in the workplace. That state greys the label.
				var notInWorkplaceCount = workforce.GetTotalWorkforceCount() > 0 &&
				                          workforce.WorkingCitizens.Count(w => w.IsInWorkplace()) <= 0;
				
				return GetWorkforceLabel(workforce.GetWorkingWorkforceCount(), workforce.GetWorkforceSlots(), workforce.IsWorkStopped, "", !notInWorkplaceCount);
			}
			return string.Empty;
		}

		protected string GetWorkforceLabel(int current, int total, bool stopped, string additionalPrefix = "", bool workersInWorkplace = true)
		{
			// Empty when there are no slots or work is stopped. With 0 working out of 3, the first
			// color tag, the citizen sprite and "0/3" are shown. With 2 out of 3 and workers away,
			// the second color tag is used. Otherwise there is no color tag.
			return (total > 0 && !stopped) ? (current <= 0 ? "<color=#FF564B>" : (workersInWorkplace ? "" : "<color=#ADADAD>")) + additionalPrefix + "<sprite name=\"IconCitizens\" tint=1> " +
			                                 current + "/" + total : string.Empty;
		}

		/// <summary>
		/// Takes the highest box-collider top among active objects and measures it from this view's
		/// world y. A top at y 12 with the view at y 2 gives 10. It returns 0 when no active object
		/// has an enabled box.
		/// </summary>
		public float GetCurrentContentHeight()
		{
			float height = 0;

			foreach (var data in Objects)
			{
				if (data is {VisualObject: {activeSelf: true}})
				{
					var boxCollider = data.BoxCollider;
					if (boxCollider && boxCollider.enabled)
					{
						var sourceBounds = BoxColliderToWorldSpaceBounds(boxCollider);
						var height_ = sourceBounds.max.y - transform.position.y;
						
						if (height_ > height)
						{
							height = height_;
						}
					}
				}
			}
		
			return height;
		}

		/// <summary>
		/// Reads only the first object. A missing box gives 0, and a disabled box falls back to the
		/// scan over all objects.
		/// </summary>
		public float GetTargetContentHeight()
		{
			if (Objects.Count <= 0)
			{
				return 0f;
			}

			var boxCollider = Objects[0].BoxCollider;
			if (!boxCollider)
			{
				return 0f;
			}

			if (boxCollider.enabled)
			{
				return BoxColliderToWorldSpaceBounds(boxCollider).max.y - transform.position.y;
			}

			return GetCurrentContentHeight();
		}

		/// <summary>
		/// Starts from the collider's world bounds. For resource-deposit structures, it recomputes
		/// the center from the collider's local center and multiplies the extents by the collider
		/// transform's local scale. For example, extents (1, 1, 1) with scale (2, 3, 2) become (2,
		/// 3, 2).
		/// </summary>
		public Bounds BoxColliderToWorldSpaceBounds(BoxCollider source)
		{
			var newBounds = source.bounds;

			var worldViewStructue = this as PCWorldViewStructure;
			if (worldViewStructue != null && worldViewStructue.Structure.IsResourceDepositBuilding())
			{
				var structureTransform = source.transform;
				var structureScale = structureTransform.localScale;
				
				newBounds.center = structureTransform.TransformPoint(source.center);
				var extents = newBounds.extents;
				newBounds.extents = new Vector3(extents.x*structureScale.x, extents.y*structureScale.y, extents.z*structureScale.z);
			}

			return newBounds;
		}

		public void ChangeSpecialVisibility(bool active)
		{
			// Objects without special-visibility controllers are skipped. Each controller is
			// switched on or off as a whole.
			foreach (var data in Objects)
			{
				if (!data.WorldViewSpecialVisibilityController.IsNullOrEmpty())
				{
					if (active)
					{
						foreach (var controller in data.WorldViewSpecialVisibilityController)
						{
							controller.Activate();
						}
					}
					else
					{
						foreach (var controller in data.WorldViewSpecialVisibilityController)
						{
							controller.Deactivate();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Plays an effect once, placed at a building's special-FX pivot when there is one. If the
		/// spawned effect has a timer component, its timeout finishes the effect through
		/// ManualFinishRequest.
		/// </summary>
		public void AddOneShotEffect(GameObject effectPrefab, bool onlyManualDestroy = true, bool scaleToBuilding = false)
		{
			var localPos = Vector3.zero;
			
			foreach (var data in Objects)
			{
				// Later qualifying buildings overwrite earlier ones, so the last active building
				// with special FX and a pivot decides the position.
				foreach (var building in data.WorldViewBuildings)
				{
					if (building && building.SpecialFX && building.gameObject.activeInHierarchy && building.SpecialFXPivot != null)
					{
						localPos = building.SpecialFXPivot.localPosition;
					}
				}
			}
			
			var effectsData = AddEffect(effectPrefab, localPos, Color.black, false, false, onlyManualDestroy, scaleToBuilding);
			if (effectsData == null)
			{
				return;
			}
			
			var autoDestroyComponent = effectsData.VisualObject.GetComponent<DestroyGameObjectAfterTime>();
			if (!autoDestroyComponent)
			{
				return;
			}

			// Removing before adding keeps a reused effect from getting the handler twice.
			autoDestroyComponent.EventTimeOut -= AutoDestroy;
			autoDestroyComponent.EventTimeOut += AutoDestroy;
			
			void AutoDestroy()
			{
				// The handler unsubscribes itself. ManualFinishRequest then removes the effect
				// only if AddEffect subscribed RemoveEffect, which happens when onlyManualDestroy
				// is true.
				autoDestroyComponent.EventTimeOut -= AutoDestroy;
				effectsData.ManualFinishRequest();
			}
		}
		
		/// <summary>
		/// Shows an effect for the prefab and returns its data. It reuses this view's existing
		/// entry, then a pooled one, and only then instantiates. It then places, scales, optionally
		/// recolors and plays the effect. A null prefab logs an error and returns null.
		/// </summary>
		public EffectsData AddEffect(GameObject effectPrefab, Vector3 localPos, Color newColor, bool fixPosToPrimitive = false, bool modifySystem = true, bool onlyManualRemove = false, bool scaleToBuilding = false)
		{
			if(!effectPrefab)
			{
				Debug.LogError("AddEffect: No effectPrefab! - We shouldn't be here!");
				return null;
			}
			
			float rescale = 1;

			if (Objects.Count > 0 && Objects[0].BoxCollider)
			{
				// Moving to the primitive's top and rescaling both need a first object with a box
				// collider. Without one, the given position and a scale factor of 1 are used.
				if(fixPosToPrimitive)
				{
					localPos.y = GetTargetContentHeight();
				}
				
				if(Objects[0].IsPrimitive)
				{
					// The factor is the first object's scale length per tile. A primitive scaled
					// (1, 1, 1) on a grid of 1 unit per tile gives about 1.73.
					rescale = Objects[0].VisualObject.transform.localScale.magnitude / TerrainGridController.UnitsPerTile;
				}
			}

			var effectsData = Effects.Find(a => a.ObjectPrefab == effectPrefab);
			var fromEditorOrSave = false;
			// Data already in Effects is flagged so it is not added to the list a second time at
			// the end.
			if (effectsData != null)
			{
				fromEditorOrSave = true;
			}
			else if (effectsData == null)
			{
				if(WorldViewController && WorldViewController.PrefabToWorldViewEffectsDataListPool.TryGetValue(effectPrefab, out var worldViewEffectsDataListPool) && worldViewEffectsDataListPool.Count > 0)
				{
					// The newest pooled entry is taken from the end of the pool.
					effectsData = worldViewEffectsDataListPool[worldViewEffectsDataListPool.Count - 1];

					worldViewEffectsDataListPool.RemoveAt(worldViewEffectsDataListPool.Count - 1);
				}
			}

			// init
			if (effectsData == null || !effectsData.VisualObject)
			{
				var effects = Instantiate(effectPrefab, CenterPosition + localPos, Quaternion.identity);
				effects.name = effectPrefab.name;

				effectsData = new EffectsData();
				effectsData.ObjectPrefab = effectPrefab;
				// modifySystem only takes effect on creation. Reused entries keep the flag they
				// were created with.
				effectsData.ModifySystem = modifySystem;
				effectsData.LocalPosition = localPos;
				effectsData.DefaultLocalScale = effects.transform.localScale;

				effectsData.VisualObject = effects;
				effectsData.VisualObject.TrySetActive(true);
				effectsData.VisualObject.SetParent(transform);

				effectsData.ParticleSystem = effects.GetComponentsInChildren<ParticleSystem>().FirstOrDefault();
				effectsData.VisualEffect = effects.GetComponentsInChildren<VisualEffect>().FirstOrDefault();
				effectsData.ParticleSystemRenderer = effects.GetComponentsInChildren<ParticleSystemRenderer>().FirstOrDefault();
				effectsData.OnlyManualRemove = onlyManualRemove;

				if (effectsData.ParticleSystem)
				{
					// The default color is the start color, replaced by the first color key of the
					// lifetime gradient when one exists. The loop breaks after one key.
					effectsData.DefaultColor = effectsData.ParticleSystem.main.startColor.color;
					
					var colorOverLifetime = effectsData.ParticleSystem.colorOverLifetime.color;
					for (int i = 0; i < colorOverLifetime.gradient.colorKeys.Length; i++)
					{
						effectsData.DefaultColor = colorOverLifetime.gradient.colorKeys[i].color;
						break;
					}
				}
				else
				{
					effectsData.DefaultColor = Color.white;
				}
			}
			// refresh of entire object -> for example changing adjacent roads etc
			else
			{
				effectsData.LocalPosition = localPos;

				effectsData.VisualObject.TrySetActive(true);
				effectsData.VisualObject.SetParent(transform);
				effectsData.VisualObject.transform.localRotation = Quaternion.identity;
				effectsData.VisualObject.transform.transform.localPosition = localPos;
			}

			//fix onlyManualRemove for refresh
			effectsData.EventManualFinishRequested -= RemoveEffect;
			// The handler is always detached first, so a refresh without manual removal drops an
			// earlier subscription.
			if (onlyManualRemove)
			{
				effectsData.EventManualFinishRequested += RemoveEffect;
			}

			if (scaleToBuilding)
			{
				var structureInstance = GetAsStructureInstance();
				// Scales to half the larger footprint side. A 4×2 structure gives 2 on every axis,
				// and a view without a structure gives 1.
				var scaleMax = structureInstance ? Mathf.Max(structureInstance.GetSize().x, structureInstance.GetSize().y) / 2f : 1f;
				effectsData.VisualObject.transform.localScale = new Vector3(scaleMax, scaleMax, scaleMax);
			}
			else
			{
				effectsData.VisualObject.transform.localScale = effectsData.DefaultLocalScale * rescale;
			}
			
			if (effectsData.ModifySystem)
			{
				// Black means "no override" and falls back to the effect's default color.
				if (newColor.Equals(Color.black))
				{
					newColor = effectsData.DefaultColor;
				}
				
				if (effectsData.ParticleSystem)
				{
					var em = effectsData.ParticleSystem.emission;
					// The emission rate is set to 10 per second. The lifetime gradient runs from
					// the new color to white while keeping the original alpha keys.
					em.rateOverTime = 10;
					var col = effectsData.ParticleSystem.colorOverLifetime;
					var grad = col.color.gradient;
					grad.SetKeys(new GradientColorKey[] { new GradientColorKey(newColor, 0.0f), new GradientColorKey(Color.white, 1.0f) }, grad.alphaKeys);
					col.color = grad;
				}

				if (effectsData.ParticleSystemRenderer)
				{
					// The renderer's material is tinted halfway between white and the new color.
					// Accessing Renderer.material gives this renderer its own material copy.
					effectsData.ParticleSystemRenderer.material.SetColor(ShaderPropertyIDs.BaseColor, Color.Lerp(Color.white, newColor, 0.5f));
					effectsData.ParticleSystemRenderer.material.SetColor(ShaderPropertyIDs.UnlitColor, Color.Lerp(Color.white, newColor, 0.5f));
				}
			}

			if (effectsData.ParticleSystem)
			{
				// A particle system takes precedence. The VFX graph is played only when the object
				// has no particle system.
				effectsData.ParticleSystem.Play();
			}
			else if (effectsData.VisualEffect)
			{
				effectsData.VisualEffect.Play();
			}

			if (!fromEditorOrSave)
			{
				Effects.Add(effectsData);
			}

			return effectsData;
		}
		
		/// <summary>
		/// Removes every entry for this prefab. It walks backwards because each removal shrinks the
		/// list.
		/// </summary>
		public void RemoveEffect(GameObject effectPrefab)
		{
			for (int i = Effects.Count-1; i >= 0; i--)
			{
				if (Effects[i].ObjectPrefab == effectPrefab)
				{
					RemoveEffect(Effects[i]);
				}
			}
		}
		
		/// <summary>
		/// Also serves as the EventManualFinishRequested handler. Data that is no longer in Effects
		/// gives index -1 and is ignored.
		/// </summary>
		private void RemoveEffect(EffectsData effectData)
		{
			RemoveEffect(effectData, Effects.LastIndexOf(effectData));
		}

		/// <summary>
		/// Detaches the effect from this view and removes it from Effects. Running particle or VFX
		/// effects are stopped and given time to fade before they return to the pool. Without a
		/// controller the instance is destroyed.
		/// </summary>
		private void RemoveEffect(EffectsData effectData, int index)
		{
			if (index < 0)
			{
				return;
			}
			
			// Unsubscribing here keeps a later ManualFinishRequest from reaching this view for an
			// effect it no longer owns.
			effectData.EventManualFinishRequested -= RemoveEffect;
			
			if (effectData.VisualObject)
			{
				if (WorldViewController)
				{
					// The effect is moved under the controller's container, or to the scene root,
					// so it survives this view being destroyed while it fades.
					effectData.VisualObject.SetParent(WorldViewController.EffectsContainer);
				}
				else
				{
					effectData.VisualObject.SetParent(null);
				}
				
				if(WorldViewController)
				{
					if (effectData.ParticleSystem || effectData.VisualEffect)
					{
						// Listed as waiting while it fades, and taken off that list in the delayed
						// callback before going back to the pool.
						WorldViewController.WorldViewEffectsWaitingToFinishList.Add(effectData);

						var timeForFinish = 0f;
						if (effectData.ParticleSystem)
						{
							effectData.ParticleSystem.Stop();
							// The wait is the start lifetime. For example, 2 seconds of lifetime
							// gives a return after 2.1 seconds. Lifetimes over 100 seconds, or
							// systems with at most one particle, return after 0.1 seconds.
							timeForFinish = effectData.ParticleSystem.main.startLifetime.Evaluate(1);
							// i was forcing it, reading it here, because infinite particles and that would force delay, having infinite system...that is no sense
							if (timeForFinish > 100 || effectData.ParticleSystem.main.maxParticles == 1)
							{
								timeForFinish = 0;
							}
						}
						else if (effectData.VisualEffect)
						{
							effectData.VisualEffect.Stop();
							
							// unfortunattly no ablity to read such time from visual effect, so fixed time
							timeForFinish = 5;
						}
					
						// The controller is checked again when the delay ends. If it is gone by
						// then, the instance is destroyed instead of pooled.
						LeanTween.delayedCall(0.1f + timeForFinish, () =>
						{
							if (effectData != null)
							{
								if (WorldViewController)
								{
									WorldViewController.WorldViewEffectsWaitingToFinishList.Remove(effectData);
									WorldViewController.ReturnEffectToPool(effectData);
								}
								else if(effectData.VisualObject)
								{
									Destroy(effectData.VisualObject);
								}
							}
						});
					}
					else
					{
						// Effects with neither a particle system nor a VFX graph go back to the
						// pool immediately.
						WorldViewController.ReturnEffectToPool(effectData);
					}
				}
				else
				{
					Destroy(effectData.VisualObject);
				}
			}
			
			// The entry is removed from Effects even when its instance is already gone.
			Effects.RemoveAt(index);
		}

		public void RemoveAllEffects(bool removeWithManual = false)
		{
			// Walks backwards because RemoveEffect removes entries at the index it is given.
			// Manual-remove-only effects are kept unless removeWithManual is true.
			for (int i = Effects.Count-1; i >= 0; i--)
			{
                var effectData = Effects[i];
			    
                if(!effectData.OnlyManualRemove || removeWithManual)
				{
					RemoveEffect(effectData, i);
				}
			}
		}

		public virtual void OnProductionCycleResumed(PCProductionCycle productionCycle)
		{
			MarkToRefreshBillboards();
		}

		public virtual void OnProductionCycleBreaked( PCProductionCycle productionCycle )
		{
			// A broken or finished cycle clears the cycle's effects, except manual-remove ones,
			// and asks for a billboard refresh.
			RemoveAllEffects(false);
			MarkToRefreshBillboards();
		}

		public virtual void OnProductionCycleFinished()
		{
			RemoveAllEffects(false);
			MarkToRefreshBillboards();
		}

		public virtual void OnWorkforceAdded(PCCitizenWorkforce workforce, PCCitizen citizen)
		{
			MarkToRefreshBillboards();
			// Workforces that affect other structures also mark every building and road for a
			// billboard refresh, not just this view.
			if (workforce.AffectsOtherStructures)
			{
				WorldViewController.MarkAllBuildingsAndRoadsToRefreshBillboards();
			}
		}

		public virtual void OnWorkforceValueChanged(PCCitizenWorkforce workforce)
		{
			MarkToRefreshBillboards();
			if (workforce.AffectsOtherStructures)
			{
				WorldViewController.MarkAllBuildingsAndRoadsToRefreshBillboards();
			}
		}

		public virtual void OnWorkforceUnskilledSlotCountChanged()
		{
			MarkToRefreshBillboards();
		}

		public virtual void OnWorldObjectDisposed(PCWorldObject instance)
		{
			
		}

		public bool ShouldSwapSlotSizeBecauseOfRotation()
		{
			// Odd rotation steps swap width and length, as decided by the grid controller's rule
			// for this index.
			return PCTerrainGridController.ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(RotationIndex);
		}
		
		/// <summary>
		/// Service registrations for other services are ignored. Only the service named on the
		/// building archetype triggers a billboard check.
		/// </summary>
		private void OnRegisteredService(PCBuildingFunctionModuleService functionWithService)
		{
			var structure = GetAsStructureInstance();
			if (!structure)
			{
				return;
			}
			
			// note: not all buildings have that as mod service, but we are checking in cache
			var neededService = (structure.GetBuildableArchetype() as PCBuilding)?.GetServiceNeeded();
			if (neededService && neededService == functionWithService.GetService())
			{
				RefreshNeededServiceBillboard(false, neededService);
			}
		}
		
		/// <summary>
		/// Same check as on registration, so the needed-service billboard is re-evaluated when that
		/// service leaves range.
		/// </summary>
		private void OnUnregisteredService(PCBuildingFunctionModuleService functionWithService)
		{
			var structure = GetAsStructureInstance();
			if (!structure)
			{
				return;
			}
			
			// note: not all buildings have that as mod service, but we are checking in cache
			var neededService = (structure.GetBuildableArchetype() as PCBuilding)?.GetServiceNeeded();
			if (neededService == functionWithService.GetService())
			{
				RefreshNeededServiceBillboard(false, neededService);
			}
		}
		
		/// <summary>
		/// Looks for the needed service on the archetype first and then on the active function.
		/// Without either, nothing changes.
		/// </summary>
		public void RefreshNeededServiceBillboard(bool forceHide = false)
		{
			var structure = GetAsStructureInstance();
			if (!structure)
			{
				return;
			}
			
			// attempt 1 - service needed on archetype level (so we will also block resources from construction, preventing. maybe resources wasn't carried over from archetype to function on light function so we kept it that way
			var neededService = (structure.GetBuildableArchetype() as PCBuilding)?.GetServiceNeeded();
			
			// attempt 2 - from structure function
			if (neededService == null && structure.BuildingInstance && structure.BuildingInstance.ActiveFunction)
			{
				neededService = structure.BuildingInstance.ActiveFunction.NeededService;
			}
			
			RefreshNeededServiceBillboard(forceHide, neededService);
		}

		private void RefreshNeededServiceBillboard(bool forceHide, PCBuildingService neededService)
		{
			if (neededService == null)
			{
				return;
			}
			
			var structure = GetAsStructureInstance();
			if (!structure)
			{
				return;
			}
			
			// The red billboard appears only while the service is out of range and hiding was not
			// forced.
			if (forceHide || structure.FunctionsInfluencesCache.IsInRangeOfService(neededService))
			{
				Billboards.RemoveServiceBillboard(neededService);
			}
			else
			{
				Billboards.AddServiceBillboard(neededService, string.Empty, Color.red, 1f);
			}
		}
		
		/// <summary>
		/// Base footprint and height defaults of 1×1, height 1 and no scale bonus. Derived views
		/// can override them.
		/// </summary>
		public virtual int GetWidth()
		{
			return 1;
		}
		
		public virtual int GetLength()
		{
			return 1;
		}
		
		public virtual float GetHeight()
		{
			return 1f;
		}
		
		public virtual int GetScaleBonus()
		{
			return 0;
		}

		#region ObjectData class

		/// <summary>
		/// Per-instance record of one spawned visual. It holds the components found on the
		/// instance, its default transform and collider, and its tint and emission state. Emission
		/// works in two stages: callers set targets, and OnLateUpdate eases the current values
		/// toward them each frame.
		/// </summary>
		[Serializable]
		public class ObjectData
		{
			/// <summary>
			/// Last tint pushed to the color-change list. Black is the starting value, and
			/// ResetMeshColor uses white to mark the reset state, so each early return compares
			/// against this.
			/// </summary>
			private Color CurrentChangeMeshColorValue = Color.black;
			public Color MeshColor => CurrentChangeMeshColorValue;
			
			public PCTerrainGridManager TerrainGridManager;
			public PCBuildingManager BuildingManager;

			public GameObject VisualObject;

			public PCWorldViewBase ParentViewBase;
			public PCWorldViewBuilding[] WorldViewBuildings;
			public PCWorldViewResourceVisualController[] WorldViewResourceVisualControllers;
			public PCWorldViewProgressVisualController[] WorldViewProgressVisualController;
			public PCWorldViewSpecialVisibilityController[] WorldViewSpecialVisibilityController;
			public PCWorldViewDerelictVisualController[] WorldViewDerelictVisualControllers;
			public LODGroup[] LODGroupRuntimeControllers;
			public bool IsPrimitive;
			public bool WorldViewBuildingsHasAnyMode;
			public bool ShouldOverrideMaterial;
			public int Width;
			public int Length;
			public Transform DefaultParentRoot;
			public Vector3 StructureCenterPosition;
			public Vector3 LocalPosition;
			public Vector3 DefaultLocalScale;
            public Vector3 DefaultColliderCenter;
            public Vector3 DefaultColliderSize;
			public int ConstructionsCount;
			public float MaxConstructionsHeight;
			public BoxCollider BoxCollider;
			public List<Collider> Colliders;
			public bool WasAutoCreatedBoxCollider;
			public bool FreshFromEditor;

			public GameObject ObjectPrefab;
			public PCVisibleObjectPrefabProperties VisibleObjectPrefabProperties;
			public PrefabModificatorComponent PrefabModificator;
			public PCWorldViewBridgeVisualController BridgeVisualController;
			public VisualObjectsModificatorComponent VisualObjectModificator;
			public int LastPrefabModificatorUpdatedAtFrame;
			public int CreatedAtFrame;
			public Color DefaultColor;
			public List<MeshRenderer> MeshRenderers;
			/// <summary>
			/// SharedMaterials holds the original shared arrays used to switch emission off.
			/// CurrentMaterials caches per-renderer instance arrays, created lazily once emission
			/// is first switched on.
			/// </summary>
			public Dictionary<MeshRenderer, Material[]> SharedMaterials;
			public Dictionary<MeshRenderer, Material[]> CurrentMaterials;
			public List<GameObject> OpaqueMeshRendererObjects;
			/// <summary>
			/// Built on the first SetMeshColor call, one entry per live renderer. ResetMeshColor
			/// does nothing before it exists.
			/// </summary>
			public List<PCChangeMeshColor> ChangeMeshColorList;
			public bool ChangeMeshColorListInitialized;
			public IVisibleObjectComponentFromPrefabInstance[] VisibleObjectComponents;
			public PCWorldViewPhaseVisibilityController PhaseVisibilityController;
			
			/// <summary>
			/// Per-object counterpart of the view's SomeObjectIsDirty flag. OnLateUpdate only works
			/// while it is set.
			/// </summary>
			private bool IsDirty = false;
			/// <summary>
			/// The Current values are what the renderers show. The Target values are what callers
			/// asked for. ShouldUpdateEmissionInRenderers compares the two sets.
			/// </summary>
			public bool CurrentEmissionActive;
			public Color CurrentEmissionColor = Color.black;
			public float CurrentEmissionIntensity = 0;
			public bool TargetEmissionActive;
			public Color TargetEmissionColor = Color.black;
			public float TargetEmissionIntensity = 0;

			public void ReassignVisibleObjectComponentsToViewBase(PCWorldViewBase parentViewBase)
			{
				// Rebinding happens only when the owner changes. Components are first unbound from
				// the previous owner, so pooled data never reports to two views.
				if (ParentViewBase != parentViewBase)
				{
					UnsignVisibleObjectComponents();

					ParentViewBase = parentViewBase;
					if (ParentViewBase != null)
					{
						if(VisibleObjectComponents != null && VisibleObjectComponents.Length > 0)
						{
							foreach (var visibleObjectComponentInstance in VisibleObjectComponents)
							{
								visibleObjectComponentInstance.BindToViewBase(ParentViewBase);
							}
						}
					}
				}
			}

			public void UnsignVisibleObjectComponents()
			{
				if(VisibleObjectComponents != null && VisibleObjectComponents.Length > 0)
				{
					foreach (var visibleObjectComponentInstance in VisibleObjectComponents)
					{
						visibleObjectComponentInstance.UnbindFromViewBase();
					}
				}
				// Cleared even when there are no components, so UpdateRenderersEmission cannot
				// reach an old view through it.
				ParentViewBase = null;
			}

			public bool ShouldUpdateEmissionInRenderers()
			{
				// Emission needs work when the on/off state differs, or when it is on and the
				// color or intensity differs. While the target is off, color differences are
				// ignored.
				return CurrentEmissionActive != TargetEmissionActive ||
				       TargetEmissionActive && (CurrentEmissionColor != TargetEmissionColor ||
				                                CurrentEmissionIntensity != TargetEmissionIntensity);
			}
			
			public void UpdateRenderersEmission(bool active, Color color, float intensity)
			{
				TargetEmissionActive = active;
				TargetEmissionColor = color;
				TargetEmissionIntensity = intensity;
				
				IsDirty = true;
				// Also marks the owning view, so this must only be called while the object is
				// bound to a view base.
				ParentViewBase.SomeObjectIsDirty = true;
			}

			/// <summary>
			/// only use if you want to refresh same frame, othervise use updateRenderersEmission
			/// </summary>
			public void ImmediateUpdateRenderersEmission(bool active, Color color, float intensity)
			{
				// Snaps the current values to the targets in one step and pushes them to the
				// renderers only if something actually changed. It does not set IsDirty, so no
				// easing follows.
				TargetEmissionActive = active;
				TargetEmissionColor = color;
				TargetEmissionIntensity = intensity;
				var shouldUpdate = ShouldUpdateEmissionInRenderers();
				
				CurrentEmissionActive = TargetEmissionActive;
				CurrentEmissionColor = TargetEmissionColor;
				CurrentEmissionIntensity = TargetEmissionIntensity;

				if (shouldUpdate)
				{
					UpdateRenderersEmission();
				}
			}

			/// <summary>
			/// Runs every frame while dirty. The on/off state and intensity jump straight to their
			/// targets, while the color is eased.
			/// </summary>
			public void OnLateUpdate()
			{
				if (IsDirty)
				{
					if (ShouldUpdateEmissionInRenderers())
					{
						CurrentEmissionActive = TargetEmissionActive;
						// The blend factor is ten times the unscaled frame time. At 60 fps that is
						// about 0.17, so each frame covers roughly a sixth of the remaining color
						// gap.
						CurrentEmissionColor = Color.Lerp(CurrentEmissionColor, TargetEmissionColor, Time.unscaledDeltaTime * 10f);
						CurrentEmissionIntensity = TargetEmissionIntensity;

						UpdateRenderersEmission();
					}

					// Unity's Color equality is approximate, so the eased color eventually counts
					// as equal and the flag clears.
					IsDirty = ShouldUpdateEmissionInRenderers();
				}
			}
			
			private void UpdateRenderersEmission()
			{
				// The cache is only needed while emission is on. Short-circuiting below keeps the
				// null cache from being touched while emission is off.
				if (CurrentEmissionActive && CurrentMaterials == null)
				{
					CurrentMaterials	= new Dictionary<MeshRenderer, Material[]>();
				}
				foreach (var mR in MeshRenderers)
				{
					 Material[] currentMaterials = null;
					// Reading Renderer.materials gives the renderer its own material copies.
					// Caching them means each renderer is copied only once.
					if (CurrentEmissionActive && !CurrentMaterials.TryGetValue(mR, out currentMaterials))
					{
						currentMaterials = mR.materials;
						CurrentMaterials.Add(mR, currentMaterials);
					}
					
					// While emission is on, the cached instance materials are passed. While it is
					// off, the original shared materials are passed so the renderer can go back to
					// them.
					PCTerrainGridSelectionController.UpdateRendererEmission(mR, CurrentEmissionActive, CurrentEmissionColor, CurrentEmissionIntensity, CurrentEmissionActive ? null : SharedMaterials[mR], currentMaterials);
				}
			}

			/// <summary>
			/// Moves only the opaque renderer objects to the layer. Switching back to Default
			/// releases any forced LOD on active, enabled groups.
			/// </summary>
			public void SetLayer(int layer)
			{
				// note: we use prehidden materials on opaque renderers
				foreach (var meshRendererObject in OpaqueMeshRendererObjects)
				{
					if (meshRendererObject is { } o)
					{
						if (o.layer != layer)
						{
							o.layer = layer;
						}
					}
				}
				
				// refresh lod group
				if (layer == (int)EPCGameLayer.Default)
				{
					foreach (var lodGroup in LODGroupRuntimeControllers)
					{
						if (lodGroup is { } l)
						{
							if (l.enabled && l.gameObject.activeInHierarchy)
							{
								// ForceLOD(-1) hands LOD selection back to Unity's automatic
								// choice.
								l.ForceLOD(-1);
							}
						}
					}
				}
			}

			/// <summary>
			/// Builds the color-change list on first use and then applies the color. Repeating the
			/// current color does nothing.
			/// </summary>
			public void SetMeshColor(Color newColor)
			{
				TryInitializeChangeMeshColorList();
				RefreshChangeMeshColorList(newColor);
			}
			
			private void TryInitializeChangeMeshColorList()
			{
				if (!ChangeMeshColorListInitialized)
				{
					if (ChangeMeshColorList == null)
					{
						ChangeMeshColorList = new List<PCChangeMeshColor>();
					}

					foreach (var meshRenderer in MeshRenderers)
					{
						if (meshRenderer)
						{
							var newItem = new PCChangeMeshColor();
							// The mesh comes from the renderer's MeshFilter, and is null when the
							// renderer has none.
							newItem.Initialize(meshRenderer, meshRenderer.GetComponent<MeshFilter>()?.sharedMesh);
							
							ChangeMeshColorList.Add(newItem);
						}
					}

					ChangeMeshColorListInitialized = true;
				}
			}

			private void RefreshChangeMeshColorList(Color newColor)
			{
				// Repeating the stored tint returns early, before any renderer or LOD work.
				if (CurrentChangeMeshColorValue.Equals(newColor))
				{
					return;
				}
				CurrentChangeMeshColorValue = newColor;
				
				foreach (var changeMeshColor in ChangeMeshColorList)
				{
					if (!changeMeshColor.Active)
					{
						changeMeshColor.Active = true;
					}
					changeMeshColor.SetColor(newColor);
				}
				
				if (!LODGroupRuntimeControllers.IsNullOrEmpty())
				{
					var opaqueMeshRendererObject = OpaqueMeshRendererObjects.FirstOrDefault();
					if (opaqueMeshRendererObject)
					{
						// A tint with a nonzero r or g channel on an object that is not on layer 0
						// forces the highest-detail LOD; otherwise selection goes back to
						// automatic. Through SetMeshColor(int, int), a tint with colorIndex 0 and
						// outline 0 gives r = g = 0.
						var showHighLodInstead = opaqueMeshRendererObject.layer != 0 // 0 is in fact default game layer
						                         && (newColor.r != 0f || newColor.g != 0f);

						foreach (var lodGroup in LODGroupRuntimeControllers)
						{
							if (lodGroup)
							{
								if (lodGroup.enabled && lodGroup.gameObject.activeInHierarchy)
								{
									lodGroup.ForceLOD(showHighLodInstead ? 0 : -1);
								}
							}
						}
					}
				}
			}
			
			public void ResetMeshColor()
			{
				if (ChangeMeshColorList != null)
				{
					// White marks the reset state, so a second reset returns before touching any
					// renderer.
					if (CurrentChangeMeshColorValue == Color.white)
					{
						return;
					}
					
					CurrentChangeMeshColorValue = Color.white;

					foreach (var changeMeshColor in ChangeMeshColorList)
					{
						// Only active entries are reset and deactivated.
						// RefreshChangeMeshColorList reactivates them on the next tint.
						if (changeMeshColor is {Active: true})
						{
							changeMeshColor.Reset();
							changeMeshColor.Active = false;
						}
					}

					foreach (var lodGroup in LODGroupRuntimeControllers)
					{
						if (lodGroup)
						{
							if (lodGroup.enabled && lodGroup.gameObject.activeInHierarchy)
							{
								lodGroup.ForceLOD(-1);
							}
						}
					}
				}
			}

			/// <summary>
			/// Applies a new base color by swapping each material slot for a tinted material
			/// instance from the building manager. Only objects flagged ShouldOverrideMaterial are
			/// touched, and an unchanged color returns early.
			/// </summary>
			public void SetDefaultColor(Color newColor)
			{
				if (newColor == DefaultColor)
				{
					return;
				}
				
				DefaultColor = newColor;

				if (ShouldOverrideMaterial)
				{
					foreach (var mR in MeshRenderers)
					{
						if (mR)
						{
							// sharedMaterials returns a copy of the array, so the edited array has
							// to be assigned back for the change to take effect.
							var materials = mR.sharedMaterials;
							var length = materials.Length;
							var changed = false;
							for (var i = 0; i < length; i++)
							{
								var srcMat = materials[i];
								if (srcMat)
								{
									// The manager returns the tinted material for this source and
									// color. When it returns the source itself, the slot is left
									// alone.
									var newMat = BuildingManager.TryGetOrCreateMaterialInstance(srcMat, newColor);
									if (srcMat != newMat)
									{
										materials[i] = newMat;
										changed = true;
									}
								}
							}

							// Assigns back only when at least one slot changed, so renderers
							// without a change are left untouched.
							if (changed)
							{
								// we fixed light/shadow problem (black/unshadowed object) on structure dragging by opacity, on lowend machine the answer for this problem probably will be shared material
								// so we use shared material
								mR.sharedMaterials = materials; // mR.shared vs mR.material so we avoid making new materials, fixed black material in shadows (longshadow) (in handheld mode)
							}
						}
					}
				}
			}
			
			public void FixBoxCollider(int width, int length)
			{
				// Only boxes flagged as auto-created are resized. Primitives get a fixed 2×1×2 box
				// centered on the origin.
				if (BoxCollider != null && WasAutoCreatedBoxCollider)
				{
					if (IsPrimitive)
					{
						BoxCollider.center = Vector3.zero;
						BoxCollider.size = new Vector3(2f, 1f, 2f);
					}
					else
					{
						// we will inverse this, so both bot top of the collider will use hieght value, and we will only fix bot
						var size = new Vector3(width, 0.10f, length) * TerrainGridManager.UnitsPerTile;
						
						// Bounds start at the object's position and grow to cover every opaque
						// renderer. Transparent renderers are left out so they do not inflate the
						// box.
						var bounds = new Bounds(VisualObject.transform.position, Vector3.zero);
						
						foreach (var mr in MeshRenderers)
						{
							if (mr != null && !PCTerrainGridSelectionManager.IsTransparentMeshRenderer(mr))
							{
								bounds.Encapsulate(mr.bounds);
							}
						}
						
						// fix bot of the shape, probably it was caused by render ground tile for foundation structures,
						// we waned bot to be in ground position, so we did a fix
						// note: it was cinematic machines - video uplink
						bounds.min = new Vector3(bounds.min.x, VisualObject.transform.position.y, bounds.min.z);

                        // The bottom is pinned to the object's origin height, and the top is
                        // lowered by 30 percent of the height. Bounds from y 0 to 10 become 0 to
                        // 7.
                        bounds.max = new Vector3(bounds.max.x, bounds.max.y - bounds.size.y * 0.3f, bounds.max.z);
                        
						// fixing relative to transform
						var center = DefaultColliderCenter;
						// The center's height is taken relative to the object, while x and z keep
						// the default collider center.
						center.y = (bounds.center.y - VisualObject.transform.position.y);
						var localScaleInverseMatrix = VisualObject.transform.localScale;
						// The collider lives in local space, so the values are divided by the
						// local scale. With scale y 2, a center height of 3.5 becomes 1.75 and a
						// height of 7 becomes 3.5.
						localScaleInverseMatrix = new Vector3(1f / localScaleInverseMatrix.x, 1f / localScaleInverseMatrix.y, 1f / localScaleInverseMatrix.z);
						center.Scale(localScaleInverseMatrix);
						BoxCollider.center = center;

						// The footprint is width and length times units per tile. A 2×3 footprint
						// on a grid of 1 unit per tile gives x 2 and z 3, with height from the
						// bounds.
						size.y = bounds.size.y;
						size.Scale(localScaleInverseMatrix);
						BoxCollider.size = size;
                    }
				}
			}
		}

		/// <summary>
		/// Per-instance record of one effect: its instance, default placement and scale, the
		/// particle or VFX parts, and its default color. OnlyManualRemove keeps it out of bulk
		/// removals that are not marked as including manual-remove effects.
		/// </summary>
		[Serializable]
		public class EffectsData
		{
			public GameObject VisualObject;
			public Vector3 LocalPosition;
			public Vector3 DefaultLocalScale;
			public ParticleSystem ParticleSystem;
			public VisualEffect VisualEffect;
			public ParticleSystemRenderer ParticleSystemRenderer;
			public Color DefaultColor;

			public GameObject ObjectPrefab;
			/// <summary>
			/// Fixed when the data is created. It decides whether later AddEffect calls recolor and
			/// retune the particle system.
			/// </summary>
			public bool ModifySystem;
			public bool OnlyManualRemove;

			/// <summary>
			/// AddEffect subscribes the owning view's RemoveEffect here only for manual-remove
			/// effects, and RemoveEffect unsubscribes it.
			/// </summary>
			public event Action<EffectsData> EventManualFinishRequested;
			
			public void ManualFinishRequest()
			{
				// With no subscriber this does nothing, so effects that are not manual-remove only
				// are unaffected.
				EventManualFinishRequested?.Invoke(this);
			}
		}

		#endregion
	}
}
