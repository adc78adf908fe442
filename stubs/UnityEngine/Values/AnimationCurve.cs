// Stand-in for UnityEngine.AnimationCurve (Unity engine), written for this project's stand-in engine.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A curve through keyframes, evaluated as Hermite splines with the keys' tangents and held at
    /// the first and last key's values outside their times.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] Keys;

        public AnimationCurve() : this(Array.Empty<Keyframe>())
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, in time order; setting sorts them.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])Keys.Clone();
            set => Keys = (value ?? Array.Empty<Keyframe>()).OrderBy(key => key.time).ToArray();
        }

        public int length => Keys.Length;

        /// <summary>An S-shaped curve from (timeStart, valueStart) to (timeEnd, valueEnd), flat at both ends.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// <summary>The curve's value at time; 0 when it has no keys.</summary>
        public float Evaluate(float time)
        {
            if (Keys.Length == 0)
            {
                return 0f;
            }
            if (time <= Keys[0].time)
            {
                return Keys[0].value;
            }
            var last = Keys[Keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            var index = 1;
            while (Keys[index].time < time)
            {
                index++;
            }
            var from = Keys[index - 1];
            var to = Keys[index];
            var span = to.time - from.time;
            if (span <= 0f)
            {
                return to.value;
            }
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }
            var s = (time - from.time) / span;
            var s2 = s * s;
            var s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * from.value
                + (s3 - 2f * s2 + s) * span * from.outTangent
                + (-2f * s3 + 3f * s2) * to.value
                + (s3 - s2) * span * to.inTangent;
        }
    }
}
