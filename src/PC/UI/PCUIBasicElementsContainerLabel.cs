/*
 * Shows a title and a row of icon labels, reusing label instances across calls. SetIcons treats
 * the serialized IconPrefab itself as the first slot of a pool. It creates more labels through the
 * injected factory under Parent only when there are more sprites than pooled labels, then hides
 * any pooled labels left over. Tooltips are paired with icons only when the tooltip list is
 * exactly as long as the sprite list.
 */
using VM;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIBasicElementsContainerLabel : MonoBehaviour
    {
        [Inject]
        protected GenericMonoFactory Factory;

        [SerializeField]
        protected TextMeshProUGUI Title;

        [SerializeField]
        protected RectTransform Parent;

        [SerializeField]
        private PCUIBasicLabel IconPrefab;

        private List<PCUIBasicLabel> Icons = new List<PCUIBasicLabel>();

        public PCUIBasicElementsContainerLabel SetTitle(string label)
        {
            if (Title)
            {
                Title.text = label;
            }

            return this;
        }

        public void SetIcons(List<Sprite> sprites, List<string> tooltips)
        {
            // The prefab reference joins the pool once and is then filled and activated as slot 0,
            // so it is used as a live icon rather than only as a template.
            if (!Icons.Contains(IconPrefab))
            {
                Icons.Add(IconPrefab);
            }

            PCUIBasicLabel Icon = null;
            int IconIndex = 0;
            // Counts must match exactly; with 3 sprites and 2 tooltips every icon gets an empty
            // tooltip instead of the first two being paired.
            bool HasTooltip = tooltips.Count == sprites.Count;
            if (sprites.Count > 0)
            {
                foreach (Sprite IconSprite in sprites)
                {
                    // The pool grows only here; with a pool of 1 and 3 sprites, two new labels are
                    // created for indexes 1 and 2 and kept for later calls.
                    if (IconIndex >= Icons.Count)
                    {
                        Icon = Factory.Create(IconPrefab, Parent);
                        Icons.Add(Icon);
                    }
                    else
                    {
                        Icon = Icons[IconIndex];
                    }

                    Icon.gameObject.TrySetActive(true);
                    Icon.SetIcon(IconSprite);

                    if (HasTooltip)
                    {
                        Icon.SetTooltip(tooltips[IconIndex]);
                    }
                    else
                    {
                        Icon.SetTooltip(string.Empty);
                    }

                    IconIndex++;
                }
            }
            // Surplus labels are hidden, not destroyed, so a later call with more sprites reuses
            // them; an empty sprite list hides every pooled label, including the prefab slot.
            while (IconIndex < Icons.Count)
            {
                PCUIBasicLabel IconLabel = Icons[IconIndex];
                if (IconLabel.gameObject.activeSelf)
                {
                    IconLabel.gameObject.SetActive(false);
                }
                IconIndex++;
            }
        }
    }
}
