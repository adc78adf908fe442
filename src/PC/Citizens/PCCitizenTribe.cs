/*
 * Builds a tribe from its asset and bundles the per-tribe managers for its citizens, skills,
 * ideologies, leader, experience and unrest, plus trait instances made from the asset's trait IDs.
 * Most getters forward to the asset data or to these managers. Whether the tribe counts as arrived
 * or active is decided by the citizens manager's arrival flag and the citizen list.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Citizens.Needs;
using PC.Traits;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A tribe in the running game: its citizens, relations to the other tribes, skills,
    /// ideologies, leader, experience, unrest and traits.
    /// </summary>
    public class PCCitizenTribe : ScriptableObject
    {
        /// <summary>
        /// Filled from outside through GetRelations, which hands out this dictionary itself.
        /// </summary>
        private readonly Dictionary<PCCitizenTribe, PCCitizenTribeRelation> Relations = new Dictionary<PCCitizenTribe, PCCitizenTribeRelation>();
        private readonly List<PCTraitInstance> OwnTraits = new List<PCTraitInstance>();

        public PCCitizenTribeAsset Asset { get; private set; }
        public PCCitizenNeedsDataManager GetNeedsDataManager { get; private set; }
        /// <summary>
        /// Read by IsActive, by the high-need test and by the citizen manager's counts; this class
        /// never adds to it.
        /// </summary>
        public readonly List<PCCitizen> Citizens = new List<PCCitizen>();

        public PCCitizenTribeCitizensManager TribeCitizensManager { get; private set; }
        public PCCitizenTribeSkillsManager TribeSkills { get; private set; }
        public PCCitizenTribeIdeologyManager TribeIdeologyManager { get; private set; }
        public PCCitizenTribeLeaderManager TribeLeaderManager { get; private set; }
        public PCCitizenTribeExperience TribeExperience { get; private set; }
        public PCCitizenTribeUnrest TribeUnrest { get; private set; }

        public Color MainColor => Asset.MainColor;
        public Sprite EmblemIcon => Asset.EmblemIcon;
        public List<Material> MaleColorMaterials => Asset.MaleColorMaterials;
        public List<Material> FemaleColorMaterials => Asset.FemaleColorMaterials;
        public List<string> TraitsList => Asset.Data.Traits;
        public IEnumerable<string> HighNeedsIds => Asset.Data.HighNeeds;
        public PCCitizenLeader TribeLeader => TribeLeaderManager.TribeLeader;

        public static PCCitizenTribe Create(PCCitizenTribeAsset asset, PCCitizenManager citizenManager)
        {
            var tribe = CreateInstance<PCCitizenTribe>();
            tribe.name = asset.name;
            tribe.Asset = asset;
            tribe.GetNeedsDataManager = citizenManager.NeedsDataManager;
            // The leader manager is created last, once the other managers and the own traits
            // exist.
            tribe.TribeCitizensManager = new PCCitizenTribeCitizensManager(tribe);
            tribe.TribeSkills = new PCCitizenTribeSkillsManager(tribe, citizenManager);
            tribe.TribeIdeologyManager = new PCCitizenTribeIdeologyManager(tribe, citizenManager);
            tribe.TribeExperience = new PCCitizenTribeExperience(tribe);
            tribe.TribeUnrest = new PCCitizenTribeUnrest(tribe);
            var traitsManager = citizenManager.TraitsManager;
            if (traitsManager)
            {
                // Trait IDs with no matching asset are skipped; without a traits manager the tribe
                // has no own traits.
                foreach (var traitAsset in asset.Data.Traits.Select(traitsManager.GetTraitAsset).Where(t => t))
                {
                    tribe.OwnTraits.Add(PCTraitInstance.Create(traitAsset, "Tribe", citizenManager.FindTribe));
                }
            }
            tribe.TribeLeaderManager = new PCCitizenTribeLeaderManager(tribe, citizenManager);
            return tribe;
        }

        public string GetId() => Asset.Data.ID;

        /// <summary>
        /// Name and description are translated from their keys on every call.
        /// </summary>
        public string GetName() => Asset.Data.NameKey.GetTranslationFromId();

        public string GetDescription() => Asset.Data.DescriptionKey.GetTranslationFromId();

        /// <summary>
        /// A tribe is open to the player from its arrival.
        /// </summary>
        public bool IsUnlocked => TribeCitizensManager.HasArrived;

        /// <summary>
        /// A tribe takes part in the game from its arrival while it has citizens.
        /// </summary>
        public bool IsActive() => TribeCitizensManager.HasArrived && Citizens.Count > 0;

        public Dictionary<PCCitizenTribe, PCCitizenTribeRelation> GetRelations() => Relations;

        public List<PCTraitInstance> GetOwnTraits() => OwnTraits;

        public List<PCCitizenSkillInstance> GetSkills() => TribeSkills.Skills;

        /// <summary>
        /// Returns null when the tribe has no skill with that ID.
        /// </summary>
        public PCCitizenSkillInstance GetSkill(string skillId) => TribeSkills.Skills.FirstOrDefault(s => s.GetSkill().GetId() == skillId);

        public PCCitizenIdeologyInstance GetMainIdeology() => TribeIdeologyManager.MainIdeology;

        public PCCitizenIdeologyInstance GetSecondaryIdeology() => TribeIdeologyManager.SecondaryIdeology;

        /// <summary>
        /// A high need of the tribe is open to its citizens while any of them has no critical problem.
        /// </summary>
        public bool DoCitizensHaveUnlockedNeed(string needId) =>
            Asset.Data.HighNeeds.Contains(needId) && Citizens.Any(c => c.StatusManager.Statuses.All(s => s.Data.Tier != PCDataCitizenStatusesTuple.ETier.Critical_Problem));
    }
}
