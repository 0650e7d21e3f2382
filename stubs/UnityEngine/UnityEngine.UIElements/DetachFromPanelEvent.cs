// Stand-in for Unity's DetachFromPanelEvent (UnityEngine.UIElements): sent to each element before an element is taken out of a panel.
namespace UnityEngine.UIElements
{
    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent>
    {
        public IPanel originPanel { get; private set; }
        public IPanel destinationPanel { get; private set; }

        protected override void Init() { base.Init(); bubbles = false; tricklesDown = false; originPanel = null; destinationPanel = null; }

        public static DetachFromPanelEvent GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            var e = GetPooled();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }
}
