using UnityEngine;

namespace Junkhive.Audio
{
    /// <summary>
    /// A sound asset of the studio's audio helper, assigned to a field in the inspector.
    /// </summary>
    public class JHSoundCue : ScriptableObject
    {
    }
}
