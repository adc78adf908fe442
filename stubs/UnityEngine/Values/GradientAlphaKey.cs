// Stand-in for UnityEngine.GradientAlphaKey (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An alpha of a Gradient at a time (0..1).
    /// </summary>
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}
