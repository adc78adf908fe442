/*
 * Keeps the tech tree's running data in a lazily created PCTechTreeManagerState, which the set-up,
 * the tick handler and every query reach through GetState. SetUpNewGame fills the perk dictionary
 * from the perk assets, looks up the four named perks by their asset IDs, and then registers with
 * the time manager using ResearchGainIntervalTicks. The perk queries read only that dictionary, so
 * before set-up they find no perks and report them as locked.
 */
using System.Collections.Generic;
using System.Linq;
using PC.PCInput;
using UnityEngine;
using Zenject;

namespace PC.TechTree
{
    /// <summary>
    /// Sets up the tech tree of a new game from its perk assets and earns research points over
    /// the game ticks; answers which perks and buildings are unlocked.
    /// </summary>
    [CreateAssetMenu(fileName = "PCTechTreeManager", menuName = "PC/TechTree/TechTreeManager")]
    public class PCTechTreeManager : ScriptableObject, ITimeClient
    {
        [Inject] private IInputManager InputManagerInternal;
        [Inject] private ITimeManager TimeManager;
        [Inject] private PCBuildingManager BuildingManager;

        public PCAssetSet<PCTechTreePerkAsset> PerkSet = new PCAssetSet<PCTechTreePerkAsset>();
        public PCAssetSet<PCTechTreeCategoryAsset> TechTreeCategoriesSet = new PCAssetSet<PCTechTreeCategoryAsset>();

        [SerializeField] private PCTechTreePerkAsset SonarPerkAsset;
        [SerializeField] private PCTechTreePerkAsset ScavengerSwimmingPerkAsset;
        [SerializeField] private PCTechTreePerkAsset ScavengerCampWaterPerkAsset;
        [SerializeField] private PCTechTreePerkAsset ScavengerCampClimbingPerkAsset;

        [SerializeField] private int StartingResearchPoints;

        /// <summary>
        /// Research points earned every <see cref="ResearchGainIntervalTicks"/> game ticks.
        /// </summary>
        [SerializeField] private int ResearchPointsGain;
        [SerializeField] private int ResearchGainIntervalTicks = 100;

        private PCTechTreeManagerState State;

        public IInputManager InputManager => InputManagerInternal;

        public PCTechTreeManagerState GetState()
        {
            // Unity's object truth test also treats a destroyed state instance as missing, so it
            // is created again.
            if (!State)
            {
                State = CreateInstance<PCTechTreeManagerState>();
            }
            return State;
        }

        /// <summary>
        /// Creates every perk of <see cref="PerkSet"/> locked and gives the starting research points.
        /// </summary>
        public void SetUpNewGame()
        {
            var state = GetState();
            // Clearing first means a repeated set-up keeps no perks from an earlier game.
            state.PerksById.Clear();
            foreach (var asset in PerkSet.GetAssets())
            {
                // Two assets with the same ID do not throw; the later asset replaces the earlier
                // perk.
                state.PerksById[asset.Data.ID] = PCTechTreePerk.Create(this, asset);
            }
            // FindPerk gives null when the serialized asset is unassigned or its ID is not in
            // PerkSet.
            state.Sonar = FindPerk(SonarPerkAsset);
            state.ScavengerSwimmingPerk = FindPerk(ScavengerSwimmingPerkAsset);
            state.ScavnegerCampWaterPerk = FindPerk(ScavengerCampWaterPerkAsset);
            state.ScavengerCampClimbingPerk = FindPerk(ScavengerCampClimbingPerkAsset);
            state.ResearchPoints = StartingResearchPoints;
            TimeManager.RegisterClient(this, ResearchGainIntervalTicks);
        }

        /// <summary>
        /// Each call adds the fixed gain and ignores tickFrequency. For example, with a gain of 5,
        /// three calls add 15 points.
        /// </summary>
        public void OnTick(int tickFrequency) => GetState().ResearchPoints += ResearchPointsGain;

        public PCTechTreePerk GetPerkById(string perkId) => GetState().PerksById.TryGetValue(perkId, out var perk) ? perk : null;

        public bool IsPerkUnlocked(string perkId)
        {
            var perk = GetPerkById(perkId);
            // An unknown ID gives null, so it counts as locked.
            return perk && !perk.IsLocked();
        }

        /// <summary>
        /// A null list passes, and so does an empty one, because All is true on no elements.
        /// </summary>
        public bool ArePerksFromListUnlocked(IEnumerable<string> perkIds) => perkIds == null || perkIds.All(IsPerkUnlocked);

        /// <summary>
        /// The buildings that locked perks still hold back.
        /// </summary>
        public IEnumerable<PCBuilding> GetBuildingsToUnlockList() =>
            BuildingManager.GetAllBuildings().Select(pair => pair.Value).Where(building => building.IsPerkLocked());

        /// <summary>
        /// An unassigned serialized asset skips the lookup.
        /// </summary>
        private PCTechTreePerk FindPerk(PCTechTreePerkAsset asset) => asset ? GetPerkById(asset.Data.ID) : null;
    }
}
