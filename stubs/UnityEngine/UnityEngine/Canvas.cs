// Stand-in for Unity's Canvas (UnityEngine): the root of a uGUI hierarchy with its render mode and scale; a root overlay canvas is placed over the screen; drawing is a no-op.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }

        public bool isRootCanvas
        {
            get
            {
                var p = transform.parent;
                return p == null || p.GetComponentInParent<Canvas>() == null;
            }
        }

        // A root screen-space canvas spans the screen: its world space is screen pixels (scaled by scaleFactor).
        internal void DriveRootTransform()
        {
            if (!isRootCanvas || renderMode == RenderMode.WorldSpace || (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null)) return;
            float s = scaleFactor > 0f ? scaleFactor : 1f;
            transform.localScale = new Vector3(s, s, s);
            transform.rotation = Quaternion.identity;
            transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }
}
