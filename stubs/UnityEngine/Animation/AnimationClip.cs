// Stand-in for UnityEngine.AnimationClip (Unity engine), written for this project's stand-in engine.
// The stand-in keeps no curves: a clip is its name and length.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField]
        private float Length;

        /// <summary>
        /// How long the clip plays, in seconds.
        /// </summary>
        public float length => Length;
    }
}
