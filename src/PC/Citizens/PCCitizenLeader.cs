using System;
using System.Collections.Generic;
using System.Linq;
using PC.GameEvents;
using PC.Laws;
using PC.Traits;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A leader a tribe can have, read from data/: name, title, traits and the advice it gives
    /// about game events and laws. A tribe holds its own copy of each of its candidates.
    /// </summary>
    public class PCCitizenLeader : ScriptableObject
    {
        /// <summary>
        /// An advice about the event or law whose id is TargetID (the name of its object), at a level
        /// (the higher, the more it matters), with the choice it favours if any.
        /// </summary>
        [Serializable]
        public class Advice
        {
            public string TargetID;
            public int Level;
            public string Text;
            public PCGameEventChoiceAsset Choice;
        }

        public string Name;
        public string Title;
        public string ActorID;
        public List<string> TraitsList = new List<string>();
        public List<Advice> Advices = new List<Advice>();

        private readonly List<PCTraitInstance> Traits = new List<PCTraitInstance>();

        public PCCitizenTribe Tribe { get; private set; }

        /// <summary>
        /// The tribe's copy of the leader asset, with its traits.
        /// </summary>
        public static PCCitizenLeader CreateForTribe(PCCitizenLeader asset, PCCitizenTribe tribe, PCTraitsManager traitsManager, Func<string, PCCitizenTribe> findTribe)
        {
            var leader = Instantiate(asset);
            leader.name = asset.name;
            leader.Tribe = tribe;
            if (traitsManager)
            {
                foreach (var traitAsset in leader.TraitsList.Select(traitsManager.GetTraitAsset).Where(t => t))
                {
                    leader.Traits.Add(PCTraitInstance.Create(traitAsset, "Leader", findTribe));
                }
            }
            return leader;
        }

        public List<PCTraitInstance> GetTraits() => Traits;

        /// <summary>
        /// The advice about the event, the most important first.
        /// </summary>
        public List<Advice> GiveAdvicesAbout(PCGameEventInstance eventInstance) => GetAdvices(eventInstance);

        public List<Advice> GiveAdvicesAboutLaw(PCLaw law) => GetAdvices(law);

        public bool IsThereAnyAdvices(PCGameEventInstance eventInstance) => GetAdvices(eventInstance).Any(a => !string.IsNullOrEmpty(a.Text));

        public bool IsThereAnyAdvicesAboutLaw(PCLaw law) => GetAdvices(law).Any(a => !string.IsNullOrEmpty(a.Text));

        /// <summary>
        /// The choices of the event the leader favours.
        /// </summary>
        public List<PCGameEventChoiceAsset> GetHighlightedChoices(PCGameEventInstance eventInstance) =>
            GetAdvices(eventInstance).Where(a => a.Choice).Select(a => a.Choice).ToList();

        private List<Advice> GetAdvices(object target)
        {
            string targetId = target is UnityEngine.Object unityObject ? (unityObject ? unityObject.name : null) : target?.ToString();
            return Advices.Where(a => targetId != null && a.TargetID == targetId).OrderByDescending(a => a.Level).ToList();
        }
    }
}
