// Stand-in for Rewired's controllers (Rewired input): keyboard, mouse and joystick, written for this
// project's stand-in engine. Keyboard and mouse read UnityEngine.Input.
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2
    }

    public class Controller
    {
        internal Controller(ControllerType type)
        {
            this.type = type;
        }

        public ControllerType type { get; }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard)
        {
        }

        public bool GetKey(KeyCode key) => Input.GetKey(key);

        public bool GetAnyButtonDown() => Input.anyKeyDown;
    }

    /// <summary>
    /// The mouse's buttons and position, sampled whenever it or its player is read: a button is up
    /// in the frame after the last frame it was seen held, the position delta is against the last
    /// frame's.
    /// </summary>
    public sealed class Mouse : Controller
    {
        private readonly ButtonState[] Buttons = { new ButtonState(), new ButtonState(), new ButtonState() };
        private Vector2 Position;
        private Vector2 PreviousPosition;
        private int Frame = int.MinValue;

        internal Mouse() : base(ControllerType.Mouse)
        {
        }

        public Vector2 screenPosition => Sample().Position;

        public Vector2 screenPositionDelta => Sample().Position - PreviousPosition;

        public bool GetButton(int index) => Sample().Buttons[index].Held;

        public bool GetButtonDown(int index) => Sample().Buttons[index].Down;

        public bool GetButtonUp(int index) => Sample().Buttons[index].Up;

        internal Mouse Sample()
        {
            ReInput.Seen();
            Vector2 position = Input.mousePosition;
            if (Frame != Time.frameCount)
            {
                PreviousPosition = Frame == Time.frameCount - 1 ? Position : position;
                Frame = Time.frameCount;
            }
            Position = position;
            for (int i = 0; i < Buttons.Length; i++)
            {
                if (Input.GetMouseButton(i))
                {
                    Buttons[i].Hold(1f);
                }
            }
            return this;
        }
    }
}
