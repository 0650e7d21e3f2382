// Stand-in for Unity's GraphicRaycaster (UnityEngine.UI): finds the active raycast-target graphics of its canvas under a screen point, topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas => GetComponent<Canvas>();

        // Its root canvas is over the screen from the start, so that positions set before the first raycast are screen points.
        protected override void OnEnable()
        {
            base.OnEnable();
            if (canvas != null) canvas.rootCanvas.DriveRootTransform();
        }

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
        public override int renderOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.sortingOrder : base.renderOrderPriority;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            var cam = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            var hits = new List<RaycastResult>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.GetComponentInParent<GraphicRaycaster>() != this) continue;
                if (!g.Raycast(eventData.position, cam)) continue;
                float distance = 0f;
                if (cam != null)
                {
                    Vector3 fwd = g.transform.rotation * Vector3.forward;
                    if (Vector3.Dot(cam.transform.forward, fwd) <= 0f) continue;
                    distance = Vector3.Distance(cam.transform.position, g.transform.position);
                }
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count + hits.Count,
                    depth = i,
                    sortingOrder = c.sortingOrder,
                    worldPosition = g.transform.position,
                    worldNormal = -(g.transform.rotation * Vector3.forward)
                });
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            resultAppendList.AddRange(hits);
        }
    }
}
