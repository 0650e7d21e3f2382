// Stand-in for Unity's PanelSettings (UnityEngine.UIElements): the settings asset shared by UIDocuments; owns their panel and its scale.
namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject
    {
        RuntimePanel m_Panel;

        public float scale { get; set; } = 1f;

        internal RuntimePanel panel => m_Panel ?? (m_Panel = new RuntimePanel(this));
    }
}
