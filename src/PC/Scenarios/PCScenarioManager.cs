/*
 * Prepares a new game for the default scenario: records it as the scenario to run, clears every
 * content lock and switches on the locks that scenario lists.
 */
using PC.ContentLock;
using UnityEngine;
using Zenject;

namespace PC.Scenarios
{
    /// <summary>
    /// Starts a new game with the default scenario: clears the content locks and sets the scenario's own.
    /// </summary>
    [CreateAssetMenu(fileName = "PCScenarioManager", menuName = "PC/Scenarios/ScenarioManager")]
    public class PCScenarioManager : ScriptableObject
    {
        [Inject] private PCContentLockManager ContentLockManager;

        [SerializeField] private PCScenarioAsset DefaultScenario;

        private PCScenarioManagerState State;

        public PCScenarioManagerState GetState()
        {
            // Created on first use, or again once the old state object is destroyed.
            if (!State)
            {
                State = CreateInstance<PCScenarioManagerState>();
            }
            return State;
        }

        public void SetUpNewGame()
        {
            GetState().ScenarioToRun = DefaultScenario;
            // Locks are cleared even when no default scenario is set; ScenarioToRun is then null
            // and no lock is active.
            ContentLockManager.ClearLocks();
            if (DefaultScenario)
            {
                foreach (var lockType in DefaultScenario.ContentLocks)
                {
                    ContentLockManager.SetLockActive(lockType, true);
                }
            }
        }
    }
}
