using UnityEngine;

namespace PC
{
    /// <summary>
    /// The UI's shared look, read from data/: how fast panels show and hide, and the colours
    /// of good and bad values.
    /// </summary>
    public class PCUICommonVisualDefinition : ScriptableObject
    {
        public float ShowHideAnimationSpeed = 0.25f;
        public Color PositiveColor = Color.green;
        public Color NegativeColor = Color.red;

        public Color GetPositivityColor(bool positive) => positive ? PositiveColor : NegativeColor;
    }
}
