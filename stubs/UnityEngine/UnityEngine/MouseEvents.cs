// Stand-in for Unity's mouse events on colliders (UnityEngine, SendMouseEvents): each frame before Update, the object under
// the mouse (the first hit of the ray from the deepest camera that hits, as the camera sees it, Ignore Raycast left out;
// the hit's Rigidbody object, else its collider's) gets OnMouseEnter, OnMouseOver and OnMouseExit as the mouse comes, stays
// and leaves; with the left button, OnMouseDown on the object pressed, OnMouseDrag while held, and OnMouseUp (with
// OnMouseUpAsButton when released over it) on release.
using System.Linq;

namespace UnityEngine
{
    internal static class MouseEvents
    {
        static GameObject s_Over, s_Down;

        internal static void Send()
        {
            GameObject over = null;
            foreach (var camera in Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled && c.targetTexture == null).OrderByDescending(c => c.depth))
            {
                var ray = camera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out var hit, camera.farClipPlane, camera.cullingMask & ~(1 << 2)))
                {
                    var body = hit.collider.GetComponentInParent<Rigidbody>();
                    over = body != null ? body.gameObject : hit.collider.gameObject;
                    break;
                }
            }
            if (Input.GetMouseButtonDown(0) && over != null) Message(s_Down = over, "OnMouseDown");
            else if (Input.GetMouseButtonUp(0) && s_Down != null)
            {
                if (s_Down == over) Message(s_Down, "OnMouseUpAsButton");
                Message(s_Down, "OnMouseUp");
                s_Down = null;
            }
            else if (Input.GetMouseButton(0) && s_Down != null) Message(s_Down, "OnMouseDrag");

            if (over != s_Over)
            {
                if (s_Over != null) Message(s_Over, "OnMouseExit");
                s_Over = over;
                if (over != null) Message(over, "OnMouseEnter");
            }
            if (over != null) Message(over, "OnMouseOver");
        }

        static void Message(GameObject go, string name)
        {
            if (Object.IsAlive(go) && go.activeInHierarchy) Messages.Send(go, name, null);
        }
    }
}
