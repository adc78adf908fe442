using System.Collections.Generic;
using System.Linq;
using PC.TechTree;
using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// The deposits lying in the world, the kinds of data/ and whether research locks them;
    /// grows the deposits back each tick.
    /// </summary>
    public class PCResourceDepositManager : ScriptableObject, ITimeClient
    {
        public List<PCResourceDepositAsset> DepositAssets = new List<PCResourceDepositAsset>();
        public PCResourceManager ResourceManager;

        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private ITimeManager TimeManager;

        public List<PCResourceDepositInstance> Deposits { get; } = new List<PCResourceDepositInstance>();

        /// <summary>
        /// Sets up a new game: no deposits yet, growing back on the game's ticks.
        /// </summary>
        public void SetUpNewGame()
        {
            Deposits.Clear();
            if (TimeManager != null)
            {
                TimeManager.UnregisterClient(this);
                TimeManager.RegisterClient(this, 1);
            }
        }

        /// <summary>
        /// A deposit of the kind on the structure.
        /// </summary>
        public PCResourceDepositInstance CreateDeposit(PCResourceDepositAsset asset, PCStructureInstance structure)
        {
            var deposit = PCResourceDepositInstance.Create(asset, this, structure);
            deposit.EventNonSerializedDepositRemoved += d => Deposits.Remove(d);
            Deposits.Add(deposit);
            return deposit;
        }

        public bool IsLocked(PCResourceDepositAsset asset) => TechTreeManager && !TechTreeManager.ArePerksFromListUnlocked(asset.Data.RequiredTech);

        public void OnTick(int tickFrequency)
        {
            foreach (var deposit in Deposits.ToList())
            {
                deposit.OnTick();
            }
        }
    }
}
