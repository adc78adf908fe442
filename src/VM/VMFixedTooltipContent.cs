using System.Linq;
using TMPro;
using UnityEngine;

namespace VM
{
    /// <summary>
    /// What a tooltip shows, put in its panel when the tooltip first needs it. This base shows one
    /// text; subclasses add their own fields.
    /// </summary>
    public class VMFixedTooltipContent : MonoBehaviour
    {
        [SerializeField] private TMP_Text TextLabel;

        /// <summary>
        /// The tooltip's own text: the only text of this base, the title of richer contents.
        /// </summary>
        public virtual void SetText(string text)
        {
            if (TextLabel)
            {
                TextLabel.text = text;
                TextLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
            }
        }

        /// <summary>
        /// An empty content, one whose texts (its own and its fields') show nothing, is not shown.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return !GetComponentsInChildren<TMP_Text>(true).Any(text => text.gameObject.activeSelf && !string.IsNullOrEmpty(text.text));
        }
    }
}
