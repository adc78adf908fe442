/*
 * Labels and tints a category header: Setup names the object after the ID, sets the text and
 * multiplies the label and background colours by the given colour, so repeated calls compound the
 * tint.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUITreeCategory : SerializedMonoBehaviour
    {
        public string CategoryID;
        public Image BackgroundImage;
        public TextMeshProUGUI CategoryLabel;
        
        public virtual void Setup(string categoryID, string label, Color backgroundColor,
            Sprite backgroundImage)
        {
            name = categoryID + "_Category";
            CategoryID = categoryID;
            CategoryLabel.text = label;
            CategoryLabel.color *= backgroundColor;
            BackgroundImage.color *= backgroundColor;
            BackgroundImage.sprite = backgroundImage;
        }
    }
}
