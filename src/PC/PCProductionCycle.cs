using System;
using VM;

namespace PC
{
    /// <summary>
    /// The work of one cycle of a client (a construction, a production): the points gathered
    /// towards the points it needs; raises events when it runs, stops for lack of work and resumes.
    /// </summary>
    public class PCProductionCycle : VMSerializableScriptableObject
    {
        public object GetProductionClient { get; private set; }
        public int ProductionPoints { get; private set; }

        /// <summary>
        /// Whether the cycle undoes work (a construction being taken back).
        /// </summary>
        public bool IsReverted { get; set; }

        private int CurrentPoints;
        private bool Running;
        private bool Breaked;
        private bool ProductiveLastTick;
        private bool HideProgress;

        public event Action<PCProductionCycle> EventNonSerializedCycleRunned;
        public event Action<PCProductionCycle> EventNonSerializedProductionBreaked;
        public event Action<PCProductionCycle> EventNonSerializedProductionResumed;

        public static PCProductionCycle Create(object client, int productionPoints, bool hideProgress = false)
        {
            var cycle = CreateInstance<PCProductionCycle>();
            cycle.name = "ProductionCycle";
            cycle.GetProductionClient = client;
            cycle.ProductionPoints = Math.Max(1, productionPoints);
            cycle.HideProgress = hideProgress;
            return cycle;
        }

        public int GetCurrentProductionPoints() => CurrentPoints;

        public float GetProgress() => Math.Min(1f, (float)CurrentPoints / ProductionPoints);

        public bool IsProgressHidden() => HideProgress;

        public bool IsRunning() => Running && !Breaked;

        public bool LastTickWasProductive() => ProductiveLastTick;

        /// <summary>
        /// Starts a cycle from no points.
        /// </summary>
        public void Run()
        {
            CurrentPoints = 0;
            Running = true;
            Breaked = false;
            EventNonSerializedCycleRunned?.Invoke(this);
        }

        /// <summary>
        /// Adds a tick's points; no points breaks the work, points after a break resume it.
        /// True when the cycle has all its points.
        /// </summary>
        public bool AddProductionPoints(int points)
        {
            if (!Running)
            {
                Run();
            }
            ProductiveLastTick = points > 0;
            if (!ProductiveLastTick)
            {
                if (!Breaked)
                {
                    Breaked = true;
                    EventNonSerializedProductionBreaked?.Invoke(this);
                }
                return false;
            }
            if (Breaked)
            {
                Breaked = false;
                EventNonSerializedProductionResumed?.Invoke(this);
            }
            CurrentPoints = Math.Min(ProductionPoints, CurrentPoints + points);
            if (CurrentPoints < ProductionPoints)
            {
                return false;
            }
            Running = false;
            return true;
        }
    }
}
