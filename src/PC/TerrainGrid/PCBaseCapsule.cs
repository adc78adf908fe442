/*
 * Gives terrain-grid capsules a shared MonoBehaviour base. Each initialized instance is kept in a
 * static set and reaches shared controllers through the spawner passed to BaseInitialize. The
 * capsule is placed on roads, water or terrain, with a simple gravity fall toward that height.
 * View, highlight and selection flags drive mesh tint and render layer. PCCapsuleRenderersHolder
 * gathers a visualization's renderers and their meshes into lists, creating a color changer for
 * each renderer only when a tint is first applied. BaseInitialize must run before any getter, and
 * InitializeVisuals must fill the renderer lists before OnStateChanged can tint anything.
 */
namespace PC.TerrainGrid
{
    using PC;
    using PC.Logistics;
    using PC.UI;
    using PC.WorldView;
    using Sirenix.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    [Serializable]
    public abstract class PCBaseCapsule : MonoBehaviour
	{
		public float AnimationSpeedMultiplier = 1.0f;

		protected Sprite _Sprite;

		public Collider MyCollider;

		// animation
		[field: SerializeField]
		public float AnimationSpeed { get; protected set; } = 1.0f;

		protected Vector3 CurrentDir;
		protected float FallingSpeed;

		protected PCCapsuleRenderersHolder RenderersHolder = new();

		protected bool ShouldVehicleActivate = false;

		protected bool ActiveInView;
		protected bool Highlighted;
		protected bool Selected;
		protected bool FollowedByCamera;

		protected bool WasDisposed = false;

		/// <summary>
		/// Holds every capsule that went through BaseInitialize. OnDestroy removes it, and the set
		/// is replaced with an empty one at subsystem registration.
		/// </summary>
		public static HashSet<PCBaseCapsule> Capsules = new();

		[SerializeField]
		protected GameObject DefaultVisualization;

		#region Static
		/// <summary>
		/// SubsystemRegistration runs before the first scene loads, so each play session starts
		/// with an empty set even when static values survive between sessions in the editor.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ResetStaticFieldsOnGameStart()
		{
			Capsules = new();
		}
		#endregion

		#region Getters
		/// <summary>
		/// Assigned only once, by BaseInitialize. Every getter below dereferences it, so using any
		/// of them before initialization throws a NullReferenceException.
		/// </summary>
		protected PC.UI.CapsuleSpawner CapsuleSpawner { get; private set; }

		public virtual GameObject DefaultChildRoot => this.gameObject;

		protected PCDefaults Defaults => this.CapsuleSpawner.Defaults;

		public PCTerrainGridController TerrainGridController => this.CapsuleSpawner.TerrainGridController;
        
		protected PCTerrainGridSelectionController SelectionController => this.CapsuleSpawner.TerrainGridSelectionController;

		public PCTimeManager TimeManager => this.CapsuleSpawner.TimeManager;

		public PCInput.IInputManager InputManager => this.CapsuleSpawner.InputManager;

		protected PCTerrainGridSelectionController TerrainGridSelectionController => this.CapsuleSpawner.TerrainGridSelectionController;

		protected PCPathLinesController PathLinesController => this.CapsuleSpawner.PathLinesController;

		protected PCBillboardDefaultsAsset BillboardDefaults => this.CapsuleSpawner.BillboardDefaults;

		protected PCWorldViewController WorldViewController => this.CapsuleSpawner.WorldViewController;

		protected IView DefaultView => this.CapsuleSpawner.DefaultView.Value;
		#endregion

		public Sprite GetSprite()
		{
			return _Sprite;
		}

		protected virtual Sprite GetSpriteToSet()
		{
			return null;
		}

		protected virtual Animator SkinnedMeshAnimator
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The base animator is null, so this is false unless a subclass overrides
		/// SkinnedMeshAnimator. The Sirenix check also treats a destroyed Unity object as null.
		/// </summary>
		protected bool HasSkinnedMeshAnimator => !SkinnedMeshAnimator.SafeIsUnityNull();

		public float RotationSpeedUp  { get; protected set; }

		public bool WasFirstRotation { get; protected set; }

