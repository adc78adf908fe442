// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity engine), written for this project's stand-in
// engine.
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Puts its children in cells of one size, row by row from the upper left: a fixed number of
    /// columns or rows, or as many columns as the width holds.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField]
        private Vector2 CellSize = new Vector2(100f, 100f);

        [SerializeField]
        private Vector2 Spacing = Vector2.zero;

        [SerializeField]
        private Constraint GridConstraint;

        [SerializeField]
        private int ConstraintCount = 2;

        public Constraint constraint
        {
            get => GridConstraint;
            set
            {
                GridConstraint = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The number of columns or rows that a fixed constraint keeps to.
        /// </summary>
        public int constraintCount
        {
            get => ConstraintCount;
            set
            {
                ConstraintCount = Math.Max(1, value);
                SetDirty();
            }
        }

        private int Columns(int count)
        {
            switch (GridConstraint)
            {
                case Constraint.FixedColumnCount:
                    return ConstraintCount;
                case Constraint.FixedRowCount:
                    return Math.Max(1, (count + ConstraintCount - 1) / ConstraintCount);
                default:
                    float width = rectTransform.rect.width - padding.horizontal;
                    return Math.Max(1, Mathf.FloorToInt((width + Spacing.x + 0.001f) / (CellSize.x + Spacing.x)));
            }
        }

        /// <summary>
        /// The width of the columns: the fixed count, or for a flexible grid about a square of cells.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            int count = LayoutChildren().Count;
            int columns = GridConstraint == Constraint.Flexible ? Math.Max(1, Mathf.CeilToInt(Mathf.Sqrt(count))) : Columns(count);
            PreferredSize.x = padding.horizontal + columns * CellSize.x + Math.Max(0, columns - 1) * Spacing.x;
        }

        public override void CalculateLayoutInputVertical()
        {
            int count = LayoutChildren().Count;
            int rows = count == 0 ? 0 : (count + Columns(count) - 1) / Columns(count);
            PreferredSize.y = padding.vertical + rows * CellSize.y + Math.Max(0, rows - 1) * Spacing.y;
        }

        public override void SetLayoutHorizontal() => SetCells(0);

        public override void SetLayoutVertical() => SetCells(1);

        private void SetCells(int axis)
        {
            var children = LayoutChildren();
            int columns = Columns(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                int cell = axis == 0 ? i % columns : i / columns;
                float start = axis == 0 ? padding.left : padding.top;
                PlaceChild(children[i], axis, start + cell * (CellSize[axis] + Spacing[axis]), CellSize[axis]);
            }
        }
    }
}
