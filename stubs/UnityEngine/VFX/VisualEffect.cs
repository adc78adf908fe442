// Stand-in for UnityEngine.VFX.VisualEffect (Unity's visual effect graph), written for this
// project's stand-in engine. The stand-in makes no particles: an effect holds whether it plays.
namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        /// <summary>
        /// Whether the effect was started and not stopped since; the stand-in's own record.
        /// </summary>
        [field: System.NonSerialized]
        public bool Playing { get; private set; }

        public void Play() => Playing = true;

        public void Stop() => Playing = false;
    }
}
