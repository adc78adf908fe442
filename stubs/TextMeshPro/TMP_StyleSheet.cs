// Stand-in for TMPro.TMP_StyleSheet (TextMesh Pro package), written for this project's stand-in engine.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A set of text styles. Its list is private, as in TextMesh Pro, where the game reaches it by
    /// reflection under the same name.
    /// </summary>
    public class TMP_StyleSheet : ScriptableObject
    {
        [SerializeField]
        private List<TMP_Style> m_StyleList = new List<TMP_Style>();

        /// <summary>
        /// Refreshes every style after the list changed.
        /// </summary>
        public void RefreshStyles()
        {
            foreach (var style in m_StyleList)
            {
                style.RefreshStyle();
            }
        }
    }
}
