/*
 * Controls which visual pieces of a citizen model are shown. When activated for a citizen, it
 * checks that the genders match. It then builds or reuses one item index per category and shows
 * the chosen item GameObjects while hiding the rest. During animations, callers switch citizen
 * props by name, hide building props and drive one independent prop's Animator. Each of these
 * calls first undoes what the previous call did, and Deactivate undoes them all. Props are grouped
 * by name in a cache built from AllCitizenProps on first use. OptimizeLODs replaces skinned
 * renderers in the last LOD with baked static meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using ModsToolkit;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using VM;

namespace PC
{
	public class PCCitizenVisualInventory : MonoBehaviour
	{
		//--------------------------------------------------------------------------
		///	Parameters hashes
		private static readonly int IndependentPropActionParameter = Animator.StringToHash("Action");
		//--------------------------------------------------------------------------
		[Flags]
		public enum ItemCategory
		{
			None = 0,
			Hair = 1 << 0,
			Cap = 1 << 1,
			Beard = 1 << 2,
			Glove_L = 1 << 3,
			Glove_R = 1 << 4,
			Boot_L = 1 << 5,
			Boot_R = 1 << 6,
			Jacket = 1 << 7,
			Pants = 1 << 8,
			Accessory = 1 << 9,
			JacketDeco = 1 << 10,
			HairAddition = 1 << 11,
		}
		//--------------------------------------------------------------------------
		[Serializable]
		public class InventoryItem
		{
			public GameObject Item;
			public List<GameObject> DependentObjects;
			[ShowIf("@IncompatibleCategory == ItemCategory.None", animate: false)]
			public List<GameObject> IncompatibleItems;
			public ItemCategory IncompatibleCategory;
		}

		[Serializable]
		public class InventoryItemsListHolder
		{
			[ListDrawerSettings(ShowFoldout = false, DraggableItems = true, HideAddButton = false, HideRemoveButton = false, ShowPaging = false, NumberOfItemsPerPage = 0, Expanded = true, ShowFolds = false)]
			public List<InventoryItem> InventoryItems;
		}
		
		[Serializable]
		public class GameObjectsListHandler
		{
			//------------------------------------------------------------------
			public List<GameObject> GameObjects = new List<GameObject>();
			
			public bool Contains(GameObject obj) { return GameObjects.Contains(obj); }
			public void Add(GameObject obj) { GameObjects.Add(obj); }
			public bool Remove(GameObject obj) { return GameObjects.Remove(obj); }
			public int RemoveAll(Predicate<GameObject> obj) { return GameObjects.RemoveAll(obj); }
			
			public void SetActive(bool active)
			{
				foreach (var obj in GameObjects)
				{
					if (obj)
						obj.TrySetActive(active);
				}
			}
		}
		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		///	Helpers properties
	
		public Dictionary<string, AnimatorControllerParameter> AnimatorParametersHelper { get; private set; }
		
		[NonSerialized]
		private Dictionary<string, List<GameObject>> _NameToCitizenProp;
		/// <summary>
		/// Built on first read and then reused, so props added to AllCitizenProps afterwards are
		/// not seen. Props sharing a name land in one group and are always toggled together.
		/// </summary>
		private Dictionary<string, List<GameObject>> NameToCitizenProp
		{
			get
			{
				if (_NameToCitizenProp != null)
					return _NameToCitizenProp;
				_NameToCitizenProp = new Dictionary<string, List<GameObject>>();
				foreach (var citizenProp in AllCitizenProps)
				{
					var propName = citizenProp.name;
					if (!_NameToCitizenProp.TryGetValue(propName, out var group))
					{
						group = new List<GameObject>();
						_NameToCitizenProp.Add(propName, group);
					}
					group.Add(citizenProp);
				}
				return _NameToCitizenProp;
			}
		}

		public PCCitizen Citizen { get; private set; }
		
		public bool IsActive { get; private set; }
		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		///	Serizliaed members

		[SerializeField] public PCCitizen.EGender Gender;
		
		public Animator SkinnedMeshAnimator;
		
		[SerializeField][Searchable]
		public List<Renderer> MeshRenderersToUpdateTribeColors = new List<Renderer>();
		//--------------------------------------------------------------------------
		
		[SerializeField] private SerializableDictionary<ItemCategory, InventoryItemsListHolder> ItemsDefinitions = new SerializableDictionary<ItemCategory, InventoryItemsListHolder>();
		public SerializableDictionary<string, GameObject> ResourceIdToObject = new SerializableDictionary<string, GameObject>();
		public SerializableDictionary<string, GameObjectsListHandler> AnimationIdToGameObjects = new();
		
		public List<GameObject> AllCitizenProps = new List<GameObject>();

		/// <summary>
		/// Independent prop state. The prop's local pose is saved when it is taken over, so
		/// ActivateIndependentProp can put it back on release.
		/// </summary>
		private Animator CurrentlyActivatedIndependentProp;
		private bool ShouldIndependentPropMoveWithCitizen;
		private Vector3 OriginalIndependentPropPosition;
		private Quaternion OriginalIndependentPropRotation;
		/// <summary>
		/// Building props this inventory hid. They are re-shown at the start of the next
		/// DeactivateBuildingProps call.
		/// </summary>
		private List<GameObject> DeactivatedBuildingProps = new();
		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		public PCCitizenVisualInventory Archetype;
		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		private void Awake()
		{
			// ToDictionary throws if two animator parameters share a name.
			AnimatorParametersHelper = SkinnedMeshAnimator.parameters.ToDictionary(p => p.name, p => p);
		}
		public void Initialize()
		{
		}

		/// <summary>
		/// Copies this object's world position and rotation onto the independent prop, but only
		/// when the active animation node asked for the prop to follow the citizen.
		/// </summary>
		public void TryUpdateCurrentlyActivatedIndependentProp()
		{
			if (ShouldIndependentPropMoveWithCitizen && CurrentlyActivatedIndependentProp != null)
			{
				var independentPropTransform = CurrentlyActivatedIndependentProp.transform;
				independentPropTransform.position = transform.position;
				independentPropTransform.rotation = transform.rotation;
			}
		}
		/// <summary>
		/// IsActive becomes true even when PrepareItems returns false for a gender mismatch, in
		/// which case the object has been hidden.
		/// </summary>
		public void Activate(PCCitizen citizen)
		{
			Citizen = citizen;
	
			if (Citizen)
				Citizen.LastActiveVisualInventories.Add(this);

			if (!SkinnedMeshAnimator.enabled)
				SkinnedMeshAnimator.enabled = true;

			PrepareItems(Citizen);
			
			IsActive = true;
		}
		
		/// <summary>
		/// Prop cleanup runs only while the animator is enabled. Passing null restores hidden
		/// building props, hides every citizen prop and releases the independent prop.
		/// </summary>
		public void Deactivate()
		{
			Citizen?.LastActiveVisualInventories.Remove(this);
			if (SkinnedMeshAnimator.enabled)
			{
				ActivateCitizenProps(null);
				DeactivateBuildingProps(null);
				ActivateIndependentProp(null);
			}
			Citizen = null;

			IsActive = false;
		}
		void OnDestroy()
		{
			Deactivate();
		}

		#region Animations related
		/// <summary>
		/// Merges into the existing map and never drops entries for animations missing from the
		/// input. A prop already listed is not added twice. The final pass removes destroyed
		/// objects, which the earlier null check does not catch.
		/// </summary>
		public void UpdateAnimationIdToGameObjects(IReadOnlyDictionary<string, PCCitizensViewController.ListOfPropNames> animationIdToPropNames)
		{
			foreach (KeyValuePair<string, PCCitizensViewController.ListOfPropNames> keyValuePair in animationIdToPropNames)
			{
				var animationID = keyValuePair.Key;
				foreach(var propNames in keyValuePair.Value.PropNames)
				{
					if(NameToCitizenProp.TryGetValue(propNames, out var propObjects))
					{
						ForEachPropObjects();
						continue;

						void ForEachPropObjects()
						{
							for (int i = 0, n = propObjects.Count; i < n; ++i)
							{
								var propObject = propObjects[i];
								if (propObject is null)
									continue;
								
								if (!AnimationIdToGameObjects.TryGetValue(animationID, out var gameObjectList))
								{
									gameObjectList = new GameObjectsListHandler();
									AnimationIdToGameObjects.Add(animationID, gameObjectList);
								}
								if (!gameObjectList.Contains(propObject))
								{
									gameObjectList.Add(propObject);
								}
							}
						}
					}
				}
			}

			foreach (var keyValuePair in AnimationIdToGameObjects)
			{
				keyValuePair.Value.RemoveAll(o => !o);
			}
		}
		
		public void UpdateResourceIdToPrefab(IReadOnlyDictionary<string, GameObject> resourceIdToObject)
		{
		}
		#endregion

		/// <summary>
		/// Returns false for a null citizen or a gender mismatch. Categories with no definition are
		/// left untouched. For example, with Inventory [2, ...], the first category hides all its
		/// items and dependents, then shows item 2 and its dependents. An index beyond the category
		/// list throws ArgumentOutOfRangeException.
		/// </summary>
		public bool PrepareItems(PCCitizen citizen)
		{
			if(citizen == null)
				return false;

			Citizen = citizen;
			
			if (citizen.Gender != Gender)
			{
				gameObject.TrySetActive(false);
				return false;
			}
			
			gameObject.TrySetActive(true);
			
			var enumValues = EnumHelpers<ItemCategory>.GetValues();

			int[] itemCategoryId = null;
			// An empty inventory is generated once and stored back on the citizen, so later
			// activations reuse the same look.
			if (citizen.Inventory == null || citizen.Inventory.Length == 0)
			{
				itemCategoryId = GenerateItemSet(enumValues);
				citizen.SetInventory(itemCategoryId);
			}
			else
			{
				itemCategoryId = citizen.Inventory;
			}
			
			for (var i = 0; i < itemCategoryId.Length; i++)
			{
				var itemCategory = enumValues[i + 1];
				if (ItemsDefinitions.TryGetValue(itemCategory, out var category))
				{
					foreach (var potentialItem in category.InventoryItems)
					{
						if (potentialItem.DependentObjects != null)
						{
							foreach (var dependentObject in potentialItem.DependentObjects)
							{
								if (dependentObject)
									dependentObject.TrySetActive(false);
							}
						}
						
						if (potentialItem.Item)
							potentialItem.Item.TrySetActive(false);
					}

					var item = category.InventoryItems[itemCategoryId[i]];
					if (item.DependentObjects != null)
					{
						foreach (var dependentObject in item.DependentObjects)
						{
							if (dependentObject)
								dependentObject.TrySetActive(true);
						}
					}
					var itemObject = item.Item;
					if (itemObject != null)
						itemObject.TrySetActive(true);
				}
			}

			return true;
		}
		
		/// <summary>
		/// Re-shows the previous set first, then hides the node's props. With null, it only
		/// restores.
		/// </summary>
		public void DeactivateBuildingProps(ModStructureCitizenAnimationNode animationNode)
		{
			foreach (var gameObject in DeactivatedBuildingProps)
				gameObject.SetActive(true);
			DeactivatedBuildingProps.Clear();

			if (animationNode != null)
			{
				foreach (var prefab in animationNode.BuildingPropsToDeactivate)
				{
					prefab.SetActive(false);
				}
				DeactivatedBuildingProps.AddRange(animationNode.BuildingPropsToDeactivate);
			}
		}
		
		public void ActivateCitizenProps(ModStructureCitizenAnimationNode animationNode)
		{
			// Every named group is set. Only names listed by the node become active, so a null
			// node or an empty list hides all citizen props.
			bool activateProps = animationNode is not null && !animationNode.CitizenPropNames.IsNullOrEmpty();
			foreach (var pair in NameToCitizenProp)
			{
				bool active = activateProps && animationNode.CitizenPropNames.Contains(pair.Key);
				TrySetActivePropObjects();
				continue;

				void TrySetActivePropObjects()
				{
					var group = pair.Value;
					for (int i = 0, n = group.Count; i < n; ++i)
						group[i].TrySetActive(active);
				}
			}
		}
		
		/// <summary>
		/// An unknown name is ignored.
		/// </summary>
		public void SetCitizenPropVisible(string propName, bool active)
		{
			if (!NameToCitizenProp.TryGetValue(propName, out var group))
				return;

			for (int i = 0, n = group.Count; i < n; ++i)
				group[i].TrySetActive(active);
		}
		
		/// <summary>
		/// Releases the old prop first (Action false, local pose restored). The new prop's local
		/// pose is captured after Action is set but before
		/// TryUpdateCurrentlyActivatedIndependentProp can move it.
		/// </summary>
		public void ActivateIndependentProp(ModStructureCitizenAnimationNode animationNode)
		{
			if (CurrentlyActivatedIndependentProp != null)
			{
				CurrentlyActivatedIndependentProp.SetBool(IndependentPropActionParameter, false);
				CurrentlyActivatedIndependentProp.transform.localPosition = OriginalIndependentPropPosition;
				CurrentlyActivatedIndependentProp.transform.localRotation = OriginalIndependentPropRotation;
				CurrentlyActivatedIndependentProp = null;
				ShouldIndependentPropMoveWithCitizen = false;
			}
			
			if (animationNode != null && animationNode.IndependentProp != null)
			{
				CurrentlyActivatedIndependentProp = animationNode.IndependentProp;
				CurrentlyActivatedIndependentProp.SetBool(IndependentPropActionParameter, true);
				ShouldIndependentPropMoveWithCitizen = animationNode.ShouldIndependentPropMoveWithCitizen;
				OriginalIndependentPropPosition = CurrentlyActivatedIndependentProp.transform.localPosition;
				OriginalIndependentPropRotation = CurrentlyActivatedIndependentProp.transform.localRotation;
			}
		}
		
		/// <summary>
		/// An unknown animation name is ignored.
		/// </summary>
		public void ChangeAnimationAssociatedPropsActivity(string animationName, bool shouldBeActive)
		{
			if (AnimationIdToGameObjects.TryGetValue(animationName, out var group))
			{
				group.SetActive(shouldBeActive);
			}
		}
		//--------------------------------------------------------------------------

		int[] GenerateItemSet(ItemCategory[] enumValues)
		{
			int[] itemCategoryId = new int[enumValues.Length - 1];
			
			HashSet<GameObject> incompatibleItems = new HashSet<GameObject>();
			ItemCategory incompatibleCategories = 0;
			
			for (var i = 0; i < enumValues.Length - 1; i++)
			{
				var itemCategory = enumValues[i + 1];
				if ((incompatibleCategories & itemCategory) == 0 && ItemsDefinitions.TryGetValue(itemCategory, out var category))
				{
					var potentialItems = category.InventoryItems.Where(invItem => !incompatibleItems.Contains(invItem.Item))
						.ToList();

					if (potentialItems.Count == 0)
						continue;
					
					var pickedItem = potentialItems.GetRandomElement();

					if (pickedItem.IncompatibleItems != null)
					{
						incompatibleItems.AddRange(pickedItem.IncompatibleItems);
					}

					incompatibleCategories |= pickedItem.IncompatibleCategory;
					
					// IndexOf searches the full list, not the filtered one, so the index matches
					// the lookup in PrepareItems.
					itemCategoryId[i] = category.InventoryItems.IndexOf(pickedItem);
				}
			}

			return itemCategoryId;
		}

		//--------------------------------------------------------------------------
		
		void AddAllCitizenPropsToLODGroup()
		{
			LODGroup lodGroup = GetComponent<LODGroup>();
			if (!lodGroup)
				return;

			var lods = lodGroup.GetLODs();

			foreach (var props in AllCitizenProps)
			{
				MeshRenderer[] meshRenderers = props.GetComponentsInChildren<MeshRenderer>(true);
				for (int lodId = 0; lodId < 2 && lodId < lods.Length; ++lodId)
				{
					var lodRenderers = new List<Renderer>(lods[lodId].renderers);
					foreach (var meshRenderer in meshRenderers)
					{
						if (!lodRenderers.Contains(meshRenderer))
							lodRenderers.Add(meshRenderer);
					}

					lods[lodId].renderers = lodRenderers.ToArray();
				}
			}

			lodGroup.SetLODs(lods);
		}

		//--------------------------------------------------------------------------

		public void OptimizeLODs()
		{
			const int freezingFrame = 10;

			//	set animations clip to the last frame and pause animator
			gameObject.SetActive(true);
			SkinnedMeshAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			SkinnedMeshAnimator.SetTrigger("Idle");

			SkinnedMeshAnimator.Update(freezingFrame);

			LODGroup lodGroup = GetComponent<LODGroup>();
			// Read before SetLODs and written back after, so the group keeps its original size.
			float bounds = lodGroup.size;

			var lods = lodGroup.GetLODs();
			int lastIdx = lods.Length - 1;
			var lod = lods[lastIdx];
			
			//	hide all skinned mesh renderers
			var renderers = lod.renderers;
			var newRenderers = renderers.ToList();
			for (int i = 0, n = renderers.Length; i < n; ++i)
			{
				var renderer = renderers[i];
				var skinnedMeshRenderer = renderer.GetComponent<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer != null)
				{
					// GetComponentInChildren also checks the object itself. A later run finds the
					// child created here and rebakes into its existing mesh.
					var meshFilter = skinnedMeshRenderer.GetComponentInChildren<MeshFilter>();
					var meshRenderer = skinnedMeshRenderer.GetComponentInChildren<MeshRenderer>();

					if (!meshFilter)
					{
						GameObject go = new GameObject(skinnedMeshRenderer.name);
						go.transform.parent = skinnedMeshRenderer.transform;
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						go.transform.localRotation = Quaternion.identity;

						meshFilter = go.AddComponent<MeshFilter>();
						if (!meshRenderer)
							meshRenderer = go.AddComponent<MeshRenderer>();

						meshRenderer.sharedMaterial = skinnedMeshRenderer.sharedMaterial;
						meshRenderer.shadowCastingMode = skinnedMeshRenderer.shadowCastingMode;
					}
					
					if(meshRenderer)
					{
						if (!newRenderers.Contains(meshRenderer))
						{
							newRenderers.Add(meshRenderer);
						}
						// A baked copy joins the tribe color list only when its skinned source is
						// in that list.
						if (MeshRenderersToUpdateTribeColors.Contains(skinnedMeshRenderer) && !MeshRenderersToUpdateTribeColors.Contains(meshRenderer))
							MeshRenderersToUpdateTribeColors.Add(meshRenderer);
					}
					

					if (!meshFilter.sharedMesh)
					{
						var mesh = new Mesh();
						mesh.name = skinnedMeshRenderer.sharedMesh.name;
						meshFilter.sharedMesh = mesh;
					}
					// BakeMesh with useScale true includes the renderer's scale in the baked
					// vertices.
					skinnedMeshRenderer.BakeMesh(meshFilter.sharedMesh, true);

					skinnedMeshRenderer.enabled = false;
				}
			}
			lod.renderers = newRenderers.ToArray();

			lods[lastIdx] = lod;
			lodGroup.SetLODs(lods);
			lodGroup.size = bounds;

			//	reactivate animator
			SkinnedMeshAnimator.cullingMode = AnimatorCullingMode.CullCompletely;
			gameObject.SetActive(false);
		}
	}
}
