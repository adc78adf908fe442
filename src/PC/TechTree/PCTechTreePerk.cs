using System;
using System.Linq;
using UnityEngine;

namespace PC.TechTree
{
    /// <summary>
    /// A perk of the running game: locked until bought with research points (or granted by a quest
    /// when it is a quest perk), once its parent perks are unlocked.
    /// </summary>
    public class PCTechTreePerk : ScriptableObject
    {
        private PCTechTreeManager Manager;
        private bool Unlocked;
        private bool IsSeenByPlayer;

        public event Action<PCTechTreePerk> OnPerkUnlocked;

        public PCTechTreePerkAsset Asset { get; private set; }

        public bool IsQuestPerk => Asset.Data.IsQuestPerk;
        public bool IsPurchasable => !IsQuestPerk;
        public bool GetIsSeenByPlayer => IsSeenByPlayer;

        public static PCTechTreePerk Create(PCTechTreeManager manager, PCTechTreePerkAsset asset)
        {
            var perk = CreateInstance<PCTechTreePerk>();
            perk.name = asset.Data.ID;
            perk.Manager = manager;
            perk.Asset = asset;
            return perk;
        }

        public void SetIsSeenByPlayer(bool isSeen) => IsSeenByPlayer = isSeen;

        public bool IsLocked() => !Unlocked;

        public bool ParentPerksConditionFulfilled() => Asset.Data.ParentPerks.All(Manager.IsPerkUnlocked);

        /// <summary>
        /// True for a locked, purchasable perk whose parents are unlocked and whose cost the
        /// research points cover.
        /// </summary>
        public bool CanUnlock() => IsLocked() && IsPurchasable && ParentPerksConditionFulfilled()
                                   && Manager.GetState().ResearchPoints >= Asset.Data.Cost;

        /// <summary>
        /// Buys the perk with research points; false when <see cref="CanUnlock"/> is not met.
        /// </summary>
        public bool TryUnlock()
        {
            if (!CanUnlock())
            {
                return false;
            }
            Manager.GetState().ResearchPoints -= Asset.Data.Cost;
            Unlock();
            return true;
        }

        /// <summary>
        /// Unlocks the perk without cost, as a quest reward does.
        /// </summary>
        public void Unlock()
        {
            if (Unlocked)
            {
                return;
            }
            Unlocked = true;
            OnPerkUnlocked?.Invoke(this);
            Manager.GetState().RaisePerkUnlocked(this);
        }
    }
}
