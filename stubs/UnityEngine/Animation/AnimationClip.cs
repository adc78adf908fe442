// Stand-in for UnityEngine.AnimationClip and UnityEngine.AnimationEvent (Unity engine), written for
// this project's stand-in engine.
// The stand-in keeps no curves: a clip is its name, length and events.
using System;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField]
        private float Length;

        [SerializeField]
        internal AnimationEvent[] Events = Array.Empty<AnimationEvent>();

        /// <summary>
        /// How long the clip plays, in seconds.
        /// </summary>
        public float length => Length;
    }

    /// <summary>
    /// A call that a clip makes when it passes a time: the method of that name of each script on
    /// the animator's object.
    /// </summary>
    [Serializable]
    public class AnimationEvent
    {
        [SerializeField]
        internal float Time;

        [SerializeField]
        internal string FunctionName = string.Empty;
    }
}
