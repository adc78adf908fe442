using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// The game events of the running game: those still to happen, those happening, the choices
    /// made so far, and the controllers that open events to the player.
    /// </summary>
    public class PCGameEventsManagerState : ScriptableObject
    {
        public readonly List<PCGameEventAsset> PendingEvents = new List<PCGameEventAsset>();
        public readonly List<PCGameEventInstance> ActiveEventInstances = new List<PCGameEventInstance>();

        /// <summary>
        /// IDs of every choice made in this game.
        /// </summary>
        public readonly HashSet<string> SelectedChoiceIds = new HashSet<string>();

        public readonly List<PCAbstractGameEventsSelectionController> EventsSelectionControllers = new List<PCAbstractGameEventsSelectionController>();

        public PCGameEventsTimeoutsController TimeoutsController;

        /// <summary>
        /// Raised when an event opens to the player.
        /// </summary>
        public event Action<PCGameEventInstance> EventGameEventActivated;

        /// <summary>
        /// Raised when an event ends, chosen or dismissed.
        /// </summary>
        public event Action<PCGameEventInstance> EventGameEventFinished;

        public void RaiseGameEventActivated(PCGameEventInstance instance) => EventGameEventActivated?.Invoke(instance);
        public void RaiseGameEventFinished(PCGameEventInstance instance) => EventGameEventFinished?.Invoke(instance);
    }
}
