// Stand-in for Rewired's ReInput (Rewired input), written for this project's stand-in engine.
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Rewired's entry point with its one player. The host plays the player through
    /// <see cref="PressAction"/>, <see cref="SetJoystickActive"/> and <see cref="BindKey"/>; a new
    /// play session (the frame clock set back) starts it afresh, as Rewired starts with its scene.
    /// </summary>
    public static class ReInput
    {
        private static Player MainPlayer;
        private static int LastFrame;

        public static PlayerHelper players { get; } = new PlayerHelper();

        internal static Player Current
        {
            get
            {
                if (MainPlayer == null || Time.frameCount < LastFrame)
                {
                    MainPlayer = new Player();
                }
                LastFrame = Time.frameCount;
                return MainPlayer;
            }
        }

        /// <summary>
        /// Notes the frame in which the player was read, so that a later set-back of the clock shows.
        /// </summary>
        internal static void Seen() => LastFrame = Mathf.Max(LastFrame, Time.frameCount);

        /// <summary>
        /// Stand-in only: holds an action in the coming frame, with its axis value. Pressed in
        /// consecutive frames it stays held; pressed in one frame it is up in the next.
        /// </summary>
        public static void PressAction(string actionName, float value = 1f) => Current.Press(actionName, value);

        /// <summary>
        /// Stand-in only: whether a joystick is the player's last active controller.
        /// </summary>
        public static void SetJoystickActive(bool active) => Current.JoystickActive = active;

        /// <summary>
        /// Stand-in only: binds a key to an action in the keyboard map of a category, as the
        /// Rewired input manager's data does; the key drives the action while that map is enabled.
        /// </summary>
        public static void BindKey(string categoryName, string actionName, KeyCode key, float value = 1f) =>
            Current.Map(categoryName).Elements.Add(new ActionElementMap(actionName, key, value));

        public sealed class PlayerHelper
        {
            public Player GetPlayer(int playerId) => playerId == 0 ? Current : null;
        }
    }
}
