// Stand-in for Zenject's ZenUtilInternal (Extenject), written for this project's stand-in engine.
namespace Zenject.Internal
{
    /// <summary>
    /// Helpers that the game borrows from Zenject's internals.
    /// </summary>
    public static class ZenUtilInternal
    {
        /// <summary>
        /// True for a null reference and for a destroyed engine object, which Unity treats as null.
        /// </summary>
        public static bool IsNull(object obj) => obj == null || obj.Equals(null);
    }
}
