using System;
using System.Collections.Generic;

namespace PC
{
    /// <summary>
    /// Tuning values of the game read from data/: time, ranges, warnings, settings tables and
    /// the labels of relations.
    /// </summary>
    [Serializable]
    public class PCDefaultsData
    {
        public int BaseTicksPerMilestone = 300;
        public int CyclesPerMilestone = 30;
        public int TicksPerDay = 10;

        /// <summary>
        /// The day's phases: name and length in ticks.
        /// </summary>
        public List<(string, int)> Phases = new List<(string, int)>();

        public int WarehouseRange = 10;
        public int ExplorationRange = 5;
        public int RoadRange = 1;
        public int[] ScavengeRange = new int[0];
        public int CitizenPerception = 3;
        public int RationWarningAmount = 5;
        public int MaxPlatformLength = 4;
        public int MaxSkillLevel = 3;
        public float LongPathThreshold = 50f;
        public int AutoSaveFrequency = 5;
        public List<float> ContactInDistrictsBrackets = new List<float>();
        public List<string> RelationContactLabelsKeys = new List<string>();
        public List<string> RelationIdeologyDifferenceLabelsKeys = new List<string>();
        public float[] TerrainPixelErrorSettingsValues = new float[0];
        public int[] FogOfWarSamplesSettingsValues = new int[0];
        public int[] MainLightShadowResolutionSettingsValues = new int[0];
        public int[] TextureQualitySettingsValues = new int[0];
    }
}
