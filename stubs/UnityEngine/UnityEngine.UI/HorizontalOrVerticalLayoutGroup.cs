// Stand-in for Unity's HorizontalOrVerticalLayoutGroup (UnityEngine.UI): spacing and child sizing options of a row or column layout.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        /// <summary>
        /// Setting spacing only stores it in this stub; Unity's setter also marks the layout for
        /// rebuild.
        /// </summary>
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }
}
