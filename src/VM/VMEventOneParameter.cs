using System;

namespace VM
{
    /// <summary>
    /// An event asset carrying one value: raised with <see cref="Invoke"/>, listened to through
    /// <see cref="Event"/> (see <see cref="VMEventOneParameterListener{T,TEvent,TUnityEvent}"/>).
    /// </summary>
    public class VMEventOneParameter<T> : VMScriptableObject
    {
        public event Action<T> Event;

        public void Invoke(T value)
        {
            Event?.Invoke(value);
        }

        /// <summary>
        /// Drops every listener, for an owner that is going away while the asset stays loaded.
        /// </summary>
        public void ClearEvent()
        {
            Event = null;
        }
    }
}
