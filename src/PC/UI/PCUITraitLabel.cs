/*
 * Shows a list of traits as labels, each tinted with its trait's colour. Set hides the whole view
 * for a null or empty list. Otherwise it keeps the list and fills one label per trait through
 * GameObjectPopulate, with SetupTraitLabel configuring each label.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Extensions;
using PC.Traits;
using TMPro;
using UnityEngine;

namespace PC.UI
{
    public class PCUITraitLabel : PCUIView
    {
        [SerializeField]
        private PCUIDetailedLabel TraitLabel;

        [SerializeField]
        private RectTransform Root;

        [SerializeField]
        private TextMeshProUGUI TraitsHeader;

        private List<PCUIDetailedLabel> Labels = new List<PCUIDetailedLabel>();
        
        private List<PCTraitInstance> Traits = new List<PCTraitInstance>();


        public void Set(List<PCTraitInstance> traits)
        {
            if (traits == null || traits.Count <= 0)
            {
                Hide();
                return;
            }

            Show();

            Traits = traits;

            GameObjectPopulate(TraitLabel, Root, Traits, Labels, SetupTraitLabel);
        }

        public void SetHeader(string headerText)
        {
            // The header is hidden for null or empty text, though the text is still assigned.
            TraitsHeader.gameObject.SetActive(!headerText.IsNullOrEmpty());
            TraitsHeader.text = headerText;
        }

        private void SetupTraitLabel(PCUIDetailedLabel label, PCTraitInstance traitInstance)
        {
            // A missing name translation becomes an empty title.
            label.SetSecondaryIconColor(traitInstance.Color).SetIcon(traitInstance.Icon)
                .SetTitle(traitInstance.NameKey.GetTranslationFromId() ?? "")
                .SetTitleColor(traitInstance.Color)
                .SetValue(traitInstance.LocalizedMechDesc)
                .SetValueColor(traitInstance.Color);
        }
    }
}
