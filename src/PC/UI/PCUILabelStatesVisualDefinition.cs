using UnityEngine;

namespace PC.UI
{
    /// <summary>
    /// The looks of the state labels of carriers and requests, read from data/.
    /// </summary>
    public class PCUILabelStatesVisualDefinition : ScriptableObject
    {
    }
}
