// Stand-in for UnityEngine.AudioClip (Unity engine), written for this project's stand-in engine. The
// stand-in keeps no samples: a clip is its name and length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField]
        private float Length;

        /// <summary>
        /// How long the clip plays, in seconds.
        /// </summary>
        public float length => Length;
    }
}
