/*
 * Prepares a spawned deposit spawner view to sample its section's shoreline map. Initialize
 * collects the child mesh renderers and swaps each material for a clone from the controller's
 * cache, keyed by the section's shoreline texture. It then sets the shoreline keyword, terrain
 * size, shoreline map and map scale on that clone.
 */
using UnityEngine;

namespace PC.WorldView {
    public class PCWorldViewResourceDepositsSpawner: MonoBehaviour {
        private PCResourceDepositSpawnerInstance SpawnerInstance;
        private MeshRenderer[] MeshRenderers;
        
        public void Initialize(PCResourceDepositSpawnerInstance spawnerInstance, PCResourceDepositsSpawnersController spawnersController) {
            SpawnerInstance = spawnerInstance;

            this.MeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            var sectionController = spawnerInstance.PositionTile.ParentSection;
            var shorelineTexture = sectionController.WaterShorelineTexture;
            // Terrain size comes from the terrain grid manager singleton, read through its
            // state-typed instance.
            var terrainSize = (PCManagerWithState<PC.TerrainGrid.PCTerrainGridManagerState>.Instance as PC.TerrainGrid.PCTerrainGridManager).TerrainSize;
            string shorelineTextureName = "";
            Vector2 shorelineTextureSize = Vector3.zero;
            if (shorelineTexture) {
                // The section name becomes the clone's context, which gives names such as "@M
                // [SectionName]".
                shorelineTextureName = sectionController.name;
                // The scale is the texture's pixel size, so a 512 by 256 map gives (512, 256);
                // without a map it stays zero.
                shorelineTextureSize = new Vector2(shorelineTexture.width, shorelineTexture.height);
            }
            
            foreach (var meshRenderer in MeshRenderers) {
                // The sharedMaterials getter returns a copy, so edits take effect only when the
                // array is assigned back below.
                var sharedMaterials = meshRenderer.sharedMaterials;
                bool hasChanges = false;
                for (int matIndex = sharedMaterials.Length - 1; matIndex >= 0; matIndex--) {
                    // A false return leaves the slot untouched, which happens when the texture or
                    // material is null.
                    if(spawnersController.CreateOrGetMaterialInstanceForShorelineTexture(shorelineTexture, 
                                                                                         shorelineTextureName, 
                                                                                         sharedMaterials[matIndex], 
                                                                                         out var materialInstance)){
                        hasChanges = true;
                        if (shorelineTexture) {
                            materialInstance.EnableKeyword(ShaderPropertyIDs.HAS_SHORELINE_MAP_ON_KEYWORD);
                        }else {
                            materialInstance.DisableKeyword(ShaderPropertyIDs.HAS_SHORELINE_MAP_ON_KEYWORD);
                        }
                        materialInstance.SetFloat(ShaderPropertyIDs.TerrainSize, terrainSize);
                        materialInstance.SetTexture(ShaderPropertyIDs.ShorelineMap, shorelineTexture);
                        materialInstance.SetTextureScale(ShaderPropertyIDs.ShorelineMap, shorelineTextureSize);
                        sharedMaterials[matIndex] = materialInstance;
                    }
                }
                // Renderers with no replaced slot are not reassigned.
                if (hasChanges) {
                    meshRenderer.sharedMaterials = sharedMaterials;
                }
            }
        }
    }
}
