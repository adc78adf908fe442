using UnityEngine;

namespace PC
{
    /// <summary>
    /// Icons and colours of the toolbar's basic tools, read from data/.
    /// </summary>
    public class PCUIBasicIconsVisualDefinition : ScriptableObject
    {
        public Sprite RoadDeconstructionIcon;
        public Color RoadDeconstructionColor = Color.white;
    }
}
