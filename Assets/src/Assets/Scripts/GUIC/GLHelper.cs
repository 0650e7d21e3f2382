/*
 * Draws p1 to p2 as a single immediate-mode GL quad of width w, widened along a horizontal
 * perpendicular.
 */
using UnityEngine;

public class GLHelper {

    #region Static Methods
    public static void Line(Vector3 p1, Vector3 p2, float w, Color _c) {
        // A vertical or zero-length segment gives a zero perp, so the quad collapses to a line.
        Vector3 perp = Vector3.Cross(p2 - p1, Vector3.up).normalized;
        GL.Begin(GL.QUADS);
        GL.Color(_c);
        GL.Vertex(p1 - perp * w * 0.5f);
        GL.Vertex(p2 - perp * w * 0.5f);
        GL.Vertex(p2 + perp * w * 0.5f);
        GL.Vertex(p1 + perp * w * 0.5f);
        GL.End();
    }
    #endregion
}
