// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine), written for this project's stand-in
// engine, where one scene is open.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A scene that objects belong to; scenes are equal when they are the same scene.
    /// </summary>
    public struct Scene
    {
        /// <summary>
        /// The one scene the stand-in keeps open.
        /// </summary>
        internal static readonly Scene Open = new Scene(1);

        private readonly int Handle;

        private Scene(int handle)
        {
            Handle = handle;
        }

        public static bool operator ==(Scene a, Scene b) => a.Handle == b.Handle;

        public static bool operator !=(Scene a, Scene b) => a.Handle != b.Handle;

        public override bool Equals(object other) => other is Scene scene && scene == this;

        public override int GetHashCode() => Handle;
    }
}
