using UnityEngine;

namespace VM
{
    /// <summary>
    /// A sprite kept as an asset of its own, so that views can share it by reference.
    /// </summary>
    [CreateAssetMenu(fileName = "VMSpriteAsset", menuName = "VM/UI/SpriteAsset")]
    public class VMSpriteAsset : VMScriptableObject
    {
        public Sprite Sprite;
    }
}