		/// <summary>
		/// Lowest height AdjustYPosition will return, except in the forced water level case.
		/// </summary>
		protected virtual float MinimumSinkIntoWaterHeight => this.TerrainGridController.WaterManager.DeepWaterLevel;
		public bool IsVehicleActive { get; protected set; }
		public bool IsOnLadder { get; protected set; }
		protected virtual bool CanDeactivateDefaultVisualization => false;
		public GameObject CurrentVisualization { get; protected set; }
		public event Action<bool, PCBaseCapsule> EventCustomVisualizationVisibilityChanged;

		protected void BaseInitialize(PC.UI.CapsuleSpawner capsuleSpawner)
		{
			// Repeated calls are ignored, so the spawner cannot be replaced once set and the
			// capsule is registered only once.
			if(this.CapsuleSpawner != null)
			{
				return;
			}

			this.CapsuleSpawner = capsuleSpawner;

            Capsules.Add(this);
		}

		protected virtual void BindEvents()
		{
		}

        protected virtual void UnbindEvents()
		{
		}

		#region Common logic
		protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

		protected virtual void Dispose()
		{
			// Does nothing while the game reloads or quits. WasDisposed turns later calls into
			// no-ops, and the GameObject is destroyed at once rather than at the end of the frame.
			if(PCGameController.gameReloadingOrQuitting)
			{
				return;
			}

			if(WasDisposed)
			{
				return;
			}

			if(!this.gameObject.SafeIsUnityNull())
            {
				DestroyImmediate(this.gameObject);
			}
			

			WasDisposed = true;
		}

		protected virtual void OnDestroy()
        {
            // Leaves the static set unconditionally. Notifying the spawner and hiding the current
            // visualization happen only when the game controller allows OnDestroy logic for this
            // capsule.
            Capsules.Remove(this);
            if(PCGameController.CanExecuteOnDestroyMethod(this))
            {
                CapsuleSpawner.RemoveCapsule(this);
				this.SetGameObjectVisibility(this.CurrentVisualization, false);
			}
        }

        protected virtual void Update()
        {
		}

		protected virtual void LateUpdate()
		{
		}

        public virtual void OnGameStartedOrLoaded()
        {
        }
		#endregion
		

		#region Common methods

		/// <summary>
		/// Takes the default visualization as the current one and collects its renderers.
		/// </summary>
		protected virtual void InitializeVisuals()
		{
			// With no default visualization, CurrentVisualization becomes null and the renderer
			// lists are left as they were.
			CurrentVisualization = DefaultVisualization;
			if(DefaultVisualization)
			{
				RefreshRenderers(DefaultVisualization);
			}
		}

		/// <summary>
		/// Moves the capsule for this frame; true when it moved. A capsule that does not travel stays.
		/// </summary>
		protected virtual bool UpdatePosition()
		{
			return false;
		}

		protected virtual void SetPosition(Vector3 position, bool fixHeight = true, bool allowFreeFalling = true)
		{
			// A free fall goes through SetPositionByFalling. Otherwise the capsule snaps straight
			// to the target, and with no travel tile passed, AdjustYPosition never takes its water
			// tile branch here.
			if(allowFreeFalling)
			{
				SetPositionByFalling(position, fixHeight);
			}
			else
			{
				SetTransformPosition(fixHeight ? AdjustYPosition(position, null) : position);
			}
		}

		/// <summary>
		/// Plays the state on the capsule's animator; false when it has none.
		/// </summary>
		protected virtual bool SetAnimatorState(string newState, bool isItWalkingState = false)
		{
			if(!HasSkinnedMeshAnimator)
			{
				return false;
			}

			SkinnedMeshAnimator.Play(newState);
			return true;
		}

		/// <summary>
		/// Shows the current visualization while the capsule is in use.
		/// </summary>
		protected virtual void RefreshVisibility()
		{
			if(CurrentVisualization)
			{
				// Visibility follows WasDisposed, so a disposed capsule hides its visualization.
				// The default visualization still stays on unless
				// CanDeactivateDefaultVisualization allows hiding it.
				SetGameObjectVisibility(CurrentVisualization, !WasDisposed);
			}
		}

