/*
 * Declares a MonoBehaviour holding a source prefab reference and a target building asset
 * reference.
 */
using UnityEngine;

namespace PC.WorldView {
    public class PCWorldViewModuleEventsHandler : MonoBehaviour{
        GameObject SourcePrefabAsset;
        PCBuildingAsset TargetBuildingAsset;
        
    }
}
