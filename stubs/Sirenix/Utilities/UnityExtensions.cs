// Stand-in for Sirenix.Utilities' UnityExtensions (Odin Inspector), written for this project's stand-in engine.
namespace Sirenix.Utilities
{
    public static class UnityExtensions
    {
        /// <summary>
        /// True for a null reference and for an object Unity has destroyed.
        /// </summary>
        public static bool SafeIsUnityNull(this UnityEngine.Object obj)
        {
            return ReferenceEquals(obj, null) || obj == null;
        }
    }
}
