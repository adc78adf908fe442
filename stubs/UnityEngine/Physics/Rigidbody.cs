// Stand-in for UnityEngine.Rigidbody and UnityEngine.RigidbodyInterpolation (Unity engine), written
// for this project's stand-in engine. The stand-in simulates no bodies: a body holds its settings.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    public class Rigidbody : Component
    {
        [SerializeField]
        private RigidbodyInterpolation Interpolation;

        /// <summary>
        /// How the drawn position follows the simulated one between physics steps.
        /// </summary>
        public RigidbodyInterpolation interpolation
        {
            get => Interpolation;
            set => Interpolation = value;
        }
    }
}
