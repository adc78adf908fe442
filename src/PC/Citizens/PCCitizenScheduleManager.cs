using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace PC.Citizens
{
    /// <summary>
    /// The citizens' day: the cycle of named phases (work, leisure, rest...) that the game's
    /// defaults give, with their lengths in ticks; follows the game tick and raises an event when
    /// the phase changes.
    /// </summary>
    public class PCCitizenScheduleManager : ScriptableObject
    {
        [Inject] private PCDefaults Defaults;

        private List<(string Name, int Ticks)> Phases => Defaults.Data.Phases;

        public string WorkPhaseName = "Phase_Work";
        public string RestPhaseName = "Phase_Rest";

        public string Phase { get; private set; } = string.Empty;
        public int TickInCycle { get; private set; }
        public int TicksToPhaseEnd { get; private set; }

        /// <summary>
        /// Raised with the name of the phase that begins.
        /// </summary>
        public event Action<string> EventPhase;

        public int CycleTicks
        {
            get
            {
                int ticks = 0;
                foreach (var phase in Phases)
                {
                    ticks += Mathf.Max(0, phase.Ticks);
                }
                return ticks;
            }
        }

        public bool IsWorkPhase() => Phase == WorkPhaseName;

        public int GetPhaseTicks(string phaseName) => Phases.Find(p => p.Name == phaseName).Ticks;

        /// <summary>
        /// Places the day at the given game tick; raises the phase event when the phase is a new one.
        /// </summary>
        public void SetTick(int tick)
        {
            int cycle = CycleTicks;
            if (cycle <= 0)
            {
                return;
            }
            TickInCycle = tick % cycle;
            int phaseEnd = 0;
            foreach (var phase in Phases)
            {
                phaseEnd += Mathf.Max(0, phase.Ticks);
                if (TickInCycle < phaseEnd)
                {
                    TicksToPhaseEnd = phaseEnd - TickInCycle;
                    if (Phase != phase.Name)
                    {
                        Phase = phase.Name;
                        EventPhase?.Invoke(Phase);
                    }
                    return;
                }
            }
        }
    }
}
