using UnityEngine;

/// <summary>
/// Draws the frame around the selected drawn table on the plan (by its IFrameable frame).
/// </summary>
public class TableFrameDrawer : MonoBehaviour
{
    public Color frameColor = new Color(0.2f, 0.6f, 1f, 1f);

    private DrawedTable table;

    public void SetFigure(DrawedTable _table)
    {
        table = _table;
    }

    public void HideFrame(DrawedTable _table)
    {
        // Only the frame of the given table is cleared, so hiding another table leaves the current
        // frame shown.
        if (table == _table)
            table = null;
    }

    void LateUpdate()
    {
        if (table == null)
            return;
        if (!table.GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans))
            return;
        Vector3 c = trans.position;
        // The frame is twice frameSize wide and deep, e.g. x 1 and y 0.5 give a 2 by 1 rectangle
        // around the centre.
        Vector3 r = right * frameSize.x, f = forward * frameSize.y;
        // Corners run around the rectangle, so joining i to (i + 1) % 4 closes the outline.
        Vector3[] p = { c - r - f, c - r + f, c + r + f, c + r - f };
        // The colour is copied now so the queued drawing uses this frame's value.
        Color col = frameColor;
        GLDrawer.AddWorldDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(col);
            for (int i = 0; i < 4; i++)
            {
                GL.Vertex(p[i]);
                GL.Vertex(p[(i + 1) % 4]);
            }
            GL.End();
        });
    }
}
