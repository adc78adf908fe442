using System.Collections.Generic;
using PC.Citizens;
using VM;

namespace PC.Buildings
{
    /// <summary>
    /// A mode of a building archetype (its function in one variant), locked until its perk is
    /// researched, with the skilled workers' places its production asks for.
    /// </summary>
    public class PCBuildingModeInstance : VMSerializableScriptableObject
    {
        public PCDataBuildingsModesTuple.ModeTuple Data { get; private set; }

        /// <summary>
        /// The skilled places of its workforce by skill.
        /// </summary>
        public Dictionary<PCCitizenSkill, int> ProductionSlotsBySkills { get; } = new Dictionary<PCCitizenSkill, int>();

        private PCBuildingModesManager Manager;

        public static PCBuildingModeInstance Create(PCBuildingModesManager manager, PCDataBuildingsModesTuple.ModeTuple data)
        {
            var mode = CreateInstance<PCBuildingModeInstance>();
            mode.name = data.ID;
            mode.Data = data;
            mode.Manager = manager;
            return mode;
        }

        public string GetId() => Data.ID;

        public bool IsLocked() => Manager && Manager.IsModeLocked(this);

        public bool IsPerkLocked() => IsLocked();
    }
}
