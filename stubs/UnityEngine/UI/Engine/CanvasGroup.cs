// Stand-in for UnityEngine.CanvasGroup (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Fades a UI subtree and switches off its interaction and raycasts.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float Alpha = 1f;

        [SerializeField]
        private bool Interactable = true;

        [SerializeField]
        private bool BlocksRaycasts = true;

        [SerializeField]
        private bool IgnoreParentGroups;

        public float alpha
        {
            get => Alpha;
            set => Alpha = value;
        }

        /// <summary>
        /// When false, the selectables below can't be used.
        /// </summary>
        public bool interactable
        {
            get => Interactable;
            set => Interactable = value;
        }

        /// <summary>
        /// When false, pointer raycasts pass through the graphics below.
        /// </summary>
        public bool blocksRaycasts
        {
            get => BlocksRaycasts;
            set => BlocksRaycasts = value;
        }

        /// <summary>
        /// When true, the groups above don't count for the objects below this one.
        /// </summary>
        public bool ignoreParentGroups
        {
            get => IgnoreParentGroups;
            set => IgnoreParentGroups = value;
        }
    }
}
