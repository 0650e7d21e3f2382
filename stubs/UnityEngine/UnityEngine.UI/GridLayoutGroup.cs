// Stand-in for Unity's GridLayoutGroup (UnityEngine.UI): places its children in cells of cellSize with spacing, by a fixed column or row count when constrained.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        int Columns()
        {
            int n = rectChildren.Count;
            if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(n / (float)m_ConstraintCount));
            float width = rectTransform.rect.width - padding.left - padding.right;
            return Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int cols = Columns();
            float w = padding.left + padding.right + cols * m_CellSize.x + (cols - 1) * m_Spacing.x;
            SetLayoutInputForAxis(w, w, 0f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int cols = Columns();
            int rows = Mathf.CeilToInt(rectChildren.Count / (float)cols);
            float h = padding.top + padding.bottom + rows * m_CellSize.y + Mathf.Max(0, rows - 1) * m_Spacing.y;
            SetLayoutInputForAxis(h, h, 0f, 1);
        }

        public override void SetLayoutHorizontal()
        {
            int cols = Columns();
            for (int i = 0; i < rectChildren.Count; i++)
                SetChildAlongAxis(rectChildren[i], 0, padding.left + (i % cols) * (m_CellSize.x + m_Spacing.x), m_CellSize.x);
        }

        public override void SetLayoutVertical()
        {
            int cols = Columns();
            for (int i = 0; i < rectChildren.Count; i++)
                SetChildAlongAxis(rectChildren[i], 1, padding.top + (i / cols) * (m_CellSize.y + m_Spacing.y), m_CellSize.y);
        }
    }
}
