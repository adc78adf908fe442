using System;
using System.Collections.Generic;
using PC.Citizens;
using PC.PCInput;
using UnityEngine;
using Zenject;

namespace PC.Laws
{
    /// <summary>
    /// Sets up the laws of a new game from their assets, counts down the establishing cooldown
    /// over the game ticks and pays the laws' influence costs.
    /// </summary>
    [CreateAssetMenu(fileName = "PCLawManager", menuName = "PC/Laws/LawManager")]
    public class PCLawManager : ScriptableObject, ITimeClient
    {
        /// <summary>
        /// A category (tree) of the law tree.
        /// </summary>
        [Serializable]
        public class CategoryData
        {
            public string LocalizationKey;
            public Color Color = Color.white;
            public Sprite BackgroundImage;
        }

        [Inject] private IInputManager InputManagerInternal;
        [Inject] private ITimeManager TimeManager;
        [Inject] private PCCitizenInfluenceManager CitizenInfluenceManager;

        [SerializeField] private PCAssetSet<PCLawAsset> LawSet = new PCAssetSet<PCLawAsset>();

        /// <summary>
        /// The law tree's categories by their ID.
        /// </summary>
        public Dictionary<string, CategoryData> Categories = new Dictionary<string, CategoryData>();

        /// <summary>
        /// Whether this game has districts at all; laws then decide whether they can be administered.
        /// </summary>
        public bool DistrictAdministrationSupported;

        private PCLawManagerState State;

        public IInputManager InputManager => InputManagerInternal;

        public PCLawManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCLawManagerState>();
            }
            return State;
        }

        public PCAssetSet<PCLawAsset> GetLawAssetSet() => LawSet;

        /// <summary>
        /// Creates every law of the law set, none established, with no cooldown.
        /// </summary>
        public void SetUpNewGame()
        {
            var state = GetState();
            state.LawsById.Clear();
            foreach (var asset in LawSet.GetAssets())
            {
                state.LawsById[asset.Data.ID] = PCLaw.Create(this, asset);
            }
            state.Cooldown = 0;
            TimeManager.RegisterClient(this, 1);
        }

        public void OnTick(int tickFrequency)
        {
            var state = GetState();
            state.Cooldown = Mathf.Max(0, state.Cooldown - tickFrequency);
        }

        public bool TryGetLawById(string lawId, out PCLaw law)
        {
            law = null;
            return lawId != null && GetState().LawsById.TryGetValue(lawId, out law);
        }

        public bool HasInfluence(int amount) => CitizenInfluenceManager.Influence >= amount;

        public void SpendInfluence(int amount) => CitizenInfluenceManager.Influence -= amount;
    }
}
