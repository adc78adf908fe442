// Part of the stand-in for Rewired (Rewired input): one button's presses over the frames.
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A button as the frames see it: held in each frame it is marked in, down in the first frame of
    /// a run, up in the frame after the last. Times are unscaled.
    /// </summary>
    internal sealed class ButtonState
    {
        private int FirstFrame = int.MinValue;
        private int LastFrame = int.MinValue;
        private float DownTime = float.NegativeInfinity;
        private float PreviousDownTime = float.NegativeInfinity;

        internal float Value { get; private set; }

        internal bool Held => LastFrame == Time.frameCount;

        internal bool Down => Held && FirstFrame == Time.frameCount;

        internal bool Up => LastFrame == Time.frameCount - 1;

        internal void Hold(float value)
        {
            int frame = Time.frameCount;
            if (LastFrame < frame - 1)
            {
                FirstFrame = frame;
                PreviousDownTime = DownTime;
                DownTime = Time.unscaledTime;
            }
            LastFrame = frame;
            Value = value;
        }

        /// <summary>
        /// Down within <paramref name="speed"/> seconds of the previous press going down.
        /// </summary>
        internal bool DoublePressed(float speed) => Down && DownTime - PreviousDownTime <= speed;

        /// <summary>
        /// True in the one frame in which the press has lasted <paramref name="time"/> seconds.
        /// </summary>
        internal bool HeldFor(float time)
        {
            float held = Time.unscaledTime - DownTime;
            return Held && held >= time && held - Time.unscaledDeltaTime < time;
        }
    }
}
