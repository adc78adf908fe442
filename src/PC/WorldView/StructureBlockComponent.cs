using System;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A structure the map places (a building, a deposit, a road piece): its archetype and
    /// model where it lies; at the game's start it becomes a structure of the world, whose
    /// view takes over its model.
    /// </summary>
    public class StructureBlockComponent : MonoBehaviour
    {
        /// <summary>
        /// The model of the block and its instance in the scene.
        /// </summary>
        public class BlockVisualData
        {
            public GameObject VisualPrefab;
            public Transform VisualObjectTransform;

            public static implicit operator bool(BlockVisualData data) => data != null;
        }

        public PCBuilding Building;
        public GameObject Prefab;
        public int RotationIndex;

        protected PCStructureInstance RelatedStructure;

        public BlockVisualData VisualData { get; private set; }
        public Vector3 SnappedPosition { get; set; }
        public int Layer { get; private set; }

        /// <summary>
        /// Raised once, just before the structure's view is made.
        /// </summary>
        public event Action BeforeCreatingViewEvent;

        public PCStructureInstance GetRelatedStructureInstance() => RelatedStructure;

        public Vector2Int GetSize() => Building ? Building.GetSize() : Vector2Int.one;

        public bool PrefabUseLegacyWorldScale() => Building && Building.PrefabUseLegacyWorldScale();

        /// <summary>
        /// Makes the block's structure, built, where the block lies.
        /// </summary>
        public virtual void PrepareForGame()
        {
            var controller = FindObjectOfType<PCWorldObjectController>();
            if (!Building || !controller)
            {
                return;
            }
            var content = controller.CreateNewStructure(Building, SnappedPosition, RotationIndex, 0, 0f, true, deductResources: false);
            RelatedStructure = content.GetStructureInstance();
            RelatedStructure.EventNonSerializedBeforeCreatingView += () => BeforeCreatingViewEvent?.Invoke();
        }

        public void Refresh()
        {
            if (!VisualData)
            {
                RecreateVisualData();
            }
        }

        public void RecreateVisualData()
        {
            var prefab = Prefab ? Prefab : Building ? Building.GetPrefab() : null;
            VisualData = prefab ? new BlockVisualData { VisualPrefab = prefab } : null;
        }

        /// <summary>
        /// Puts the block's model into the scene under it.
        /// </summary>
        public void RefreshModel()
        {
            if (!VisualData || !VisualData.VisualPrefab)
            {
                return;
            }
            VisualData.VisualObjectTransform = Instantiate(VisualData.VisualPrefab, transform).transform;
        }

        public void RefreshLayer(bool highlighted)
        {
            Layer = highlighted ? 1 : 0;
            if (VisualData && VisualData.VisualObjectTransform)
            {
                foreach (var child in VisualData.VisualObjectTransform.GetComponentsInChildren<Transform>(true))
                {
                    child.gameObject.layer = Layer;
                }
            }
        }
    }
}
