/*
 * Draws one tribe circle in the relations panel. Initialize places an emblem instance that fills
 * its root. SetTribe sizes the circle by the tribe's share of all citizens and fills in colour,
 * count and tooltip, or shows the inactive look for an empty slot. The pointer handlers show the
 * hover highlight and tooltip content and raise the events that the relations view uses to
 * highlight relations. Initialize must run before SetTribe, which uses the emblem.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM;

using PC.Citizens;
using PC.Extensions;

namespace PC.UI
{
    public class PCUITribesRelationsViewTribeVisualization : SerializedMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private RectTransform CircleRoot;
        [SerializeField] private Transform LinePivot;
        [SerializeField] private Transform EmblemRoot;
        [SerializeField] private Image Background;
        [SerializeField] private PCUIBasicLabel CitizensCount;
        [SerializeField] private GameObject CitizensCountVisualization;
        [SerializeField] private Color InactiveBackground;
        [SerializeField] private Image HoverHighlight;

        /// <summary>
        /// Null marks an empty slot; the relations view reads this to decide which lines to show
        /// and which slots to lift on hover.
        /// </summary>
        [SerializeField] public PCCitizenTribe Tribe { get; private set; }

        [SerializeField] private VMFixedTooltip Tooltip;

        private const float MinSize = 70.0f;
        private const float MaxSize = 230.0f;

        [SerializeField] private PCUICitizenTribeIdeologyEmblem Emblem;

        /// <summary>
        /// The pivot's world position with z dropped; the relations view reads it only when
        /// creating lines.
        /// </summary>
        public Vector2 LinePivotPosition => this.LinePivot.transform.position;

        public event Action<PCUITribesRelationsViewTribeVisualization> EventPointerEntered;
        public event Action<PCUITribesRelationsViewTribeVisualization> EventPointerExit;

        public void Initialize(PCUICitizenTribeIdeologyEmblem emblemPrefab)
        {
            this.Emblem = Instantiate(emblemPrefab, this.EmblemRoot);

            RectTransform rectTransform = (RectTransform)this.Emblem.transform;

            // Full-stretch anchors with zero offsets make the emblem exactly fill EmblemRoot.
            rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            rectTransform.anchorMax = new Vector2(1.0f, 1.0f);

            rectTransform.offsetMin = new Vector2(0.0f, 0.0f);
            rectTransform.offsetMax = new Vector2(0.0f, 0.0f);

            this.Emblem.DisableBackground(false);

            this.HoverHighlight.gameObject.SetActive(false);
        }

        public void SetTribe(PCCitizenTribe tribe, int totalCitizens)
        {
            this.Tribe = tribe;

            int tribeCount = this.Tribe == null ? 0 : tribe.Citizens.Count;

            // Linear in the population share: 0 citizens gives 70, a quarter gives 110, all of
            // them give 230. A totalCitizens of 0 gives the minimum size.
            float size = Mathf.Lerp(MinSize, MaxSize, totalCitizens > 0 ? (float) tribeCount / totalCitizens : 0.0f);

            this.CircleRoot.sizeDelta = new Vector2(size, size);

            bool hasCount = tribeCount > 0;

            // The emblem is hidden here whether or not the slot has citizens.
            this.Emblem.gameObject.SetActive(false);
            this.CitizensCountVisualization.gameObject.SetActive(hasCount);

            // Only a populated slot shows a tooltip; an empty one gets the inactive background
            // instead.
            this.Tooltip.SetTooltipVisibility(hasCount);

            if (hasCount)
            {
                this.Tooltip.SetText(this.Tribe.Asset.Data.NameKey.GetTranslationFromId());

                this.Background.color = tribe.MainColor;

                this.CitizensCount.SetValue(tribe.Citizens.Count.ToString(), false, false);
                this.CitizensCount.RefreshLayout();
            }
            else
            {
                this.Background.color = this.InactiveBackground;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Empty slots raise no events, so the view never highlights a slot without a tribe.
            if (this.Tribe == null) return;

            this.Tooltip.Content<PCUITooltipContentTribe>().SetupTribe(this.Tribe, false);

            this.HoverHighlight.gameObject.SetActive(true);

            this.EventPointerEntered?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // If SetTribe cleared the tribe while the slot was hovered, no exit event is raised,
            // and the view's highlight stays until another hover or Hide clears it.
            if (this.Tribe == null) return;
            
            this.Tooltip.Content<PCUITooltipContentTribe>().OnHide();

            this.HoverHighlight.gameObject.SetActive(false);

            this.EventPointerExit?.Invoke(this);
        }
    }
}
