using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.GameEvents;
using PC.Laws;
using PC.Logistics;
using PC.Onboarding;
using PC.Quests;
using PC.SaveLoad;
using PC.Scenarios;
using PC.StoryChapters;
using PC.TechTree;
using PC.TerrainGrid;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace PC
{
    /// <summary>
    /// Sets up a game, new or from a save, raises the game's life-cycle events in order
    /// (starting, loaded, ready to play; game over when its last citizen dies) and saves, loads
    /// and leaves it.
    /// </summary>
    public class PCGameManager : IGameManager
    {
        [Inject] private PCTimeManager TimeManager;
        [Inject] private PCScenarioManager ScenarioManager;
        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private PCLawManager LawManager;
        [Inject] private PCGameEventsManager GameEventsManager;
        [Inject] private PCQuestManager QuestManager;
        [Inject] private PCStoryChaptersManager StoryChaptersManager;
        [Inject] private PCOnboardingSequenceManager OnboardingSequenceManager;
        [Inject] private PCTerrainGridManager TerrainGridManager;
        [Inject] private PCLogisticManager LogisticManager;
        [Inject] private PCDepositGroupManager DepositGroupManager;
        [Inject] private PCClusterManager ClusterManager;
        [Inject] private PCCitizenManager CitizenManager;
        [Inject] private PCCitizenInfluenceManager CitizenInfluenceManager;
        [Inject] private PCResourceManager ResourceManager;
        [Inject] private PCResourceDepositManager ResourceDepositManager;
        [Inject] private PCResourceDepositSpawnersManager DepositSpawnersManager;
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCWorldObjectController WorldObjectController;
        [Inject] private PCTerrainGridController TerrainGridController;
        [Inject] private PCCoroutineManager CoroutineManager;

        private readonly HashSet<UnityEngine.Object> SaveBlockingElements = new HashSet<UnityEngine.Object>();
        private bool Initialized;
        private bool Started;
        private bool ReadyToPlay;
        private bool LoadingFromSave;
        private bool Disposing;
        private bool Saving;

        public event Action EventGameStarting;
        public event Action EventGameLoaded;
        public event Action EventGameReadyToPlay;
        public event Action EventGameOver;
        public event Action EventBeforeGameSaved;
        public event Action EventAfterGameSaveCompleted;

        /// <summary>
        /// The scene that holds the game, and the title scene with the main menu.
        /// </summary>
        public const string GameScene = "Game";
        public const string MainMenuScene = "MainMenu";

        public string GetQuickSaveID => "QuickSave";

        public bool IsGameInitialized() => Initialized;
        public bool IsGameStarted() => Started;
        public bool IsGameReadyToPlay() => ReadyToPlay;
        public bool IsGameLoadingFromSave() => LoadingFromSave;
        public bool IsGameDisposing() => Disposing;
        public bool HasActiveLoadingScreen() => LoadingFromSave;
        public bool CanSave() => ReadyToPlay && !Disposing && !Saving && SaveBlockingElements.Count == 0;

        public void RemoveOnGameReadyToPlayListenerIfWasInvoked(Action listener)
        {
            if (ReadyToPlay)
            {
                EventGameReadyToPlay -= listener;
            }
        }

        public void StartBlockSaveByElement(UnityEngine.Object element) => SaveBlockingElements.Add(element);

        public void StopBlockSaveByElement(UnityEngine.Object element) => SaveBlockingElements.Remove(element);

        /// <summary>
        /// Sets up a new game and raises its events up to <see cref="EventGameReadyToPlay"/>.
        /// </summary>
        public void StartNewGame() => SetUpGame(new PCGameSaveData());

        /// <summary>
        /// Saves the game under the given id: <see cref="EventBeforeGameSaved"/> now, the file
        /// written at the end of the frame, <see cref="EventAfterGameSaveCompleted"/> the frame
        /// after; false when saving is not allowed now.
        /// </summary>
        public bool Save(string saveId)
        {
            if (!CanSave())
            {
                return false;
            }
            Saving = true;
            EventBeforeGameSaved?.Invoke();
            CoroutineManager.CreateCoroutine(WriteSave(saveId));
            return true;
        }

        private IEnumerator WriteSave(string saveId)
        {
            yield return new WaitForEndOfFrame();
            var state = TimeManager.GetState();
            var saveData = new PCGameSaveData { CurrentTick = state.CurrentTick, CurrentTime = state.CurrentTime };
            foreach (var managerState in GetManagerStates())
            {
                saveData.AddState(managerState);
            }
            foreach (var resource in ResourceManager.Resources.Where(r => r && r.Asset))
            {
                saveData.Resources[resource.GetId()] = resource.Amount;
            }
            saveData.Mods.AddRange(PC.Mods.PCModsManager.Instance.ModNames);
            saveData.Structures.AddRange(BuildingManager.GetState().CreatedStructures.Structures.Where(s => s && !s.WasDisposed()).Select(PCStructureSaveData.Create));
            saveData.Write(saveId);
            yield return null;
            Saving = false;
            EventAfterGameSaveCompleted?.Invoke();
        }

        /// <summary>
        /// The state objects in which the game's managers keep what they run on.
        /// </summary>
        private IEnumerable<ScriptableObject> GetManagerStates() => new ScriptableObject[]
        {
            TimeManager.GetState(), ScenarioManager.GetState(), TechTreeManager.GetState(), LawManager.GetState(), GameEventsManager.GetState(),
            QuestManager.GetState(), StoryChaptersManager.GetState(), OnboardingSequenceManager.GetState(), TerrainGridManager.GetState(),
            LogisticManager.GetState(), DepositGroupManager.GetState(), ClusterManager.GetState(), CitizenManager.GetState(), BuildingManager.GetState()
        };

        /// <summary>
        /// Leaves the running game, or the main menu for the game's scene, and sets up the game
        /// saved under the given id; with no such save the game stays as it is.
        /// </summary>
        public void Load(string saveId)
        {
            if (!System.IO.File.Exists(PCGameSaveData.GetPath(saveId)))
            {
                return;
            }
            var saveData = PCGameSaveData.Read(saveId);
            EndGame();
            SceneManager.LoadScene(GameScene);
            LoadingFromSave = true;
            SetUpGame(saveData);
        }

        /// <summary>
        /// Leaves the running game for the main menu's scene.
        /// </summary>
        public void LoadMainMenu()
        {
            EndGame();
            SceneManager.LoadScene(MainMenuScene);
        }

        public void ExitGame()
        {
            PCGameController.wasApplicationQuit = true;
            EndGame();
            Application.Quit();
        }

        private void SetUpGame(PCGameSaveData saveData)
        {
            PCGameController.gameReloadingOrQuitting = false;
            PCGameController.isDuringGame = true;
            TimeManager.StartTime(saveData.CurrentTick, saveData.CurrentTime);
            SetUpContent(saveData);
            Initialized = true;
            Started = true;
            EventGameStarting?.Invoke();
            if (LoadingFromSave)
            {
                EventGameLoaded?.Invoke();
            }
            ReadyToPlay = true;
            EventGameReadyToPlay?.Invoke();
            LoadingFromSave = false;
            CitizenManager.GetState().EventCitizenDied -= OnCitizenDied;
            CitizenManager.GetState().EventCitizenDied += OnCitizenDied;
        }

        private void OnCitizenDied(PCCitizen citizen)
        {
            if (ReadyToPlay && CitizenManager.GetState().Citizens.Count == 0)
            {
                EventGameOver?.Invoke();
            }
        }

        /// <summary>
        /// Each manager sets up its part of a game from data/: progression first, then the island,
        /// the buildings (whose state the others then watch), its first district with the tribes'
        /// citizens, resources; then what a save holds is put back (the values of the managers'
        /// states and the structures standing, a construction that had not taken its materials
        /// waiting for them again), or in a new game the deposits, deposit spawners
        /// and buildings the map places.
        /// </summary>
        private void SetUpContent(PCGameSaveData saveData)
        {
            ScenarioManager.SetUpNewGame();
            TechTreeManager.SetUpNewGame();
            LawManager.SetUpNewGame();
            GameEventsManager.SetUpNewGame();
            QuestManager.SetUpNewGame();
            StoryChaptersManager.SetUpNewGame();
            OnboardingSequenceManager.SetUpNewGame();
            TerrainGridManager.SetUpNewGame();
            BuildingManager.SetUpNewGame();
            LogisticManager.SetUpNewGame();
            DepositGroupManager.SetUpNewGame();
            CitizenManager.SetUpNewGame(ClusterManager.SetUpNewGame());
            CitizenInfluenceManager.SetUpNewGame();
            ResourceManager.SetUpNewGame();
            ResourceDepositManager.SetUpNewGame();
            DepositSpawnersManager.SetUpNewGame();
            if (LoadingFromSave)
            {
                foreach (var managerState in GetManagerStates())
                {
                    saveData.RestoreState(managerState);
                }
                foreach (var structure in saveData.Structures)
                {
                    var archetype = Resources.Load<ScriptableObject>(structure.Archetype) as IBuildableArchetype;
                    WorldObjectController.CreateNewStructure(archetype, structure.GetPosition(), structure.RotationIndex, structure.ScaleBonus, structure.VisualScaleBonus,
                        structure.Built, deductResources: !structure.HasMaterials);
                }
                foreach (var resource in saveData.Resources)
                {
                    ResourceManager.GetResource(resource.Key)?.SetAmount(resource.Value);
                }
                return;
            }
            foreach (var (position, deposit) in TerrainGridManager.GetDepositSpots())
            {
                PlaceDeposit(deposit, TerrainGridController.GetTile(position));
            }
            foreach (var (position, spawner) in TerrainGridManager.GetSpawnerSpots())
            {
                var tile = TerrainGridController.GetTile(position);
                DepositSpawnersManager.CreateSpawner(spawner, tile);
                PlaceDeposit(BuildingManager.GetAllBuildings()[spawner.DepositAsset.Data.ID], tile);
            }
            foreach (var (position, key) in TerrainGridManager.GetBuildingSpots())
            {
                var content = WorldObjectController.CreateNewStructure(key.Building, TerrainGridController.GetTile(position).CenterPosition, 0, 0, 0f, !key.UnderConstruction,
                    deductResources: key.UnderConstruction);
                var workforce = content is PCConstructionProductionCycleCommand construction ? construction.DedicatedWorkforce : (content as PCBuildingInstance)?.GetPrimaryWorkforce();
                if (workforce && key.Workers > 0)
                {
                    workforce.WorkforceSkillsSlots.Last().OpenSlots(key.Workers);
                }
            }
        }

        /// <summary>
        /// A deposit building, built on the tile, holding a deposit of the kind with its id.
        /// </summary>
        private void PlaceDeposit(PCBuilding building, PCTerrainGridTile tile)
        {
            var structure = WorldObjectController.CreateNewStructure(building, tile.CenterPosition, 0, 0, 0f, true, deductResources: false).GetStructureInstance();
            var kind = ResourceDepositManager.DepositAssets.Find(d => d.Data.ID == building.GetAssetID());
            if (kind)
            {
                ResourceDepositManager.CreateDeposit(kind, structure);
            }
        }

        /// <summary>
        /// Leaves the running game: time stops and its structures are taken off the island.
        /// </summary>
        private void EndGame()
        {
            Disposing = true;
            PCGameController.gameReloadingOrQuitting = true;
            TimeManager.StopTime();
            foreach (var structure in BuildingManager.GetState().CreatedStructures.Structures.ToList())
            {
                structure.Dispose();
            }
            Initialized = Started = ReadyToPlay = false;
            SaveBlockingElements.Clear();
            PCGameController.isDuringGame = false;
            Disposing = false;
        }
    }
}
