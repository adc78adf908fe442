/*
 * Displays a variable number of title/value/icon labels drawn from a pool that grows on demand,
 * with an optional trait view kept after them. Populate fills the first maxIndex labels from
 * parallel lists and hides the rest. SetTraits forwards traits to the trait view when it exists.
 */
using System.Collections.Generic;
using PC;
using PC.Extensions;
using PC.Traits;
using PC.UI;
using UnityEngine;
using UnityEngine.Events;
using VM;

namespace PC.UI
{
    public class PCUITooltipContentLabelList : VMFixedTooltipContent
    {
        [HideInInspector]
        public List<PCUIBasicLabel> Labels = new List<PCUIBasicLabel>();

        public PCUIBasicLabel LabelPrefab;

        [SerializeField] private PCUITraitLabel TraitsView;

        /// <summary>
        /// Values are floats here, so the generic Populate is called with float as the value type.
        /// </summary>
        public void Setup(int maxIndex, List<string> labelTitles = null, List<float> labelValues = null, List<Sprite> labelSprites = null)
        {
            Populate(maxIndex, labelTitles, labelValues, labelSprites);
        }

        /// <summary>
        /// Each non-null list is read by position up to maxIndex, so it needs at least maxIndex
        /// entries. A null value list hides the value part, and a null sprite list passes a null
        /// icon. Example: maxIndex 2 with five pooled labels fills labels 0 and 1 and hides labels
        /// 2 to 4.
        /// </summary>
        public void Populate<TLabel>(
            int maxIndex,
            List<string> labelTitles = null,
            List<TLabel> labelValues = null,
            List<Sprite> labelSprites = null)
        {
            int i = 0;
            for (; i < maxIndex; i++)
            {
                PCUIBasicLabel label;

                if (i >= Labels.Count)
                {
                    label = Instantiate(LabelPrefab, transform);
                    Labels.Add(label);
                }
                else
                {
                    label = Labels[i];
                }

                if (labelTitles != null)
                {
                    label.SetTitle(labelTitles[i]);
                }
                
                bool showValueLabel = labelValues != null;
                label.SetValueActive(showValueLabel);
                if (showValueLabel)
                {
                    label.SetValue(labelValues[i].ToString());
                }
                label.SetIcon(labelSprites?[i]);
                
                label.gameObject.SetActive(true);
            }

            for (; i < Labels.Count; i++)
            {
                Labels[i].gameObject.SetActive(false);
            }

            if (TraitsView)
            {
                // Moving the trait view to the last sibling keeps it below any labels instantiated
                // under the same transform.
                TraitsView.transform.SetAsLastSibling();
            }
        }
        
        public void SetTraits(List<PCTraitInstance> traits)
        {
            if (TraitsView)
            {
                TraitsView.Set(traits);
            }
        }

        public override bool IsEmpty()
        {
            // Labels.Count counts pooled labels even when they are hidden, so a list that has ever
            // created a label is never reported as empty here.
            return base.IsEmpty() && Labels.Count == 0;
        }

    }
}
