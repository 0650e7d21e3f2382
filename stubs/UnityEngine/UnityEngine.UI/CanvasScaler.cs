// Stand-in for Unity's CanvasScaler (UnityEngine.UI): sets its root canvas's scale factor each frame (constant pixel size; other modes keep the canvas's own factor).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            // Applies to world-space canvases too; Unity handles those apart.
            if (m_UiScaleMode == ScaleMode.ConstantPixelSize) canvas.scaleFactor = m_ScaleFactor;
        }
    }
}
