// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity engine), written for this project's
// stand-in engine.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A pointer event: where the pointer is, which button, the wheel's turn and what it entered.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 scrollDelta { get; set; }

        public InputButton button { get; set; }

        /// <summary>
        /// The object the pointer entered last.
        /// </summary>
        public GameObject pointerEnter { get; set; }
    }
}
