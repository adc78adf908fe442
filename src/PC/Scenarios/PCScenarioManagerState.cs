using UnityEngine;

namespace PC.Scenarios
{
    /// <summary>
    /// The scenario the running game was started with.
    /// </summary>
    public class PCScenarioManagerState : ScriptableObject
    {
        public PCScenarioAsset ScenarioToRun;
    }
}
