using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// Decides which game event is the one open to the player; the open event can be dismissed.
    /// </summary>
    public abstract class PCAbstractGameEventsSelectionController : ScriptableObject
    {
        public PCGameEventInstance CurrentEvent { get; protected set; }

        /// <summary>
        /// Ends the open event without a choice.
        /// </summary>
        public void DeactivateCurrentEvent()
        {
            var currentEvent = CurrentEvent;
            CurrentEvent = null;
            if (currentEvent)
            {
                currentEvent.Finish();
            }
        }

        public void ClearCurrentEvent(PCGameEventInstance eventInstance)
        {
            if (CurrentEvent == eventInstance)
            {
                CurrentEvent = null;
            }
        }
    }
}
