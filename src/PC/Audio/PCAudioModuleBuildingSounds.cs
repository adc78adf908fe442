using UnityEngine;

namespace PC.Audio
{
    /// <summary>
    /// The clips buildings play for events of their construction.
    /// </summary>
    [CreateAssetMenu(fileName = "PCAudioModuleBuildingSounds", menuName = "PC/Audio/ModuleBuildingSounds")]
    public class PCAudioModuleBuildingSounds : ScriptableObject
    {
        public AudioClip BuildingConstructionFinishedAmbClip;
    }
}
