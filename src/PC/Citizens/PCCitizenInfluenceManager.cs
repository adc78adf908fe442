using System;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The influence the tribes give the player to establish laws: each period it grows by the
    /// citizens of the active tribes; laws spend it. Raises an event when it changes.
    /// </summary>
    public class PCCitizenInfluenceManager : ScriptableObject
    {
        public int StartingInfluence;
        public float InfluencePerCitizen = 0.1f;
        public int PeriodTicks = 300;

        private int InfluenceValue;

        public event Action EventNonSerializedInfluenceChanged;

        public int Influence
        {
            get => InfluenceValue;
            set
            {
                if (InfluenceValue != value)
                {
                    InfluenceValue = value;
                    EventNonSerializedInfluenceChanged?.Invoke();
                }
            }
        }

        public void SetUpNewGame()
        {
            InfluenceValue = StartingInfluence;
            EventNonSerializedInfluenceChanged?.Invoke();
        }

        public void OnTick(int tick, int activeCitizens)
        {
            if (PeriodTicks > 0 && tick % PeriodTicks == 0)
            {
                Influence += Mathf.FloorToInt(activeCitizens * InfluencePerCitizen);
            }
        }
    }
}
