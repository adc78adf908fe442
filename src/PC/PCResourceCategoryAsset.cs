using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A category of resources (food, materials...), read from data/.
    /// </summary>
    public class PCResourceCategoryAsset : ScriptableObject
    {
        [Serializable]
        public class CategoryData
        {
            public string ID;
            public string Name;
        }

        public CategoryData Data = new CategoryData();
    }
}
