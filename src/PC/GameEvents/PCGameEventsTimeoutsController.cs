/*
 * Holds game events either on the map, each with its own tick timer, or in a first-in-first-out
 * queue, and lets at most one be the current event at a time. AddEvent either starts a timer and
 * announces the event's tile, structure or district through the matching Registered event, or
 * passes the event straight to Open. A timed event reaches Open when the player starts it early
 * through StartTimeoutEvent or when AdvanceTimers finds its timer elapsed, and its location is
 * announced as unregistered first. Open activates the event through the manager when nothing is
 * current and otherwise queues it; OnEventFinished opens the next queued event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;

namespace PC.GameEvents
{
    /// <summary>
    /// Opens game events one at a time. An event placed on the map waits there with a timer until
    /// the player opens it or the timer runs out; events that come while one is open wait their turn.
    /// </summary>
    public class PCGameEventsTimeoutsController : PCAbstractGameEventsSelectionController
    {
        private PCGameEventsManager Manager;
        /// <summary>
        /// Timers and Locations share keys: AddEvent fills both, StartTimeoutEvent empties both and
        /// Clear clears both, so an entry in Timers is what marks an event as still waiting on the
        /// map.
        /// </summary>
        private readonly Dictionary<PCGameEventInstance, PCTimeTickBasedEvent> Timers = new Dictionary<PCGameEventInstance, PCTimeTickBasedEvent>();
        private readonly Dictionary<PCGameEventInstance, object> Locations = new Dictionary<PCGameEventInstance, object>();
        /// <summary>
        /// Events that reached Open while another was current, opened in arrival order by
        /// OnEventFinished.
        /// </summary>
        private readonly Queue<PCGameEventInstance> WaitingEvents = new Queue<PCGameEventInstance>();

        public event Action<PCGameEventInstance, PCTerrainGridTile> EventNonSerializedTileLocationTargetRegistered;
        public event Action<PCGameEventInstance, PCTerrainGridTile> EventNonSerializedTileLocationTargetUnregistered;
        public event Action<PCGameEventInstance, PCStructureInstance> EventNonSerializedStructureLocationTargetRegistered;
        public event Action<PCGameEventInstance, PCStructureInstance> EventNonSerializedStructureLocationTargetUnregistered;
        public event Action<PCGameEventInstance, PCCluster> EventNonSerializedClusterLocationTargetRegistered;
        public event Action<PCGameEventInstance, PCCluster> EventNonSerializedClusterLocationTargetUnregistered;

        public static PCGameEventsTimeoutsController Create(PCGameEventsManager manager)
        {
            var controller = CreateInstance<PCGameEventsTimeoutsController>();
            controller.Manager = manager;
            return controller;
        }

        /// <summary>
        /// Places the event at a tile, structure or district for the given ticks, or opens it
        /// (or queues it) at once when it has no place or no timeout.
        /// </summary>
        public void AddEvent(PCGameEventInstance eventInstance, object location, int timeoutTicks)
        {
            // A missing location or a timeout of zero or less skips the map, so no Registered
            // event is raised for it. Adding an instance that already has a timer replaces its
            // timer and location.
            if (location == null || timeoutTicks <= 0)
            {
                Open(eventInstance);
                return;
            }
            Timers[eventInstance] = PCTimeTickBasedEvent.Create(timeoutTicks);
            Locations[eventInstance] = location;
            RaiseLocationEvent(eventInstance, location, true);
        }

        public PCTimeTickBasedEvent GetTickBasedEventByEventInstance(PCGameEventInstance eventInstance) =>
            eventInstance && Timers.TryGetValue(eventInstance, out var timer) ? timer : null;

        /// <summary>
        /// Opens an event waiting on the map before its timer runs out.
        /// </summary>
        public void StartTimeoutEvent(PCGameEventInstance eventInstance)
        {
            // Removing the timer first makes any later call for the same instance return here, so
            // an event is opened from the map at most once.
            if (!Timers.Remove(eventInstance))
            {
                return;
            }
            if (Locations.Remove(eventInstance, out var location))
            {
                RaiseLocationEvent(eventInstance, location, false);
            }
            Open(eventInstance);
        }

        public void AdvanceTimers(int ticks)
        {
            // Iterates a copy because StartTimeoutEvent removes entries from Timers, and changing
            // a dictionary while enumerating it throws. Example: a 5-tick timer advanced by 3 and
            // then by 3 reaches 6 elapsed ticks and starts on the second call.
            foreach (var pair in Timers.ToList())
            {
                pair.Value.Advance(ticks);
                if (pair.Value.IsElapsed)
                {
                    StartTimeoutEvent(pair.Key);
                }
            }
        }

        /// <summary>
        /// Called when an event ends: the next waiting event opens.
        /// </summary>
        public void OnEventFinished(PCGameEventInstance eventInstance)
        {
            ClearCurrentEvent(eventInstance);
            // Opens at most one queued event per finish, and none if an event is still current
            // after clearing.
            if (!CurrentEvent && WaitingEvents.Count > 0)
            {
                Open(WaitingEvents.Dequeue());
            }
        }

        public void Clear()
        {
            // Unregistered events are raised before the dictionaries are emptied so listeners hear
            // of every location still placed; queued and current events raise nothing.
            foreach (var location in Locations)
            {
                RaiseLocationEvent(location.Key, location.Value, false);
            }
            Timers.Clear();
            Locations.Clear();
            WaitingEvents.Clear();
            CurrentEvent = null;
        }

        private void Open(PCGameEventInstance eventInstance)
        {
            // A null current event counts as none, so the new event opens at once.
            if (CurrentEvent)
            {
                WaitingEvents.Enqueue(eventInstance);
                return;
            }
            CurrentEvent = eventInstance;
            Manager.ActivateEvent(eventInstance);
        }

        private void RaiseLocationEvent(PCGameEventInstance eventInstance, object location, bool registered)
        {
            // A location of any other type is still timed and stored but raises no event.
            switch (location)
            {
                case PCTerrainGridTile tile:
                    (registered ? EventNonSerializedTileLocationTargetRegistered : EventNonSerializedTileLocationTargetUnregistered)?.Invoke(eventInstance, tile);
                    break;
                case PCStructureInstance structure:
                    (registered ? EventNonSerializedStructureLocationTargetRegistered : EventNonSerializedStructureLocationTargetUnregistered)?.Invoke(eventInstance, structure);
                    break;
                case PCCluster cluster:
                    (registered ? EventNonSerializedClusterLocationTargetRegistered : EventNonSerializedClusterLocationTargetUnregistered)?.Invoke(eventInstance, cluster);
                    break;
            }
        }
    }
}
