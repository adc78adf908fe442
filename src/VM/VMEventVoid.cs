using System;
using UnityEngine;

namespace VM
{
    /// <summary>
    /// An event asset without a parameter: whoever holds the asset raises it with <see cref="Invoke"/>
    /// and whoever listens subscribes to <see cref="Event"/>.
    /// </summary>
    [CreateAssetMenu(fileName = "VMEventVoid", menuName = "VM/Events/Void")]
    public class VMEventVoid : VMScriptableObject
    {
        public event Action Event;

        public void Invoke()
        {
            Event?.Invoke();
        }
    }
}
