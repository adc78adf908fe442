// Stand-in for UnityEngine.EventSystems.AxisEventData and MoveDirection (Unity engine), written for
// this project's stand-in engine.
namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        None = 4
    }

    /// <summary>
    /// A navigation event: the direction of the move.
    /// </summary>
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; }
    }
}
