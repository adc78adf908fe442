using UnityEngine;

namespace PC
{
    /// <summary>
    /// How deposits look in the world, read from data/: the colours of a full, an empty and a
    /// highlighted deposit.
    /// </summary>
    public class PCDepositDefaultsAsset : ScriptableObject
    {
        public Color FullColor = Color.white;
        public Color EmptyColor = Color.gray;
        public Color HighlightColor = new Color(1f, 0.92f, 0.016f);
    }
}
