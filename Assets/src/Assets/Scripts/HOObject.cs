using UnityEngine;

// Highlight of an object (hovered or selected, see HighlightManager): the outline of its bounds,
// its color pulsing between color and altColor.
public class HOObject : MonoBehaviour
{
    public Color color = Color.green;
    public Color altColor = Color.white;
    public float changeColorSpeed = 2f;

    /// <summary>
    /// PingPong runs 0→1→0, so the color goes to altColor and back every 2/changeColorSpeed
    /// seconds, one second at the default 2.
    /// </summary>
    public Color CurrentColor => Color.Lerp(color, altColor, Mathf.PingPong(Time.time * changeColorSpeed, 1f));

    void Update()
    {
        Bounds b = FUtilities.GetBoundsOfHierarchy(gameObject);
        // Only an all-zero size is skipped; a flat box is still drawn.
        if (b.size == Vector3.zero)
            return;
        Vector3 min = b.min, max = b.max;
        Color col = CurrentColor;
        // Bounds and color are copied to locals so the drawer uses this frame's values.
        GLDrawer.AddWorldDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(col);
            // i picks a corner: bit 0 chooses x, bit 1 chooses z. Horizontal edges come only from
            // min-x or min-z corners, so each of the 12 edges is drawn once.
            for (int i = 0; i < 4; i++)
            {
                float x0 = (i & 1) == 0 ? min.x : max.x, z0 = (i & 2) == 0 ? min.z : max.z;
                // vertical edge
                GL.Vertex(new Vector3(x0, min.y, z0));
                GL.Vertex(new Vector3(x0, max.y, z0));
                // bottom and top edges along x and z
                foreach (float y in new[] { min.y, max.y })
                {
                    if ((i & 1) == 0)
                    {
                        GL.Vertex(new Vector3(min.x, y, z0));
                        GL.Vertex(new Vector3(max.x, y, z0));
                    }
                    if ((i & 2) == 0)
                    {
                        GL.Vertex(new Vector3(x0, y, min.z));
                        GL.Vertex(new Vector3(x0, y, max.z));
                    }
                }
            }
            GL.End();
        });
    }
}