		/// <summary>
		/// The target height is fixedPos. X and Z come from the requested position, but Y starts
		/// from the current transform, so a capsule above its target descends over several ticks
		/// instead of jumping down.
		/// </summary>
		protected void SetPositionByFalling(Vector3 posWithOffset, bool fixHeight, bool forceWaterLevel = false, float maxFixedHeight = -1)
		{
			Vector3 finalPos = posWithOffset;
			Vector3 fixedPos = posWithOffset;

			if(fixHeight)
            {
				fixedPos = AdjustYPosition(posWithOffset, null, forceWaterLevel);

				// The default of -1, or any value of zero or below, means the fixed height is not
				// capped.
				if(maxFixedHeight > 0f && fixedPos.y > maxFixedHeight)
				{
					fixedPos.y = maxFixedHeight;
				}
			}

			posWithOffset.y = transform.position.y;

			// At or below the target, the capsule snaps up to it at once and any accumulated
			// falling speed is cleared.
			if(posWithOffset.y - fixedPos.y <= 0)
			{
				finalPos = fixedPos;

				FallingSpeed = 0;
			}
			else
			{
				// This is the distance v*dt minus half of 9.81*dt². For example, starting from
				// rest with dt = 0.1, deltaY is -0.049 and FallingSpeed becomes -0.981 for the
				// next tick.
				float deltaY = (FallingSpeed * TimeManager.TickDeltaTime) + (-4.905f * (TimeManager.TickDeltaTime * TimeManager.TickDeltaTime));

				FallingSpeed += -9.81f * TimeManager.TickDeltaTime;
				if (FallingSpeed > 60f)
				{
					FallingSpeed = 60f;
				}

				posWithOffset.y += deltaY;

				// Clamps to the target so a large step cannot carry the capsule below the ground,
				// road or water height.
				if(posWithOffset.y < fixedPos.y)
				{
					posWithOffset.y = fixedPos.y;
				}

				finalPos = posWithOffset;
			}

			SetTransformPosition(finalPos);
		}

        public void SetRotationSpeedUp(float value)
        {
			RotationSpeedUp = value;
        }

        protected virtual void UpdateRotation()
		{
			WasFirstRotation = true;
		}

		/// <summary>
		/// Heights are chosen in this order: a forced shallow water level, then a road structure on
		/// the tile, then a water travel tile, then the terrain. A deconstruction command counts as
		/// a road when its buildable archetype is a PCLogisticRoad.
		/// </summary>
		protected Vector3 AdjustYPosition(Vector3 position, PCTerrainGridTile currentTravelTile, bool forceWaterLevel = false)
		{
			if(forceWaterLevel)
            {
				position.y = TerrainGridController.WaterManager.ShallowWaterLevel;
				return position;
			}

			PCTerrainGridTile tile = TerrainGridController.GetTileAtPos(position);

			if (tile != null && tile.TryGetStructure(out PCStructureInstance structure)
				&& (structure.IsOrWillBeRoad() || (structure.IsDeconstructionCommand() && structure.TryGetContent(out PCStructureContent content) && (content as PCDeconstructionCommand)?.GetBuildableArchetype() as PCLogisticRoad != null)))
			{
				position.y = structure.VisualPosition.y;
			}
			else if (currentTravelTile != null && currentTravelTile.DefinitionAsset.Data.Type == PCDataTilesTuple.EType.Water)
            {
				position.y = TerrainGridController.WaterManager.ShallowWaterLevel;
			}
			else
            {
				float terrainHeight = TerrainGridController.GetTerrainHeightAtPosition(position);

				float deltaH = terrainHeight - position.y;

				// Terrain above the capsule always lifts it. Terrain below pulls it down only
				// within twice the worker walk height limit. With a limit of 0.5, a capsule 0.8
				// above terrain snaps down, while one 1.5 above keeps its Y, which is what lets
				// SetPositionByFalling fall.
				if(deltaH > 0 || -deltaH <= TerrainGridController.TerrainGridManager.MaxHeightDifferenceAllowingWorkersWalk * 2)
                {
					position.y = terrainHeight;
				}
			}

			if (position.y < MinimumSinkIntoWaterHeight)
			{
				position.y = MinimumSinkIntoWaterHeight;
			}

			return position;
		}

		protected virtual void SetTransformPosition(Vector3 position)
		{
			transform.position = position;
		}

