// Stand-in for UnityEngine.AnimatorControllerParameter and UnityEngine.AnimatorControllerParameterType
// (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>
    /// A named parameter of an animator controller.
    /// </summary>
    [Serializable]
    public class AnimatorControllerParameter
    {
        [SerializeField]
        private string Name = string.Empty;

        [SerializeField]
        private AnimatorControllerParameterType Type = AnimatorControllerParameterType.Trigger;

        public string name
        {
            get => Name;
            set => Name = value;
        }

        public AnimatorControllerParameterType type
        {
            get => Type;
            set => Type = value;
        }
    }
}
