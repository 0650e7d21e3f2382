// Stand-in for Unity's AttachToPanelEvent (UnityEngine.UIElements): sent to each element after an element is added to a panel.
namespace UnityEngine.UIElements
{
    public class AttachToPanelEvent : EventBase<AttachToPanelEvent>
    {
        public IPanel originPanel { get; private set; }
        public IPanel destinationPanel { get; private set; }

        protected override void Init() { base.Init(); bubbles = false; tricklesDown = false; originPanel = null; destinationPanel = null; }

        public static AttachToPanelEvent GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            var e = GetPooled();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }
}
