using System.Collections.Generic;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The game's tuning values, read from data/.
    /// </summary>
    public class PCDefaults : ScriptableObject
    {
        private static PCDefaults Instance;

        /// <summary>
        /// Game seconds per tick at play speed.
        /// </summary>
        public float BaseTickFrequency;

        /// <summary>
        /// The rest of the tuning values, grouped as data/ writes them.
        /// </summary>
        public PCDefaultsData Data = new PCDefaultsData();

        public float BaseTicksPerLogisticTick = 1f;
        public float LogisticPointsPerLogisticTick = 1f;
        public float LogisticPointPerBasicTile = 1f;

        /// <summary>
        /// Production points a working citizen gives a tick.
        /// </summary>
        public int ProductivityPerCitizen = 1;

        /// <summary>
        /// How many road tiles one price of a road pays for.
        /// </summary>
        public int RoadTilesPerPrice = 1;

        /// <summary>
        /// What a building's heap holds of each of its products.
        /// </summary>
        public int HeapCapacity = 50;

        public float BillboardsClusterSize = 1f;
        public int MassGatheringMaxCountOfSelectedGridCells = 100;
        public int MortalityNotificationThreshold = 1;
        public float SecondsPerCommentSnippet = 5f;
        public int StatusesFilterSamplingFrequencyTicks = 10;

        /// <summary>
        /// Ticks the game plays before its intro ends.
        /// </summary>
        public int IntroDelay;

        /// <summary>
        /// The weather quality of each step of its setting.
        /// </summary>
        public List<float> WeatherQualityValues = new List<float>();

        public PCUICommonVisualDefinition CommonVisualDefinition;
        public PCUIBlurVisualDefinition BlurVisualDefinition;
        public PCUINoNameCitizensVisualDefinition NoNameCitizensVisualDefinition;
        public UI.PCUIPriorityVisualDefinition PriorityVisualDefinition;

        /// <summary>
        /// The weather quality of each step of its setting, from the tuning values loaded.
        /// </summary>
        public static List<float> WeatherQuality => Instance ? Instance.WeatherQualityValues : new List<float>();

        public int BaseTicksPerMilestone => Data.BaseTicksPerMilestone;

        public int IntroDelayTicks() => IntroDelay;

        private void OnEnable() => Instance = this;
    }
}
