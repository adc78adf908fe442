// Stand-in for Rewired's Player (Rewired input), written for this project's stand-in engine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A player's actions, read for the current frame: held when the host pressed them for this
    /// frame or a key bound to them in an enabled map is down. The maps enabled when the frame is
    /// first read count for the whole frame, so a map switched on during a frame reads from the next.
    /// Each read also samples the mouse, so that a player read every frame sees its every frame.
    /// </summary>
    public class Player
    {
        private readonly Dictionary<string, ButtonState> Actions = new Dictionary<string, ButtonState>();
        private readonly List<ControllerMap> Maps = new List<ControllerMap>();
        private List<ControllerMap> FrameMaps = new List<ControllerMap>();
        private int FrameMapsFrame = int.MinValue;

        internal bool JoystickActive;

        internal Player()
        {
            controllers = new ControllerHelper(this);
        }

        public ControllerHelper controllers { get; }

        public bool GetButton(string actionName) => Read(actionName).Held;

        public bool GetButtonDown(string actionName) => Read(actionName).Down;

        public bool GetButtonUp(string actionName) => Read(actionName).Up;

        public bool GetButtonDoublePressDown(string actionName, float speed) => Read(actionName).DoublePressed(speed);

        /// <summary>
        /// True in the frame in which the action has been held for <paramref name="time"/> seconds.
        /// </summary>
        public bool GetButtonTimedPressDown(string actionName, float time) => Read(actionName).HeldFor(time);

        public float GetAxis(string actionName)
        {
            var state = Read(actionName);
            return state.Held ? state.Value : 0f;
        }

        public bool GetAnyButtonDown()
        {
            Sample();
            return Actions.Values.Any(a => a.Down);
        }

        internal void Press(string actionName, float value) => State(actionName).Hold(value);

        internal ControllerMap Map(string categoryName)
        {
            var map = Maps.FirstOrDefault(m => m.categoryName == categoryName);
            if (map == null)
            {
                map = new ControllerMap(categoryName);
                Maps.Add(map);
            }
            return map;
        }

        private ButtonState Read(string actionName)
        {
            Sample();
            return State(actionName);
        }

        private ButtonState State(string actionName)
        {
            if (!Actions.TryGetValue(actionName, out var state))
            {
                state = new ButtonState();
                Actions[actionName] = state;
            }
            return state;
        }

        private void Sample()
        {
            controllers.Mouse.Sample();
            if (FrameMapsFrame != Time.frameCount)
            {
                FrameMaps = Maps.Where(m => m.enabled).ToList();
                FrameMapsFrame = Time.frameCount;
            }
            foreach (var element in FrameMaps.SelectMany(m => m.Elements))
            {
                if (Input.GetKey(element.keyCode))
                {
                    State(element.ActionName).Hold(element.Value);
                }
            }
        }

        /// <summary>
        /// The player's controllers and maps.
        /// </summary>
        public sealed class ControllerHelper
        {
            private readonly Player Owner;
            private readonly Controller Joystick = new Controller(ControllerType.Joystick);

            internal ControllerHelper(Player owner)
            {
                Owner = owner;
                maps = new MapHelper(owner);
            }

            public MapHelper maps { get; }

            public Keyboard Keyboard { get; } = new Keyboard();

            public Mouse Mouse { get; } = new Mouse();

            /// <summary>
            /// The joystick while the host marks one active, otherwise the keyboard.
            /// </summary>
            public Controller GetLastActiveController() => Owner.JoystickActive ? Joystick : Keyboard;

            /// <summary>
            /// The player's maps, one keyboard map a category.
            /// </summary>
            public sealed class MapHelper
            {
                private readonly Player Owner;

                internal MapHelper(Player owner)
                {
                    Owner = owner;
                }

                public IEnumerable<ControllerMap> GetAllMaps() => Owner.Maps;

                /// <summary>
                /// Switches the map of a category on or off; a category the player has no map for
                /// gets an empty one, so that every category named has its state.
                /// </summary>
                public void SetMapsEnabled(bool state, string categoryName) => Owner.Map(categoryName).enabled = state;

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                    controllerType != ControllerType.Keyboard ? null : Owner.Maps.Where(m => m.enabled || !skipDisabledMaps)
                        .SelectMany(m => m.Elements).FirstOrDefault(e => e.ActionName == actionName);
            }
        }
    }
}
