using System;
using System.Collections.Generic;
using System.Linq;
using PC.GameEvents;
using VM;

namespace PC.Buildings
{
    /// <summary>
    /// The modules of a derelict building: approached one by one, then scavenged; raises its
    /// events when scavenging is asked for and done and when approaching becomes possible.
    /// </summary>
    public class PCBuildingDerelictModulesController : VMSerializableScriptableObject
    {
        public List<PCBuildingDerelictModule> DerelictModules { get; } = new List<PCBuildingDerelictModule>();

        /// <summary>
        /// The event an approach has opened and that is not answered yet.
        /// </summary>
        public PCGameEventInstance ApproachingEvent { get; set; }

        /// <summary>
        /// How far the scavenging has got, in percent.
        /// </summary>
        public int ScavengeProgressPercent { get; private set; }

        public event Action EventNonSerializedScavengeRequested;
        public event Action EventNonSerializedScavengeCompleted;
        public event Action EventNonSerializedApproachAvailabilityChanged;

        public static PCBuildingDerelictModulesController Create(PCBuildingInstance building)
        {
            var controller = CreateInstance<PCBuildingDerelictModulesController>();
            controller.name = "DerelictModules";
            var products = building.GetDeconstructionProducts();
            controller.DerelictModules.Add(PCBuildingDerelictModule.Create(building.GetStructureInstance(), products, 0));
            foreach (var module in controller.DerelictModules)
            {
                module.EventNonSerializedStateChanged += _ => controller.EventNonSerializedApproachAvailabilityChanged?.Invoke();
            }
            return controller;
        }

        public bool IsStateReachedByAllModules(PCBuildingDerelictModule.State state) => DerelictModules.All(m => m.IsStateReached(state));

        public bool IsStateReachedByAnyModule(PCBuildingDerelictModule.State state) => DerelictModules.Any(m => m.CurrentState == state);

        public bool IsAnyModuleDuringScavenging() => DerelictModules.Any(m => m.CurrentState == PCBuildingDerelictModule.State.Scavenging);

        public bool CanApproachForEvent() => !ApproachingEvent && DerelictModules.Any(m => m.CurrentState == PCBuildingDerelictModule.State.Suspicious);

        public void RequestScavenge()
        {
            foreach (var module in DerelictModules.Where(m => !m.IsStateReached(PCBuildingDerelictModule.State.Scavenging)))
            {
                module.SetState(PCBuildingDerelictModule.State.Scavenging);
            }
            ScavengeProgressPercent = 0;
            EventNonSerializedScavengeRequested?.Invoke();
        }

        /// <summary>
        /// Scavenging went on: at 100 percent every module is scavenged.
        /// </summary>
        public void SetScavengeProgress(int percent)
        {
            ScavengeProgressPercent = Math.Min(100, percent);
            if (ScavengeProgressPercent < 100)
            {
                return;
            }
            foreach (var module in DerelictModules)
            {
                module.SetState(PCBuildingDerelictModule.State.Scavenged);
            }
            EventNonSerializedScavengeCompleted?.Invoke();
        }
    }
}
