// Stand-in for TMPro.TMP_Style (TextMesh Pro package), written for this project's stand-in engine.
using System;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A named pair of rich-text tags that a &lt;style&gt; tag stands for.
    /// </summary>
    [Serializable]
    public class TMP_Style
    {
        [SerializeField]
        private string Name;

        [SerializeField]
        private string OpeningDefinition;

        [SerializeField]
        private string ClosingDefinition;

        internal TMP_Style(string styleName, string styleOpeningDefinition, string styleClosingDefinition)
        {
            Name = styleName;
            OpeningDefinition = styleOpeningDefinition;
            ClosingDefinition = styleClosingDefinition;
        }

        public string name => Name;

        public string styleOpeningDefinition => OpeningDefinition;

        public string styleClosingDefinition => ClosingDefinition;

        /// <summary>
        /// Turns the definitions into the text parser's form; the stand-in has no parser.
        /// </summary>
        public void RefreshStyle()
        {
        }
    }
}