		protected virtual void SetTransformRotation(Quaternion rotation)
		{
			transform.rotation = rotation;
		}
		
		protected void SetGameObjectVisibility(GameObject obj, bool active)
		{
			// Acts only when the active state actually changes. The visibility event is raised for
			// custom visualizations only, never for the default one.
			if(obj.activeSelf != active)
			{
				bool isDefault = obj == DefaultVisualization;

				if(isDefault && !active && !CanDeactivateDefaultVisualization)
				{
					return;
				}

				obj.SetActive(active);

				if(!isDefault)
                {
					EventCustomVisualizationVisibilityChanged?.Invoke(active, this);
				}
			}
		}

		protected virtual void RefreshRenderers(GameObject visualization)
		{
			// Both refreshes skip renderers already held in the additional list.
			RenderersHolder.RefreshMeshRenderers(visualization);
			RenderersHolder.RefreshSkinnedMeshRenderers(visualization);
		}

		protected virtual void SetActiveInView(bool value)
		{
			// OnStateChanged runs only on a real change, so repeated calls with the same value
			// cost nothing.
			if(ActiveInView != value)
			{
				ActiveInView = value;

				OnStateChanged();
			}
		}

		protected virtual void UpdateHighlight()
		{
			// Highlight mirrors whatever transform the selection controller currently reports as
			// highlighted.
			if(TerrainGridSelectionController && TerrainGridSelectionController.CurrentHighlightedTransform == transform)
			{
				TryHighlight();
			}
			else
			{
                TryUnhighlight();
            }		
		}

		protected virtual void UpdateSelection()
		{
			PCTerrainGridController terrainGridController = TerrainGridController;

			// Selection is tied to the RTS camera following this transform. FollowedByCamera
			// records the previous state, so TrySelect and TryUnselect fire only when the follow
			// starts or ends.
			if(terrainGridController != null && terrainGridController.Get_Main_RTS_Camera != null && terrainGridController.Get_Main_RTS_Camera.targetFollow == transform)
			{
				if(!FollowedByCamera)
				{
					FollowedByCamera = true;

					TrySelect();
				}
			}
			else
			{
                if (FollowedByCamera)
                {
					FollowedByCamera = false;

					TryUnselect();

				}
			}
		}

        public virtual void OnSelectionSubmited()
        {
            // A submit selects the capsule only while it is highlighted.
            if(Highlighted)
            {
				TrySelect();
			}
		}

        public virtual void OnCancelSelection()
		{
            // A cancel leaves a capsule that the camera follows selected.
            if(!FollowedByCamera)
            {
				TryUnselect();
			}
		}

        /// <summary>
        /// Each Try method returns true and calls OnStateChanged only when its flag actually flips.
        /// </summary>
        protected virtual bool TryHighlight()
        {
            if(!Highlighted)
            {
				Highlighted = true;

				OnStateChanged();

				return true;
			}

			return false;
		}

		protected virtual bool TryUnhighlight()
        {
			if(Highlighted)
			{
				Highlighted = false;

				OnStateChanged();

				return true;
			}

			return false;
		}

		protected virtual bool TrySelect()
		{
			if(!Selected)
            {
				Selected = true;

				OnStateChanged();

				return true;
			}

			return false;
		}

        protected virtual bool TryUnselect()
        {
            if(Selected)
            {
				Selected = false;

				OnStateChanged();

				return true;
			}

			return false;
		}

		protected virtual void OnStateChanged()
		{
			// The selected tint wins over the highlighted tint, and clearing both resets the mesh
			// colors. The layer becomes 13 while any of the three flags is set and 0 otherwise.
			bool isActive = ActiveInView || Selected || Highlighted;

			if(Selected)
            {
				SetRenderersMeshColorByInteraction(PCWorldViewController.EInteractionState.Selected);
			}
			else if(Highlighted)
            {
				SetRenderersMeshColorByInteraction(PCWorldViewController.EInteractionState.Highlighted);
			}
			else
            {
				ResetRenderersMeshColor();
			}

			SetLayer(isActive ? 13 : 0);
		}

		protected virtual void SetLayer(int layer)
		{
			RenderersHolder.SetLayer(layer);
			// gameObject.gameObject is the same object as gameObject, so the root's own layer
			// changes here along with the tracked renderers.
			gameObject.gameObject.layer = layer;
		}

