// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity engine), written for this project's
// stand-in engine.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI components: the life-cycle messages as overridable methods.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Whether the component is enabled on an active object.
        /// </summary>
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
