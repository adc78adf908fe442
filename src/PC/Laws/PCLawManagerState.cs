using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using UnityEngine;

namespace PC.Laws
{
    /// <summary>
    /// The laws of the running game by their ID, the cooldown before the next law can be
    /// established, and the events raised as laws change.
    /// </summary>
    public class PCLawManagerState : ScriptableObject
    {
        public readonly Dictionary<string, PCLaw> LawsById = new Dictionary<string, PCLaw>();

        /// <summary>
        /// Game ticks left before another law can be established.
        /// </summary>
        public int Cooldown;

        public event Action<PCLaw> EventLawEstablished;
        public event Action<PCLaw> EventLawSuspension;
        public event Action<PCLaw> EventLawRetrieval;
        public event Action<PCLaw, List<PCCitizenTribe>> EventLawTribeSelectionChanged;

        /// <summary>
        /// Raised when a law is taken out of force for good.
        /// </summary>
        public event Action<PCLaw> EventNonSerializedLawRevoke;

        public bool IsAvailableDistrictAdministration => IsEffectInForce(PCLawAsset.EEffect.DistrictAdministration);
        public bool IsAvailableExtendedShift => IsEffectInForce(PCLawAsset.EEffect.ExtendedShift);

        public void ZeroCooldown() => Cooldown = 0;

        public void RaiseLawEstablished(PCLaw law) => EventLawEstablished?.Invoke(law);
        public void RaiseLawSuspended(PCLaw law) => EventLawSuspension?.Invoke(law);
        public void RaiseLawRetrieved(PCLaw law) => EventLawRetrieval?.Invoke(law);
        public void RaiseLawTribeSelectionChanged(PCLaw law, List<PCCitizenTribe> tribes) => EventLawTribeSelectionChanged?.Invoke(law, tribes);

        private bool IsEffectInForce(PCLawAsset.EEffect effect) => LawsById.Values.Any(law => law.IsLawInForce && law.Asset.Data.Effect == effect);
    }
}