		private void ResetRenderersMeshColor()
		{
			RenderersHolder.ResetMeshColor();
		}

		private void SetRenderersMeshColor(int colorIndex, int outlineStyleIndex, int variant = 0, float intensity = 1.0f)
		{
			// Each index is packed into a channel as a fraction of 256, so colorIndex 128 becomes
			// a red value of 0.5. The variant goes into blue unscaled.
			Color renderMeshColor = new Color(
				colorIndex / 256f,
				outlineStyleIndex / 256f,
				variant,
				intensity);

			SetRenderersMeshColor(renderMeshColor);
		}

		public void SetRenderersMeshColorByInteraction(PCWorldViewController.EInteractionState state)
		{
			// The world view controller derives the color from the interaction state, a white base
			// and this component's instance ID.
			Color color = PCWorldViewController.GetNewColorForMesh(state, Color.white, GetInstanceID());

			SetRenderersMeshColor(color);
		}

		private void SetRenderersMeshColor(Color newColor)
		{
			RenderersHolder.SetAllRenderersMeshColor(newColor);
		}
		#endregion
	}

	/// <summary>
	/// Keeps three renderer lists. Renderers listed as additional are left out when the mesh and
	/// skinned lists refresh, so each renderer sits in only one list.
	/// </summary>
	public class PCCapsuleRenderersHolder
	{
		[Serializable]
		public class RendererData
		{
			public Renderer Renderer;
			public Mesh SharedMesh;
			public PCChangeMeshColor ChangeMeshColor;
		}

		public List<RendererData> MeshRendererDataList = new();
		public List<RendererData> SkinnedMeshRendererDataList = new();
		public List<RendererData> AdditionalRendererDataList = new();

		/// <summary>
		/// Takes the mesh from a skinned renderer's sharedMesh, or else from a MeshFilter on the
		/// same object. When neither yields a mesh it returns null, so mesh-less renderers are
		/// never tracked.
		/// </summary>
		public RendererData CreateRendererData(Renderer sourceRenderer)
		{
			Mesh mesh = null;

			if (sourceRenderer is SkinnedMeshRenderer smr)
			{
				mesh = smr.sharedMesh;
			}
			else
			{
				MeshFilter meshFilter = sourceRenderer.GetComponent<MeshFilter>();

				if (meshFilter)
				{
					mesh = meshFilter.sharedMesh;
				}
			}

			if (!mesh)
			{
				return null;
			}

			RendererData rendererData = new()
			{
				Renderer = sourceRenderer,
			};

			// As a side effect, renderers whose name contains "_LOD_2" stop casting shadows.
			if(rendererData.Renderer && rendererData.Renderer.name.Contains("_LOD_2"))
			{
				rendererData.Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}

			rendererData.SharedMesh = mesh;

			return rendererData;
		}

        public void SetLayer(int layer)
        {
			// Renderers that have since been destroyed are skipped through Unity's null check.
			foreach (RendererData renderer in MeshRendererDataList.Where(r => r.Renderer))
			{
				renderer.Renderer.gameObject.layer = layer;
			}

			foreach (RendererData renderer in SkinnedMeshRendererDataList.Where(r => r.Renderer))
			{
				renderer.Renderer.gameObject.layer = layer;
			}

			foreach (RendererData renderer in AdditionalRendererDataList.Where(r => r.Renderer))
			{
				renderer.Renderer.gameObject.layer = layer;
			}
		}

		public void ResetMeshColor()
        {
			ResetMeshColorInDataList(MeshRendererDataList);
			ResetMeshColorInDataList(SkinnedMeshRendererDataList);
			ResetMeshColorInDataList(AdditionalRendererDataList);
		}

        /// <summary>
        /// Reads only the Renderer components on each listed object itself, not on its children,
        /// and appends every result to the additional list.
        /// </summary>
        public void RefreshAdditionalRendererDataList(List<GameObject> visualObjects)
        {
            foreach(GameObject obj in visualObjects)
            {
                if(!obj)
                {
					continue;
                }

				Renderer[] renderers = obj.GetComponents<Renderer>();

                foreach(Renderer renderer in renderers)
                {
                    RendererData createdRendererData = CreateRendererData(renderer);

                    if(createdRendererData != null)
                    {
						AdditionalRendererDataList.Add(createdRendererData);
					}
                }
            }
		}

