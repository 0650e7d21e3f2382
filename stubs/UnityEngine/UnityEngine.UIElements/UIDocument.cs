// Stand-in for Unity's UIDocument (UnityEngine.UIElements): a component that puts a clone of its VisualTreeAsset on its panel under rootVisualElement and updates the panel each frame.
namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] VisualTreeAsset sourceAsset;
        TemplateContainer m_Root;
        static PanelSettings s_DefaultSettings;

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set
            {
                if (m_PanelSettings == value) return;
                m_PanelSettings = value;
                if (m_Root != null) panel.visualTree.Add(m_Root);
            }
        }

        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set
            {
                sourceAsset = value;
                if (m_Root == null) return;
                m_Root.Clear();
                sourceAsset?.CloneTree(m_Root);
            }
        }

        RuntimePanel panel
        {
            get
            {
                var s = m_PanelSettings;
                if (s == null) s = s_DefaultSettings ?? (s_DefaultSettings = ScriptableObject.CreateInstance<PanelSettings>());
                return s.panel;
            }
        }

        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new TemplateContainer(gameObject.name) { name = gameObject.name + "-container", pickingMode = PickingMode.Ignore };
                    m_Root.style.position = Position.Absolute;
                    m_Root.style.left = 0f; m_Root.style.top = 0f; m_Root.style.right = 0f; m_Root.style.bottom = 0f;
                    sourceAsset?.CloneTree(m_Root);
                    panel.visualTree.Add(m_Root);
                }
                return m_Root;
            }
        }

        void OnEnable()
        {
            var root = rootVisualElement;
            if (root.parent == null) panel.visualTree.Add(root);
        }

        void OnDisable()
        {
            m_Root?.RemoveFromHierarchy();
        }

        void Update()
        {
            panel.Update();
        }
    }
}
