// Stand-in for Unity's GeometryChangedEvent (UnityEngine.UIElements): sent to an element when its layout rect is (re)computed.
namespace UnityEngine.UIElements
{
    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }

        protected override void Init() { base.Init(); bubbles = false; tricklesDown = false; oldRect = Rect.zero; newRect = Rect.zero; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }
}
