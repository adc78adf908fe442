/*
 * Keeps one law's run-time state: whether it is established and suspended, the tribes it last
 * applied to, and whether the player has seen it. Its parent and excluding laws are looked up by
 * ID through the manager that created it. Establishing reads and writes the manager's shared
 * state: cooldown, influence and the events raised on each change. CanBeEstablished checks what
 * TryToEstablish requires before it spends influence and starts the cooldown, while suspending and
 * retrieving only toggle IsSuspended on an established law.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using UnityEngine;

namespace PC.Laws
{
    /// <summary>
    /// A law of the running game: available once a parent law is established and no excluding law
    /// is (suspended or not); established for influence, then suspended and retrieved.
    /// </summary>
    public class PCLaw : ScriptableObject
    {
        private PCLawManager Manager;
        private bool IsSeenByPlayer;

        public PCLawAsset Asset { get; private set; }
        public bool Established { get; private set; }
        public bool IsSuspended { get; private set; }

        /// <summary>
        /// The tribes the law was last established, suspended or retrieved for.
        /// </summary>
        public List<PCCitizenTribe> Tribes { get; private set; } = new List<PCCitizenTribe>();

        public bool IsLawInForce => Established && !IsSuspended;
        public bool GetIsSeenByPlayer => IsSeenByPlayer;

        public IEnumerable<PCLaw> ExcludingLaws => LawsByIds(Asset.Data.ExcludingLaws);

        /// <summary>
        /// An empty parent list passes; otherwise any one established parent is enough, suspended
        /// or not. Example: parents A and B with only B established passes.
        /// </summary>
        public bool ParentLawEstablishedConditionPassed =>
            Asset.Data.ParentLaws.Count == 0 || LawsByIds(Asset.Data.ParentLaws).Any(law => law.Established);

        public bool LawExclusionConditionPassed => !ExcludingLaws.Any(law => law.Established);

        public static PCLaw Create(PCLawManager manager, PCLawAsset asset)
        {
            var law = CreateInstance<PCLaw>();
            law.name = asset.Data.ID;
            law.Manager = manager;
            law.Asset = asset;
            return law;
        }

        public string GetId() => Asset.Data.ID;

        public void SetIsSeenByPlayer(bool isSeen) => IsSeenByPlayer = isSeen;

        /// <summary>
        /// False with the reason when the law is established already, the cooldown runs, no parent
        /// law is established, an excluding law is, or the influence doesn't cover the cost.
        /// </summary>
        public bool CanBeEstablished(ref string reason, List<PCCitizenTribe> tribes, bool ignoreCost)
        {
            // Checks run in this order and the reason names only the first that fails, so an
            // established law during a cooldown reports Established. ignoreCost skips only the
            // influence check.
            if (Established)
            {
                reason = nameof(Established);
            }
            else if (Manager.GetState().Cooldown > 0)
            {
                reason = nameof(PCLawManagerState.Cooldown);
            }
            else if (!ParentLawEstablishedConditionPassed)
            {
                reason = nameof(ParentLawEstablishedConditionPassed);
            }
            else if (!LawExclusionConditionPassed)
            {
                reason = nameof(LawExclusionConditionPassed);
            }
            else if (!ignoreCost && !Manager.HasInfluence(Asset.Data.InfluenceCost))
            {
                reason = nameof(PCLawAsset.DataTuple.InfluenceCost);
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the law in force, spends its cost and starts the cooldown.
        /// </summary>
        public bool TryToEstablish(List<PCCitizenTribe> tribes, bool ignoreCost, bool silent)
        {
            string reason = null;
            if (!CanBeEstablished(ref reason, tribes, ignoreCost))
            {
                return false;
            }
            if (!ignoreCost)
            {
                Manager.SpendInfluence(Asset.Data.InfluenceCost);
            }
            var state = Manager.GetState();
            Established = true;
            IsSuspended = false;
            // The cooldown lives in the shared state, so it blocks every law, not just this one.
            // PCLawManager lowers it by the tick frequency each tick, down to 0; with
            // CooldownTicks 10 and frequency 1 that takes ten ticks.
            state.Cooldown = Asset.Data.CooldownTicks;
            SetTribes(tribes);
            if (!silent)
            {
                state.RaiseLawEstablished(this);
            }
            return true;
        }

        public bool TrySuspend(List<PCCitizenTribe> tribes, bool notify)
        {
            // A suspended or never-established law returns false and changes nothing; notify only
            // controls the event, the tribes are set either way.
            if (!IsLawInForce)
            {
                return false;
            }
            IsSuspended = true;
            SetTribes(tribes);
            if (notify)
            {
                Manager.GetState().RaiseLawSuspended(this);
            }
            return true;
        }

        public bool TryRetrieve(List<PCCitizenTribe> tribes)
        {
            // Only a suspended established law can be retrieved, and unlike TrySuspend the event
            // is always raised.
            if (!Established || !IsSuspended)
            {
                return false;
            }
            IsSuspended = false;
            SetTribes(tribes);
            Manager.GetState().RaiseLawRetrieved(this);
            return true;
        }

        private void SetTribes(List<PCCitizenTribe> tribes)
        {
            // Null keeps the current tribes. The comparison is order-sensitive, so A,B then B,A
            // counts as a change. The list is copied so later changes to the caller's list don't
            // reach Tribes.
            if (tribes == null || tribes.SequenceEqual(Tribes))
            {
                return;
            }
            Tribes = new List<PCCitizenTribe>(tribes);
            Manager.GetState().RaiseLawTribeSelectionChanged(this, Tribes);
        }

        /// <summary>
        /// IDs the manager doesn't know, null IDs and destroyed laws are dropped rather than
        /// yielded as null.
        /// </summary>
        private IEnumerable<PCLaw> LawsByIds(List<string> lawIds) =>
            lawIds.Select(id => Manager.TryGetLawById(id, out var law) ? law : null).Where(law => law);
    }
}