		public void RefreshMeshRenderers(GameObject visualization)
		{
			if(!visualization)
			{
				return;
			}

			// Includes inactive children only if GetComponentsInChildren's default allows it.
			// Renderers already in the additional list are filtered out first.
			MeshRenderer[] meshRenderers = visualization.GetComponentsInChildren<MeshRenderer>().Where(r => !AdditionalRendererDataList.Exists(d => r == d.Renderer)).ToArray();

			UpdateRendererDataList(MeshRendererDataList, meshRenderers);
		}

        public void RefreshSkinnedMeshRenderers(GameObject visualization)
        {
            if (!visualization)
            {
                return;
            }

            SkinnedMeshRenderer[] meshRenderers = visualization.GetComponentsInChildren<SkinnedMeshRenderer>().Where(r => !AdditionalRendererDataList.Exists(d => r == d.Renderer)).ToArray();

            UpdateRendererDataList(SkinnedMeshRendererDataList, meshRenderers);
		}

		/// <summary>
		/// Only renderers not yet listed are added, so existing entries keep their color changers.
		/// Entries whose renderer has left the visualization are not removed here.
		/// </summary>
		public void UpdateRendererDataList(List<RendererData> targetRenderDataList, Renderer[] renderers)
		{
			foreach (Renderer renderer in renderers)
			{
				RendererData rendererData = targetRenderDataList.FirstOrDefault(d => d.Renderer == renderer);
				bool isNew = false;

				if (rendererData == null)
				{
					rendererData = CreateRendererData(renderer);
					isNew = true;
				}

				if (rendererData != null)
				{
					if (isNew)
					{
						targetRenderDataList.Add(rendererData);
					}
				}
			}	
		}

		public void SetAllRenderersMeshColor(Color newColor)
		{
			SetMeshColorForDataList(MeshRendererDataList, newColor);
			SetMeshColorForDataList(SkinnedMeshRendererDataList, newColor);
			SetMeshColorForDataList(AdditionalRendererDataList, newColor);
		}

		private void SetMeshColorForDataList(List<RendererData> dataList, Color newColor)
		{
			foreach (RendererData rendererData in dataList)
			{
				if (rendererData == null)
				{
					continue;
				}

				// Skips destroyed renderers and entries without a mesh, because the color changer
				// needs both.
				if(!rendererData.Renderer || !rendererData.SharedMesh)
				{
					continue;
				}

				SetMeshColorFor(ref rendererData.ChangeMeshColor, rendererData.Renderer, rendererData.SharedMesh, newColor);
			}
		}

		private void ResetMeshColorInDataList(List<RendererData> dataList)
		{
			foreach (RendererData rendererData in dataList)
			{
				if (rendererData == null)
				{
					continue;
				}

				if (rendererData.Renderer == null || rendererData.SharedMesh == null)
				{
					continue;
				}

				ResetMeshColorFor(rendererData.ChangeMeshColor);
			}
		}

		/// <summary>
		/// Passed by ref so that a changer created here is stored back into the RendererData field
		/// and reused on later calls. It is initialized with the renderer and mesh only once.
		/// </summary>
		private static void SetMeshColorFor(ref PCChangeMeshColor changeMeshColor, Renderer targetRenderer, Mesh targetMesh, Color newColor)
		{
			if (changeMeshColor == null)
			{
				changeMeshColor = new();
			}

			if (!changeMeshColor.WasInitialized)
			{
				changeMeshColor.Initialize(targetRenderer, targetMesh);
			}

			if (changeMeshColor != null)
			{
				if (!changeMeshColor.Active)
				{
					changeMeshColor.Active = true;
				}

				changeMeshColor.SetColor(newColor);
			}
		}

		private static void ResetMeshColorFor(PCChangeMeshColor changeMeshColor)
		{
			// Only active changers are reset. Clearing Active afterwards makes repeated resets
			// no-ops until the next tint.
			if (changeMeshColor != null && changeMeshColor.Active)
			{
				changeMeshColor.Reset();
				changeMeshColor.Active = false;
			}
		}

	}
}
