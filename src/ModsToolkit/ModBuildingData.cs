using System.Collections.Generic;
using UnityEngine;

namespace ModsToolkit
{
    /// <summary>
    /// The ambient sounds a modded building brings for each phase of the day and each of its activities.
    /// </summary>
    public class ModBuildingData : MonoBehaviour
    {
        public List<AudioClip> WorkPhaseAmbients = new List<AudioClip>();
        public List<AudioClip> LeisurePhaseAmbients = new List<AudioClip>();
        public List<AudioClip> RestPhaseAmbients = new List<AudioClip>();
        public List<AudioClip> ConstructionAmbients = new List<AudioClip>();
        public List<AudioClip> DeconstructionAmbients = new List<AudioClip>();
        public List<AudioClip> ScavengeAmbients = new List<AudioClip>();
        public List<AudioClip> EmergencyShiftAmbients = new List<AudioClip>();

        /// <summary>
        /// Whether the ambients keep playing when the phase ambients would pause.
        /// </summary>
        public bool IgnorePhaseAmbientPause;
    }
}
