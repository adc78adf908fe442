// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine), written for this project's
// stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// What drives an Animator: its parameters and its clips. Each clip is a state of the same name,
    /// and a trigger or bool parameter leads to the state that bears its name.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField]
        internal AnimatorControllerParameter[] Parameters = Array.Empty<AnimatorControllerParameter>();

        [SerializeField]
        internal AnimationClip[] AnimationClips = Array.Empty<AnimationClip>();
    }
}
