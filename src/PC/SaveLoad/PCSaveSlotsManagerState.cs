using UnityEngine;

namespace PC.SaveLoad
{
    /// <summary>
    /// What the save slots manager keeps for the session: whether an autosave waits to be written,
    /// and whether the player has used scavenging yet.
    /// </summary>
    public class PCSaveSlotsManagerState : ScriptableObject
    {
        public bool QueuedAutoSave;
        public bool ScavengeUsedThisSession;

        public bool HasQueuedAutoSave() => QueuedAutoSave;
    }
}
