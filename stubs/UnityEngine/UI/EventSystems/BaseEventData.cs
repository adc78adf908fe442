// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity engine), written for this project's
// stand-in engine.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// What an event handler is told: the event system that sent it and its selection.
    /// </summary>
    public class BaseEventData
    {
        private readonly EventSystem System;

        public BaseEventData(EventSystem eventSystem)
        {
            System = eventSystem;
        }

        /// <summary>
        /// The selected object; setting it selects through the event system that sent the event.
        /// </summary>
        public GameObject selectedObject
        {
            get => System != null ? System.currentSelectedGameObject : null;
            set => System?.SetSelectedGameObject(value, this);
        }
    }
}
