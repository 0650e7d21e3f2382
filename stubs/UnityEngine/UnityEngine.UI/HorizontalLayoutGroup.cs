// Stand-in for Unity's HorizontalLayoutGroup (UnityEngine.UI): places its children in a row, left to right, with padding and spacing.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            float total = padding.left + padding.right;
            for (int i = 0; i < rectChildren.Count; i++) total += rectChildren[i].rect.width + (i > 0 ? spacing : 0f);
            SetLayoutInputForAxis(total, total, 0f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            float max = 0f;
            foreach (var c in rectChildren) max = Mathf.Max(max, c.rect.height);
            float total = max + padding.top + padding.bottom;
            SetLayoutInputForAxis(total, total, 0f, 1);
        }

        public override void SetLayoutHorizontal()
        {
            float pos = padding.left;
            foreach (var c in rectChildren)
            {
                float w = c.rect.width;
                SetChildAlongAxis(c, 0, pos, w);
                pos += w + spacing;
            }
        }

        public override void SetLayoutVertical()
        {
            foreach (var c in rectChildren) SetChildAlongAxis(c, 1, padding.top, c.rect.height);
        }
    }
}
