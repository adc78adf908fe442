using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The icons of citizen slots: normal, sick, empty, locked and the lock/unlock hover icons.
    /// </summary>
    public class PCUICitizenIconsVisualDefinition : ScriptableObject
    {
        public Sprite NormalSlotIcon;
        public Sprite SickCitizenIcon;
        public Sprite EmptySlotIcon;
        public Sprite LockedSlotIcon;
        public Sprite LockSlotIcon;
        public Sprite UnlockSlotIcon;
    }
}
