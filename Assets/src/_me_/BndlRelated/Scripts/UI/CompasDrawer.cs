using UnityEngine;

// The compass of the panoramas panel: while active, the sides of the world are drawn on the floor in 3D
// around the flat, north turned by the flat's northDir (as the sun settings set it).
public class CompasDrawer : MonoBehaviour
{
    /// <summary>
    /// One shared drawer for the whole app, created on first activation and afterwards only enabled
    /// or disabled, never destroyed.
    /// </summary>
    static CompasDrawer drawer;
    static bool active = false;

    public float radius = 10f;

    public static bool Active
    {
        get { return active; }
        set
        {
            active = value;
            // Turning the compass off does not create a drawer; turning it on creates it at most
            // once.
            if (active && drawer == null)
            {
                drawer = new GameObject("CompasDrawer").AddComponent<CompasDrawer>();
            }
            if (drawer != null)
            {
                drawer.enabled = active;
            }
        }
    }

    void Update()
    {
        Flat flat = ProjectsManager.CurrentFlat;
        // Nothing is drawn while inactive, without a current flat or outside the 3D view.
        if (!active || flat == null || !URGui.in3D)
            return;
        Vector3 center = Vector3.zero;
        if (flat.currentFloor != null && flat.currentFloor.root3DObject != null)
        {
            // Centre sits on the bottom of the current floor; the radius is 1.2 times the
            // half-diagonal, at least 1. Extents (3, 1, 4) give 5.10 * 1.2 = 6.12. Without a floor
            // object the previous radius and the origin are used.
            Bounds b = FUtilities.GetBoundsOfHierarchy(flat.currentFloor.root3DObject);
            center = new Vector3(b.center.x, b.min.y, b.center.z);
            radius = Mathf.Max(1f, b.extents.magnitude * 1.2f);
        }
        // Copied so the drawing callback uses this frame's radius.
        float r = radius;
        Quaternion north = Quaternion.AngleAxis(flat.northDir, Vector3.up);
        GLDrawer.AddWorldDrawer(() =>
        {
            GL.Begin(GL.LINES);
            for (int i = 0; i < 4; i++)
            {
                // north in red, the other sides in white
                GL.Color(i == 0 ? Color.red : Color.white);
                // Side 0 is forward turned by northDir and drawn red; sides 1 to 3 follow at 90
                // degree steps.
                Vector3 dir = north * (Quaternion.AngleAxis(90f * i, Vector3.up) * Vector3.forward);
                GL.Vertex(center);
                GL.Vertex(center + dir * r);
            }
            GL.Color(Color.white);
            const int segments = 64;
            // The circle is 64 chords of 5.625 degrees; the last one ends at 360 degrees, closing
            // the ring.
            for (int i = 0; i < segments; i++)
            {
                GL.Vertex(center + Quaternion.AngleAxis(360f * i / segments, Vector3.up) * Vector3.forward * r);
                GL.Vertex(center + Quaternion.AngleAxis(360f * (i + 1) / segments, Vector3.up) * Vector3.forward * r);
            }
            GL.End();
        });
    }
}
