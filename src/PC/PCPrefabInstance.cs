/*
 * Caches the components and flags of a placed prefab copy, filled by SetupInstance. SetupInstance
 * stores the source prefab, prepares nested world-view buildings, collects renderers and
 * colliders, disables every collider, and derives its flags from the source prefab. Until it runs,
 * the non-serialized IsBuildingOrRuins stays false and the other properties hold whatever was
 * serialized.
 */
using System.Collections.Generic;
using PC.WorldView;
using UnityEngine;

namespace PC
{
    public class PCPrefabInstance : MonoBehaviour
    {
        [field: SerializeField]
        public Transform ObjectTransform { get; private set; }
        [field: SerializeField]
        public List<Renderer> ObjectRenderers { get; private set; }
        [field: SerializeField]
        public List<Collider> ObjectColliders { get; private set; }
        [field: SerializeField]
        public GameObject SourcePrefab { get; private set; }
        
        [field: SerializeField]
        public PCWorldViewBuilding[] WorldViewBuildings { get; private set;  }
        [field: SerializeField]
        public PrefabModificatorComponent PrefabModificator { get;  private set; }
        [field: SerializeField]
        public PCWorldViewBridgeVisualController BridgeVisualController { get; private set; }
        [field: SerializeField]
        public PCVisibleObjectPrefabProperties PrefabProperties { get; private set; }

        public bool IsBuildingOrRuins { get; private set; }
        
        [field: SerializeField]
        public bool IsPrimitive { get; private set; }
        
        [field: SerializeField]
        public bool ShouldOverrideMaterial { get; private set; }
        
        [field: SerializeField]
        public int Width { get; private set; }
        
        [field: SerializeField]
        public int Length { get; private set; }

        [field: SerializeField]
        public Color PrimitiveColor { get; private set; }

        public void SetupInstance(GameObject sourcePrefab)
        {
            ObjectTransform = transform;
            SourcePrefab = sourcePrefab;
            WorldViewBuildings = ObjectTransform.GetComponentsInChildren<PCWorldViewBuilding>();
            // Each nested world-view building gets an empty mode and its built appearance.
            foreach (PCWorldViewBuilding worldViewBuilding in WorldViewBuildings)
            {
                worldViewBuilding.SetMode("");
                worldViewBuilding.ShowBuilded();
            }                        
            PrefabModificator =  ObjectTransform.GetComponent<PrefabModificatorComponent>();
            BridgeVisualController = ObjectTransform.GetComponent<PCWorldViewBridgeVisualController>();
            // Inactive children are included in both lists, so components that are currently
            // switched off are still tracked.
            ObjectRenderers =
                new List<Renderer>(ObjectTransform.GetComponentsInChildren<Renderer>(includeInactive: true));
            ObjectColliders =
                new List<Collider>(ObjectTransform.GetComponentsInChildren<Collider>(includeInactive: true));
            foreach (Collider col in ObjectColliders)
            {
                // Every collider found, active or not, starts disabled.
                col.enabled = false; 
            }

            // A case-sensitive substring test on the source prefab's name: "OldRuinsWall" matches,
            // "building_a" does not.
            IsBuildingOrRuins = SourcePrefab.name.Contains("Building") || SourcePrefab.name.Contains("Ruins");
            PrefabProperties = SourcePrefab.GetComponent<PCVisibleObjectPrefabProperties>();
            // Without PCVisibleObjectPrefabProperties, the prefab counts as not primitive.
            IsPrimitive = PrefabProperties ? PrefabProperties.IsPrimitive : false;
            // Primitives always override. Otherwise the prefab must lack the NotEditable hide
            // flag, must not be marked as textured, and must carry no
            // VisualObjectsModificatorComponent.
            ShouldOverrideMaterial = IsPrimitive ||
                                     ((sourcePrefab.hideFlags & HideFlags.NotEditable) == 0 &&
                                      !(PrefabProperties && PrefabProperties.IsTexturedPrefab) &&
                                      (!sourcePrefab.GetComponent<VisualObjectsModificatorComponent>()));
        }
    }

}
