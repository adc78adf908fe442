using System;
using System.Collections.Generic;
using UnityEngine;
using VM;

namespace PC.WorldView
{
    /// <summary>
    /// The look of a building in the world: the part of its model shown for its mode, how far
    /// its construction shows (up to its share of the whole, for a building of several parts),
    /// and its special effect.
    /// </summary>
    public class PCWorldViewBuilding : MonoBehaviour
    {
        /// <summary>
        /// The part of the model shown for a mode.
        /// </summary>
        [Serializable]
        public class ModeVisual
        {
            public string ModeId;
            public GameObject Visual;
        }

        public List<ModeVisual> Modes = new List<ModeVisual>();
        public GameObject SpecialFX;
        public Transform SpecialFXPivot;

        /// <summary>
        /// The share of the whole construction at which this part is complete.
        /// </summary>
        public float PercentLimit = 1f;

        public VMScriptableObject AssetObject { get; private set; }
        public string CurrentModeId { get; private set; }
        public float Progress { get; private set; } = 1f;
        public bool IsBuilt { get; private set; } = true;
        public bool Initialized { get; private set; }

        public int ModesCount => Modes.Count;

        public void SetAssetObject(VMScriptableObject assetObject) => AssetObject = assetObject;

        /// <summary>
        /// Shows the part of the mode (with none found, the first).
        /// </summary>
        public void SetMode(string modeId)
        {
            CurrentModeId = modeId;
            bool anyMatch = Modes.Exists(m => m.ModeId == modeId);
            for (int i = 0; i < Modes.Count; i++)
            {
                if (Modes[i].Visual)
                {
                    Modes[i].Visual.SetActive(anyMatch ? Modes[i].ModeId == modeId : i == 0);
                }
            }
        }

        public void Init() => Initialized = true;

        /// <summary>
        /// Shows the construction at the progress of the whole, scaled to this part's share.
        /// </summary>
        public void SetProgress(float progress, bool isOverride)
        {
            Progress = Mathf.Clamp01(PercentLimit > 0f ? progress / PercentLimit : 1f);
            IsBuilt = Progress >= 1f;
        }

        /// <summary>
        /// Shows a demolition: the progress taken away from the whole.
        /// </summary>
        public void SetRevertedProgress(float progress, bool isOverride) => SetProgress(1f - progress, isOverride);

        public void ShowBuilded()
        {
            Progress = 1f;
            IsBuilt = true;
        }
    }
}
