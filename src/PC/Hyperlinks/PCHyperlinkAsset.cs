using UnityEngine;

namespace PC.Hyperlinks
{
    /// <summary>
    /// A link to a place in the UI: the window, the place inside it and, by default, its target's ID.
    /// </summary>
    [CreateAssetMenu(fileName = "PCHyperlinkAsset", menuName = "PC/Hyperlinks/HyperlinkAsset")]
    public class PCHyperlinkAsset : ScriptableObject
    {
        public PCDataHyperlinksTuple.EDestination Destination;
        public PCDataHyperlinksTuple.EChildDestination ChildDestination;

        /// <summary>
        /// The target's ID, used when the link's user gives none of its own.
        /// </summary>
        public string ChildId;
    }
}
