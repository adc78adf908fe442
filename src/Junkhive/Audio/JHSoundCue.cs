using System.Collections.Generic;
using UnityEngine;

namespace Junkhive.Audio
{
    /// <summary>
    /// A sound asset of the studio's audio helper, assigned to a field in the inspector: the clips
    /// one of which plays when the cue sounds.
    /// </summary>
    public class JHSoundCue : ScriptableObject
    {
        public List<AudioClip> Clips = new List<AudioClip>();
    }
}
