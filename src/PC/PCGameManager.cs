using System;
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
using Zenject;

namespace PC
{
    /// <summary>
    /// Sets up a game, new or from a save, raises the game's life-cycle events in order
    /// (starting, loaded, ready to play) and saves, loads and leaves it.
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
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCWorldObjectController WorldObjectController;
        [Inject] private PCTerrainGridController TerrainGridController;

        private readonly HashSet<UnityEngine.Object> SaveBlockingElements = new HashSet<UnityEngine.Object>();
        private bool Initialized;
        private bool Started;
        private bool ReadyToPlay;
        private bool LoadingFromSave;
        private bool Disposing;

        public event Action EventGameStarting;
        public event Action EventGameLoaded;
        public event Action EventGameReadyToPlay;
        public event Action EventGameOver;
        public event Action EventBeforeGameSaved;
        public event Action EventAfterGameSaveCompleted;

        public string GetQuickSaveID => "QuickSave";

        public bool IsGameInitialized() => Initialized;
        public bool IsGameStarted() => Started;
        public bool IsGameReadyToPlay() => ReadyToPlay;
        public bool IsGameLoadingFromSave() => LoadingFromSave;
        public bool IsGameDisposing() => Disposing;
        public bool HasActiveLoadingScreen() => LoadingFromSave;
        public bool CanSave() => ReadyToPlay && !Disposing && SaveBlockingElements.Count == 0;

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
        /// Writes the game under the given id, between <see cref="EventBeforeGameSaved"/> and
        /// <see cref="EventAfterGameSaveCompleted"/>; false when saving is not allowed now.
        /// </summary>
        public bool Save(string saveId)
        {
            if (!CanSave())
            {
                return false;
            }
            EventBeforeGameSaved?.Invoke();
            var state = TimeManager.GetState();
            new PCGameSaveData { CurrentTick = state.CurrentTick, CurrentTime = state.CurrentTime }.Write(saveId);
            EventAfterGameSaveCompleted?.Invoke();
            return true;
        }

        /// <summary>
        /// Leaves the running game and sets up the one saved under the given id.
        /// </summary>
        public void Load(string saveId)
        {
            var saveData = PCGameSaveData.Read(saveId);
            EndGame();
            LoadingFromSave = true;
            SetUpGame(saveData);
        }

        public void LoadMainMenu() => EndGame();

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
            SetUpContent();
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
        }

        /// <summary>
        /// Each manager sets up its part of a game from data/: progression first, then the island,
        /// its first district with the tribes' citizens, resources, buildings, and the deposits
        /// the map places.
        /// </summary>
        private void SetUpContent()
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
            foreach (var (position, key) in TerrainGridManager.GetDepositSpots())
            {
                var tile = TerrainGridController.GetTile(position);
                var content = WorldObjectController.CreateNewStructure(key.Deposit, tile.CenterPosition, 0, 0, 0f, !key.UnderConstruction, deductResources: key.UnderConstruction);
                var workforce = content is PCConstructionProductionCycleCommand construction ? construction.DedicatedWorkforce : (content as PCBuildingInstance)?.GetPrimaryWorkforce();
                if (workforce && key.Workers > 0)
                {
                    workforce.WorkforceSkillsSlots.Last().OpenSlots(key.Workers);
                }
            }
        }

        private void EndGame()
        {
            Disposing = true;
            PCGameController.gameReloadingOrQuitting = true;
            TimeManager.StopTime();
            Initialized = Started = ReadyToPlay = false;
            SaveBlockingElements.Clear();
            PCGameController.isDuringGame = false;
            Disposing = false;
        }
    }
}
