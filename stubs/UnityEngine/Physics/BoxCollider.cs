// Stand-in for UnityEngine.BoxCollider (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// A box in its object's space.
    /// </summary>
    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 Center;

        [SerializeField]
        private Vector3 Size = Vector3.one;

        public Vector3 center
        {
            get => Center;
            set => Center = value;
        }

        public Vector3 size
        {
            get => Size;
            set => Size = value;
        }

        protected override Bounds LocalBounds => new Bounds(Center, Size);
    }
}
