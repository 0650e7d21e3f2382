// Stand-in for Unity's RectTransformUtility (UnityEngine): screen point tests against RectTransforms (overlay canvases: world space is screen space).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            var scale = rect.lossyScale;   // a rectangle scaled to nothing covers no point of the screen
            if (scale.x == 0f || scale.y == 0f) return false;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            return rect.rect.Contains(local);
        }

        static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            if (cam == null)
            {
                var canvas = rect.GetComponentInParent<Canvas>();
                if (canvas != null) canvas.rootCanvas.DriveRootTransform();
                var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
                localPoint = new Vector2(p.x, p.y);
                return true;
            }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float enter)) return false;
            var q = rect.InverseTransformPoint(ray.GetPoint(enter));
            localPoint = new Vector2(q.x, q.y);
            return true;
        }
    }
}
