using UnityEngine;

namespace PC
{
    /// <summary>
    /// The lighting settings of the day, read from data/: how bright a hovered object glows.
    /// </summary>
    public class PCDayPhaseSettingsManager : ScriptableObject
    {
        public static PCDayPhaseSettingsManager Instance { get; private set; }

        /// <summary>
        /// The emission intensity of a hovered object.
        /// </summary>
        public float HoverBrightness = 1f;

        private void OnEnable() => Instance = this;

        public float GetHoverBrightness() => HoverBrightness;
    }
}
