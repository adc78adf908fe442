/*
 * Draws a straight UI line between two points, optionally with a label at its midpoint, and
 * specialises it to show a tribe relation. SetupRelation picks colours and an icon by relation
 * level, writes the rounded value with its last change, and sets the line thickness from the share
 * of citizens in the same cluster. Pointer enter and exit are re-raised as events, and the
 * relation line also fills its tooltip with the stored relation.
 */
using PC.Citizens;
using PC.Extensions;
using System;
using UnityEngine;
using Zenject;
using UnityEngine.EventSystems;
using VM;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUILine : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private RectTransform RelatedTransform = null;
        [SerializeField]
        private Image LineGraphic = null;

        public event Action<PCUILine> EventPointerEntered;
        public event Action<PCUILine> EventPointerExit;

        void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, so the
            // transform defaults to the line's own RectTransform.
            RelatedTransform = transform as RectTransform;
        }

        /// <summary>
        /// Stretches the rect to the distance between the points, centres it between them and turns
        /// its width axis along the segment. For A (0,0) and B (10,0), the size is (10, height) and
        /// the centre is (5,0), and FromToRotation from up to right (-90 degrees) plus 90 leaves no
        /// rotation.
        /// </summary>
        public void SetLine(Vector2 pointA, Vector2 pointB, float height)
        {
            float distance = Vector2.Distance(pointA, pointB);
            RelatedTransform.sizeDelta = new Vector2(distance, height);

            Vector2 center = Vector2.Lerp(pointA, pointB, 0.5f);
            // Positions are world positions, and subclasses receive the centre through OnSetLine
            // before the rotation is applied.
            RelatedTransform.position = center;
            OnSetLine(center);

            RelatedTransform.rotation = Quaternion.FromToRotation(Vector3.up, pointB - pointA) * Quaternion.Euler(0, 0, 90);
        }

        protected virtual void OnSetLine(Vector2 newPosition)
        {

        }

        public void SetHeight(float height)
        {
            Vector2 sizeDelta = RelatedTransform.sizeDelta;
            sizeDelta.y = height;
            RelatedTransform.sizeDelta = sizeDelta;
        }

        public void SetColor(Color color)
        {
            LineGraphic.color = color;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            EventPointerEntered?.Invoke(this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            EventPointerExit?.Invoke(this);
        }
    }

    public class PCUILineWithLabel : PCUILine
    {
        [SerializeField]
        private RectTransform LabelRoot = null;
        [SerializeField]
        private PCUIBasicLabel _Label = null;
        public PCUIBasicLabel Label => _Label;
        [SerializeField]
        private Image LabelBackground = null;

        protected override void OnSetLine(Vector2 newPosition)
        {
            base.OnSetLine(newPosition);

            LabelRoot.position = newPosition;
        }

        public void SetLabelBackgroundColor(Color color)
        {
            LabelBackground.color = color;
        }

        public void SetLabelColors(Color background, Color icon, Color label)
        {
            SetLabelBackgroundColor(background);
            Label.SetIconColor(icon);
            Label.SetValueColor(label);
        }
    }

    public class PCUITribesRelationLine : PCUILineWithLabel
    {
        [SerializeField]
        private VM.VMFixedTooltip Tooltip = null;
        [SerializeField]
        private PCCitizenTribeRelation Relation = null;
        private bool WithDifferenceInfo;

        public void SetupRelation(PCCitizenTribeRelation relation, bool withDifferenceInfo, PCUITribesRelationsView relationView)
        {
            WithDifferenceInfo = withDifferenceInfo;
            Relation = relation;

            // The rounded value chooses a level, and that level indexes the colour, label colour
            // and icon arrays alike.
            int value = Mathf.RoundToInt(relation.GetValue());
            int relationLevel = relation.GetRelationLevel(value);
            SetColor(relationView.GetRelationColors()[relationLevel]);
            SetLabelColors(relationView.GetRelationColors()[relationLevel], relationView.GetRelationLabelColors()[relationLevel], relationView.GetRelationLabelColors()[relationLevel]);
            Label.SetIcon(relationView.GetRelationLabelIcons()[relationLevel]);

            string content = value.ToString();
            if (withDifferenceInfo)
            {
                int lastChange = Mathf.RoundToInt(relation.GetLastChange());
                if (lastChange != 0)
                {
                    // For a value of 12, a last change of 3 gives 12(+3), a change of -2 gives
                    // 12(-2), and a change of zero adds nothing.
                    content += $"({(lastChange > 0 ? "+" + lastChange.ToString() : lastChange.ToString())})";
                }
            }
            Label.SetValue(content);
            Label.RefreshLayout(); //Hay que forzar el refresh del layout aquí, porque aqui se produce el cambio de tamaño y si no se produce, el siguiente SetHeight no va a estar bien calculado

            int allCitizens = relation.GetTotalCitizens();
            int citizensInSameCluster = relation.GetCitizensCountInSameClusters();
            // Mathf.Lerp clamps the share to the range 0 to 1. With MinLineValue 2, MaxLineValue
            // 10 and 25 of 100 citizens in the same cluster, the height is 4.
            SetHeight(Mathf.Lerp(relationView.MinLineValue, relationView.MaxLineValue, (float)citizensInSameCluster / (float)allCitizens));
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // The tooltip uses the relation and the difference flag stored by the last
            // SetupRelation.
            Tooltip.Content<PCUITooltipContentTribesRelation>().SetupRelation(Relation, WithDifferenceInfo);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
        }
    }
}
