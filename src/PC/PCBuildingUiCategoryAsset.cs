using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A category of the buildings toolbar (survival, extraction, logistics...), read from data/.
    /// </summary>
    public class PCBuildingUiCategoryAsset : ScriptableObject
    {
        [Serializable]
        public class CategoryData
        {
            public string ID;
            public string Name;
            public string NameKey;
            public string Description;
            public int UiIndex;
        }

        public CategoryData Data = new CategoryData();
        public Sprite Sprite;

        /// <summary>
        /// Whether it holds roads and the like rather than buildings.
        /// </summary>
        public bool IsLogistic;

        public string Id => Data.ID;
    }
}
