// Stand-in for Rewired's ControllerMap and ActionElementMap (Rewired input), written for this
// project's stand-in engine.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A keyboard map of one category: the keys bound to actions, read while it is enabled.
    /// </summary>
    public class ControllerMap
    {
        internal readonly List<ActionElementMap> Elements = new List<ActionElementMap>();

        internal ControllerMap(string categoryName)
        {
            this.categoryName = categoryName;
        }

        public string categoryName { get; }

        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// One key bound to an action, with the axis value it gives.
    /// </summary>
    public class ActionElementMap
    {
        internal readonly string ActionName;
        internal readonly float Value;

        internal ActionElementMap(string actionName, KeyCode keyCode, float value)
        {
            ActionName = actionName;
            this.keyCode = keyCode;
            Value = value;
        }

        public KeyCode keyCode { get; }
    }
}
