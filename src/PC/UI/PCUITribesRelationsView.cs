/*
 * Shows a panel of tribe circles joined by lines, one line for each unordered pair of distinct
 * tribe slots, and highlights a hovered tribe or relation. The injected Initialize subscribes to
 * relation calculations, prepares each slot and builds two line sets, inactive and relation, each
 * stored under both key orders. Show packs populated tribes into the slots in list order, then
 * RefreshRelationsLines turns on, for each pair, either the inactive or the relation line. The
 * hover handlers share CurrentlyHoveredVisualization and CurrentlyHoveredRelation; selecting moves
 * the chosen objects under the over-hover roots above a shadow, and each new hover first moves the
 * previous ones back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUITribesRelationsView : PCUIViewExpanded
    {
        /// <summary>
        /// Relation lines receive this view in SetupRelation and can read these bounds; the minimum
        /// is also the value every line gets when CreateLines creates it.
        /// </summary>
        [SerializeField] private float _MinLineValue = 2.0f;
        [SerializeField] private float _MaxLineValue = 12.0f;

        [SerializeField, Inject] private IUIController UIController;
        [SerializeField] private List<Color> RelationColors;
        [SerializeField] private List<Color> RelationLabelColors;
        [SerializeField] private List<Sprite> RelationLabelIcons;
        [SerializeField] private PCUICitizenTribeIdeologyEmblem EmblemPrefab;
        [SerializeField] private PCUILine InactiveLine;
        [SerializeField] private PCUITribesRelationLine RelationLine;
        /// <summary>
        /// Keys are ordered slot pairs, and (a, b) and (b, a) map to the same line instance, so a
        /// lookup works in either order but enumeration meets every line twice.
        /// </summary>
        [SerializeField] private Dictionary<(PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization), PCUILine> InactiveLines = new Dictionary<(PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization), PCUILine>();
        /// <summary>
        /// Built by the same loop as InactiveLines, so it has the same key set;
        /// RefreshRelationsLines and ReparentRelations index it with keys taken from that set.
        /// </summary>
        [SerializeField] private Dictionary<(PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization), PCUITribesRelationLine> RelationsLines = new Dictionary<(PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization), PCUITribesRelationLine>();
        [SerializeField] private PCUIGenericButtons GenericButtons;

        [SerializeField] private Transform InactiveLinesRoot;
        [SerializeField] private Transform RelationsLinesRoot;

        [SerializeField] private Transform VisualizationsRoot;
        [SerializeField] private TextMeshProUGUI ViewTitleLabel;
        [SerializeField] private GameObject HoverShadow;
        [SerializeField] private Transform OverHoverVisualizationsRoot;
        [SerializeField] private Transform OverHoverRelationRoot;
        [SerializeField] private List<PCUITribesRelationsViewTribeVisualization> TribesVisualizations;

        [SerializeField, Inject] private Citizens.PCCitizenManager CitizenManager;
        [SerializeField] private Citizens.PCCitizenTribeRelationManager RelationsManager;

        public Action<bool> ToggleView;

        /// <summary>
        /// At most one of these two is set at a time, because both pointer-enter handlers clear
        /// both before selecting.
        /// </summary>
        private PCUITribesRelationsViewTribeVisualization CurrentlyHoveredVisualization;
        private Tuple<PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization, PCUILine> CurrentlyHoveredRelation;


        public List<Color> GetRelationColors()
        {
            return this.RelationColors;
        }

        public List<Color> GetRelationLabelColors()
        {
            return this.RelationLabelColors;
        }

        public List<Sprite> GetRelationLabelIcons()
        {
            return this.RelationLabelIcons;
        }

        /// <summary>
        /// Read by relation lines through the view passed to them in SetupRelation.
        /// </summary>
        public float MinLineValue => this._MinLineValue;

        public float MaxLineValue => this._MaxLineValue;

        /// <summary>
        /// Zenject calls this method on injection; the manager passed in replaces whatever the
        /// serialized field held. It must run before Show, because SetTribe uses the emblem that
        /// each slot's Initialize creates.
        /// </summary>
        [Inject]
        private void Initialize(Citizens.PCCitizenTribeRelationManager relationsManager)
        {
            this.RelationsManager = relationsManager;
            // From now on, each relation calculation can open the panel on its own through
            // OnRelationsCalculated.
            this.RelationsManager.EventRelationsCalculate += this.OnRelationsCalculated;

            this.GenericButtons.Initialize(this);

            this.ViewTitleLabel.text = "Community";

            foreach (PCUITribesRelationsViewTribeVisualization t in this.TribesVisualizations)
            {
                t.Initialize(this.EmblemPrefab);
                t.EventPointerEntered += this.OnTribeVisualizationPointerEntered;
                t.EventPointerExit += this.OnTribeVisualizationPointerExit;
            }

            // Inactive lines get no pointer handlers, so hovering them changes nothing.
            this.CreateLines(
                this.InactiveLines,
                this.InactiveLine,
                this.InactiveLinesRoot);

            this.CreateLines(
                this.RelationsLines,
                this.RelationLine,
                this.RelationsLinesRoot,
                this.OnRelationPointerEntered,
                this.OnRelationPointerExit);
        }

        /// <summary>
        /// Visits every ordered pair of distinct slots but creates a line only for a key not yet
        /// present. With 4 slots it instantiates 6 lines under 12 keys, and a second call only
        /// fills in missing pairs. Each line is stretched between the two slots' pivot positions as
        /// they are at this moment.
        /// </summary>
        public void CreateLines<Line>(
            Dictionary<(PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization), Line> targetDictionary, 
            Line srcPrefab, 
            Transform root, 
            Action<PCUILine> onPointerEntered = null, 
            Action<PCUILine> onPointerExit = null) where Line : PCUILine
        {
            foreach (PCUITribesRelationsViewTribeVisualization tribe1 in this.TribesVisualizations)
            {
                foreach (PCUITribesRelationsViewTribeVisualization tribe2 in this.TribesVisualizations)
                {
                    if (tribe1 != tribe2)
                    {
                        (PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization) key = (tribe1, tribe2);

                        // The inverted key is added together with this one, so when the loop later
                        // reaches (tribe2, tribe1) this check skips it; without the check, Add
                        // would throw on the duplicate key.
                        if(!targetDictionary.ContainsKey(key))
                        {
                            Line line = Instantiate(srcPrefab, root);
                            line.SetLine(tribe1.LinePivotPosition, tribe2.LinePivotPosition, this._MinLineValue);

                            targetDictionary.Add(key, line);

                            (PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization) invertedKey = (tribe2, tribe1);
                            targetDictionary.Add(invertedKey, line);

                            if (onPointerEntered != null) line.EventPointerEntered += onPointerEntered;
                            if (onPointerExit != null) line.EventPointerExit += onPointerExit;
                        }
                    }
                }
            }
        }

        private void OnRelationsCalculated()
        {
            // With zero or one populated tribe there is no pair to show, so a calculation leaves
            // the panel closed.
            int validTribesCount = this.CitizenManager.GetTribes().Count(t => t.Citizens.Count > 0);

            if (validTribesCount <= 1) return;

            this.Show(true);
        }

        public override void Show()
        {
            this.Show(false);
        }

        /// <summary>
        /// The public Show passes false, so only the automatic opening after a relation calculation
        /// asks the lines for difference info.
        /// </summary>
        private void Show(bool withDifferenceInfo)
        {
            // Telemetry logs an opening only when the panel is not yet shown, so calling Show on
            // an open panel refreshes it without logging again.
            if (!this.IsShown)
            {
                this.CallPanelToggleEventInTelemetry("Relations Panel", true);
            }

            base.Show();

            this.UIController.HideDefaultTooltip();

            this.HoverShadow.SetActive(false);

            this.ToggleView?.Invoke(true);

            // Populated tribes fill the slots in GetTribes order, so a tribe's slot can shift when
            // an earlier one empties. With 5 slots and 3 populated tribes, slots 0 to 2 get tribes
            // and slots 3 and 4 get null; tribes beyond the slot count are not shown.
            List<Citizens.PCCitizenTribe> tribes = this.CitizenManager.GetTribes().Where(t => t.Citizens.Count > 0).ToList();

            // The denominator for every circle's size is the count of all citizens in the state,
            // not the sum over the shown tribes.
            int totalCitizensCount = this.CitizenManager.GetState().Citizens.Count;

            for (int t = 0; t < this.TribesVisualizations.Count; t++)
            {
                this.TribesVisualizations[t].SetTribe(t < tribes.Count ? tribes[t] : null, totalCitizensCount);
            }

            this.RefreshRelationsLines(withDifferenceInfo);
        }

        public override void Hide()
        {
            base.Hide();

            this.CallPanelToggleEventInTelemetry("Relations Panel", false);

            this.ToggleView?.Invoke(false);

            this.UnselectCurrentHoveredElements();
        }

        private void RefreshRelationsLines(bool withDifferenceInfo)
        {
            // Every line sits under two keys, so this set makes sure each pair is handled once.
            HashSet<PCUILine> done = new HashSet<PCUILine>();
            foreach (KeyValuePair<(PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization), PCUILine> line in this.InactiveLines)
            {
                if (!done.Contains(line.Value))
                {
                    done.Add(line.Value);

                    // A pair is unavailable when either slot is empty or its tribe has no
                    // citizens.
                    bool hasUnavailableTribe = line.Key.Item1.Tribe == null || line.Key.Item1.Tribe.Citizens.Count == 0 ||
                                               line.Key.Item2.Tribe == null || line.Key.Item2.Tribe.Citizens.Count == 0;

                    // Exactly one of the pair's two lines ends up active: the inactive one or the
                    // relation one.
                    line.Value.gameObject.TrySetActive(hasUnavailableTribe);

                    PCUITribesRelationLine relationLine = this.RelationsLines[line.Key];
                    relationLine.gameObject.TrySetActive(!hasUnavailableTribe);

                    if (!hasUnavailableTribe)
                    {
                        // The relation is looked up on the first slot's tribe, keyed by the second
                        // slot's tribe, and is set only when both slots hold populated tribes.
                        relationLine.SetupRelation(line.Key.Item1.Tribe.GetRelations()[line.Key.Item2.Tribe], withDifferenceInfo, this);
                    }
                }
            }
        }

        private void OnTribeVisualizationPointerEntered(PCUITribesRelationsViewTribeVisualization visualization)
        {
            // Moves any earlier highlight back to the normal roots before the new one is lifted
            // out.
            this.UnselectCurrentHoveredElements();

            this.SelectVisualization(visualization);
        }

        private void OnTribeVisualizationPointerExit(PCUITribesRelationsViewTribeVisualization visualization)
        {
            // Only the slot that is highlighted may clear it, so a late exit from a slot that is
            // no longer highlighted keeps the current highlight.
            if (this.CurrentlyHoveredVisualization == visualization)
            {
                this.UnselectVisualization();
            }
        }

        private void OnRelationPointerEntered(PCUILine line)
        {
            this.UnselectCurrentHoveredElements();

            (PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization) linesPair = this.RelationsLines.First(r => r.Value == line).Key;

            SelectRelation(Tuple.Create(linesPair.Item1, linesPair.Item2, line));
        }

        private void OnRelationPointerExit(PCUILine line)
        {
            // Only the currently highlighted relation may clear the highlight, so a late exit
            // after it was cleared does nothing.
            if (this.CurrentlyHoveredRelation != null && this.CurrentlyHoveredRelation.Item3 == line)
            {
                this.UnselectRelation();
            }
        }

        private void UnselectCurrentHoveredElements()
        {
            this.UnselectVisualization();
            this.UnselectRelation();
        }

        /// <summary>
        /// Hides the whole relation-line root behind the shadow, then lifts the hovered line and
        /// its two circles onto the over-hover roots, so they alone stay visible.
        /// </summary>
        private void SelectRelation(Tuple<PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization, PCUILine> relation)
        {
            this.RelationsLinesRoot.gameObject.TrySetActive(false);
            this.HoverShadow.gameObject.TrySetActive(true);

            this.CurrentlyHoveredRelation = relation;

            this.ReparentRelation(this.OverHoverRelationRoot, this.OverHoverVisualizationsRoot, relation);
        }

        private void UnselectRelation()
        {
            // When nothing is highlighted this does nothing, which lets
            // UnselectCurrentHoveredElements call it at any time.
            if (this.CurrentlyHoveredRelation != null)
            {
                this.ReparentRelation(this.RelationsLinesRoot, this.VisualizationsRoot, this.CurrentlyHoveredRelation);

                this.HoverShadow.gameObject.TrySetActive(false);
                this.RelationsLinesRoot.gameObject.TrySetActive(true);

                this.CurrentlyHoveredRelation = null;
            }
        }

        private void SelectVisualization(PCUITribesRelationsViewTribeVisualization visualization)
        {
            this.RelationsLinesRoot.gameObject.TrySetActive(false);
            this.HoverShadow.gameObject.TrySetActive(true);

            this.CurrentlyHoveredVisualization = visualization;

            this.ReparentRelations(this.OverHoverRelationRoot, this.OverHoverVisualizationsRoot, visualization);
        }

        private void UnselectVisualization()
        {
            // Unity's bool conversion is false for null or a destroyed object, so this is a no-op
            // when nothing is highlighted.
            if(this.CurrentlyHoveredVisualization)
            {
                this.HoverShadow.gameObject.TrySetActive(false);
                this.RelationsLinesRoot.gameObject.TrySetActive(true);

                this.ReparentRelations(this.RelationsLinesRoot, this.VisualizationsRoot, this.CurrentlyHoveredVisualization);

                this.CurrentlyHoveredVisualization = null;
            }
        }

        private void ReparentRelation(Transform relationsParent, Transform visualizationsParent, Tuple<PCUITribesRelationsViewTribeVisualization, PCUITribesRelationsViewTribeVisualization, PCUILine> relation)
        {
            relation.Item1.gameObject.SetParent(visualizationsParent);
            relation.Item2.gameObject.SetParent(visualizationsParent);
            relation.Item3.gameObject.SetParent(relationsParent);
        }

        /// <summary>
        /// Lifts the slot, plus the line to each other slot that holds a tribe and that slot's
        /// circle. Empty slots and their lines stay under the normal roots.
        /// </summary>
        private void ReparentRelations(Transform relationsParent, Transform visualizationsParent, PCUITribesRelationsViewTribeVisualization visualization)
        {
            visualization.gameObject.SetParent(visualizationsParent);

            foreach (PCUITribesRelationsViewTribeVisualization t in this.TribesVisualizations.Where(t => t.Tribe != null && t != visualization))
            {
                // Every pair of distinct slots has a key in RelationsLines, so this lookup finds a
                // line for any two distinct slots.
                this.RelationsLines[(visualization, t)].gameObject.SetParent(relationsParent);
                t.gameObject.SetParent(visualizationsParent);
            }
        }

        /// <summary>
        /// Goes through the public Show, so the lines are refreshed without difference info.
        /// </summary>
        private void ForceShow()
        {
            this.Show();
        }

        private void ForceHide()
        {
            this.Hide();
        }
    }
}
