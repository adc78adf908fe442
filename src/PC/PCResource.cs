using System;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// A resource of the game, read from data/ (its data in its asset), and the amount the
    /// settlement holds now; raises its events when that amount changes.
    /// </summary>
    public class PCResource : VMSerializableScriptableObject
    {
        public PCResourceAsset Asset;

        /// <summary>
        /// The amount held in the settlement's storages.
        /// </summary>
        public int Amount { get; private set; }

        /// <summary>
        /// How much of it the settlement is expected to use a day.
        /// </summary>
        public float PredictedUsage { get; set; }

        public event Action<PCResource> ValueChanged;
        public event Action<(PCResource, int)> EventNonSerializedValueChanged;

        public PCResourceCategoryAsset Category => Asset.Category;

        public string GetId() => Asset.Data.ID;

        public bool IsHumanTypeResource() => Asset.Data.IsHuman;

        public int GetResourceValue() => Amount;

        /// <summary>
        /// The amount storages hold at most (none: no limit).
        /// </summary>
        public int ResourceLimit => Asset.Data.Limit > 0 ? Asset.Data.Limit : int.MaxValue;

        public int SortIndex => Asset.Data.SortIndex;

        public string GetName => Asset.Data.Name;

        public Sprite Icon => Asset.Icon;

        public void SetAmount(int amount)
        {
            if (Amount == amount)
            {
                return;
            }
            Amount = amount;
            ValueChanged?.Invoke(this);
            EventNonSerializedValueChanged?.Invoke((this, amount));
        }
    }
}
