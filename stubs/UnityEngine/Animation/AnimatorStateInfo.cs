// Stand-in for UnityEngine.AnimatorStateInfo and UnityEngine.AnimatorClipInfo (Unity engine), written
// for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// The state an animator layer is in.
    /// </summary>
    public struct AnimatorStateInfo
    {
        private readonly string Name;

        internal AnimatorStateInfo(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Whether the state has the name, alone or after its layer's name ("Base Layer.Idle").
        /// </summary>
        public bool IsName(string name) => name == Name || name == "Base Layer." + Name;

        public override string ToString() => Name;
    }

    /// <summary>
    /// A clip that an animator layer plays.
    /// </summary>
    public struct AnimatorClipInfo
    {
        private readonly AnimationClip Clip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            Clip = clip;
        }

        public AnimationClip clip => Clip;
    }
}
