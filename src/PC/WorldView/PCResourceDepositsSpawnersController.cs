/*
 * Builds world-view objects for resource deposit spawners and shares shoreline material clones
 * among them. Start either builds views at once or waits for the game-ready event. The build pass
 * creates a view for each spawner already in the spawners manager's state, then subscribes to
 * spawners created later. Each view is spawned from its asset's area-effect prefab at the tile
 * centre, raised to shallow-water height and parented here. It is then initialized with this
 * controller so it can fetch cached material clones through
 * CreateOrGetMaterialInstanceForShorelineTexture.
 */
using System.Collections.Generic;
using UnityEngine;
using VM;
using Zenject;

namespace PC.WorldView {
    public class PCResourceDepositsSpawnersController: MonoBehaviour {
        [Header("Injects")]
        [Inject]
        [SerializeField]
        private GenericMonoFactory GenericFactory;
        [Inject]
        [SerializeField]
        public IGameManager GameManager;
        [Inject]
        [SerializeField]
        private PCResourceDepositSpawnersManager ResourceDepositSpawnersManager;
        [Inject]
        [SerializeField]
        public PCWaterManager WaterManager;
        [Inject]
        [SerializeField]
        public PC.TerrainGrid.PCTerrainGridManager TerrainGridManager;
        [SerializeField]
        public PC.TerrainGrid.PCTerrainGridController TerrainGridController;
        [SerializeField]
        public PC.TerrainGrid.PCTerrainGridSelectionController TerrainGridSelectionController;
        
        [SerializeField]
        private HashSet<PCWorldViewResourceDepositsSpawner> CreatedSpawners = new HashSet<PCWorldViewResourceDepositsSpawner>();
        /// <summary>
        /// Two-level cache that maps a shoreline texture, then an original material, to its clone;
        /// it is created lazily on the first lookup.
        /// </summary>
        private Dictionary<Texture2D, Dictionary<Material, Material>> ShorelineTextureToMaterialsCache;
        
        private void Start() {
            // Waits for the ready event only when the game is not ready and is either
            // uninitialized or loading a save. A ready game, or an initialized game that is not
            // loading, builds views immediately.
            if (!GameManager.IsGameReadyToPlay()) {
                if (!GameManager.IsGameInitialized() || GameManager.IsGameLoadingFromSave()) {
                    GameManager.EventGameReadyToPlay += OnGameStartedOrLoaded;
                    return;
                }
            }

            OnGameStartedOrLoaded();
        }
        
        private void OnDestroy() {
            // Removing a handler that was never added is harmless, so this runs whichever branch
            // Start took.
            GameManager.EventGameReadyToPlay -= OnGameStartedOrLoaded;
        }
        private void OnGameStartedOrLoaded() {
            foreach (var spawner in this.ResourceDepositSpawnersManager.GetState().Spawners) {
                CreateResourceDepositSpawnerView(spawner);
            }

            // Existing spawners come from the state list above; this event adds views for spawners
            // created afterwards.
            this.ResourceDepositSpawnersManager.GetState().EventNonSerializedSpawnerCreated += OnResourceDepositSpawnerCreated;
        }
        private void OnResourceDepositSpawnerCreated(PCSpawnerInstance spawner) {
            CreateResourceDepositSpawnerView(spawner);
        }
        private void CreateResourceDepositSpawnerView(PCSpawnerInstance spawner) {
            // A spawner gets no view if its data is not resource-deposit data, its asset has no
            // prefab, or its prefab lacks the view component.
            PCResourceDepositSpawnerDataInstance resourceDepositSpawnerData = spawner.ProvideData as PCResourceDepositSpawnerDataInstance;
            if (resourceDepositSpawnerData == null) {
                return;
            }
            var spawnerPrefab = resourceDepositSpawnerData.SpawnerAsset.AreaEffectPrefab;
            if (!spawnerPrefab) {
                return;
            }
            var worldViewController = spawnerPrefab.GetComponent<PCWorldViewResourceDepositsSpawner>();
            if (!worldViewController) {
                return;
            }
            
            var spawnerPosition = spawner.PositionTile.CenterPosition;
            // Height comes from the water level rather than the tile, so the view sits at
            // shallow-water height.
            spawnerPosition.y = WaterManager.ShallowWaterLevel;
            var availabilityArea = GenericFactory.Create(worldViewController, 
                                                         spawnerPosition, 
                                                         Quaternion.identity, 
                                                         transform);
            availabilityArea.Initialize(spawner as PCResourceDepositSpawnerInstance, this);
            
            CreatedSpawners.Add(availabilityArea);
        }

        public bool CreateOrGetMaterialInstanceForShorelineTexture(Texture2D shorelineTexture, string context, Material originalMaterial, out Material materialInstance){
            if (ShorelineTextureToMaterialsCache == null) {
                ShorelineTextureToMaterialsCache = new Dictionary<Texture2D, Dictionary<Material,Material>>();
            }
            // The original is the fallback output, so callers still receive a usable material on a
            // false return.
            materialInstance = originalMaterial;

            if(shorelineTexture is null || originalMaterial is null) {
                return false;
            }

            var originalMaterialName = originalMaterial.name;
            if (!ShorelineTextureToMaterialsCache.TryGetValue(shorelineTexture, out var materialByTexture)) {
                materialByTexture = new Dictionary<Material, Material>();
                ShorelineTextureToMaterialsCache.Add(shorelineTexture, materialByTexture);
            }
            // A clone is made once per texture and original pair; later calls with the same pair
            // return it and still report true. For example, two spawners in one section that share
            // material M get the same clone, named from the first caller's context, such as "@M
            // [SectionA]".
            if (!materialByTexture.TryGetValue(originalMaterial, out materialInstance)) {
                materialInstance = Instantiate(originalMaterial);
                materialInstance.name = "@" + originalMaterialName + " [" + context + "]";
                materialByTexture.Add(originalMaterial, materialInstance);
            }
            
            return true;
        }
    }
}
