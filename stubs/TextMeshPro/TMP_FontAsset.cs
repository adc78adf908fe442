// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro package), written for this project's stand-in engine.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A font for TextMesh Pro texts. The stand-in draws no glyphs, so it has no atlas to fill.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>
        /// Drops the glyphs a dynamic font collected into its atlas; the stand-in collects none.
        /// </summary>
        public void ClearFontAssetData(bool setAtlasSizeToZero = false)
        {
        }
    }
}
