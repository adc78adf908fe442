using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.TechTree
{
    /// <summary>
    /// The tech tree of the running game: every perk by its ID, the research points to spend, and
    /// the perks that other systems ask about by name.
    /// </summary>
    public class PCTechTreeManagerState : ScriptableObject
    {
        public readonly Dictionary<string, PCTechTreePerk> PerksById = new Dictionary<string, PCTechTreePerk>();

        public int ResearchPoints;

        public PCTechTreePerk Sonar;
        public PCTechTreePerk ScavengerSwimmingPerk;
        public PCTechTreePerk ScavnegerCampWaterPerk;
        public PCTechTreePerk ScavengerCampClimbingPerk;

        public event Action<PCTechTreePerk> EventPerkUnlocked;

        public void RaisePerkUnlocked(PCTechTreePerk perk) => EventPerkUnlocked?.Invoke(perk);
    }
}
