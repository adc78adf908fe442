using UnityEngine;

namespace PC
{
    /// <summary>
    /// A resource as read from data/: its id, name, tooltip, the need activity it predicts,
    /// its category, icon and colour.
    /// </summary>
    public class PCResourceAsset : ScriptableObject
    {
        public PCDataGameResourcesTuple Data = new PCDataGameResourcesTuple();
        public PCResourceCategoryAsset Category;
        public Sprite Icon;
        public Color PrimitiveColor = Color.white;

        /// <summary>
        /// The tag that shows its icon inside a text.
        /// </summary>
        public string TextIcon;

        public bool HasSprite => Icon;

        public Sprite GetIcon => Icon;

        public string Name() => Data.Name;
    }
}
