using System;
using Rewired;
using UnityEngine;

namespace PC.PCInput
{
    /// <summary>
    /// Names an input action and finds the key that the player's keyboard maps bind to it, for
    /// showing the action's shortcut.
    /// </summary>
    [Serializable]
    public class PCInputActionBindingHelper
    {
        public string ActionName;

        /// <summary>
        /// The first key bound to the action in an enabled keyboard map, or None.
        /// </summary>
        public KeyCode CurrentKeyCodePrimary
        {
            get
            {
                var elementMap = ReInput.players.GetPlayer(0).controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, ActionName, true);
                return elementMap != null ? elementMap.keyCode : KeyCode.None;
            }
        }
    }
}
