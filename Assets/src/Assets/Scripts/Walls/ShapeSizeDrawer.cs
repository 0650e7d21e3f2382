/*
 * Draws a dimension annotation for a bounds box: a label with one extent, a dimension line offset
 * outward along that side, and an extension line at each end.
 */
using UnityEngine;

public class ShapeSizeDrawer : MonoBehaviour
{

    public UI3DLine left;
    public UI3DLine right;
    public UI3DLine middle;

    public TMPro.TextMeshProUGUI text;

    /// <summary>
    /// True measures width along a line above the box; false swaps the axes and measures height
    /// along a line to its left.
    /// </summary>
    public void DrawSize(Bounds _b, bool _horizontal)
    {
        Vector3 vertical = _horizontal ? Vector3.up : Vector3.left;
        Vector3 horizontal = _horizontal ? Vector3.left : -Vector3.up;
        float hSize = _horizontal ? _b.size.x : _b.size.y;
        float vSize = _horizontal ? _b.size.y : _b.size.x;
        text.text = FUtilities.FloatToString(hSize, "0.##", true, "#0.###");
        Vector3 pos1 = _b.center + vertical * (vSize + 0.3f) * 0.5f + horizontal * hSize * 0.5f - Vector3.forward * 0.2f;
        Vector3 pos2 = _b.center + vertical * (vSize + 0.3f) * 0.5f - horizontal * hSize * 0.5f - Vector3.forward * 0.2f;
        transform.position = Vector3.Lerp(pos1, pos2, 0.5f);
        // For width, the extension lines drop to the box's bottom edge: with height 2, pos1 is
        // 1.15 above centre, so the line runs from 1 below to 1.3 above.
        left.point1 = transform.InverseTransformPoint(pos1 - vertical * (0.15f + (_horizontal ? _b.size.y : 0)));
        left.point2 = transform.InverseTransformPoint(pos1 + vertical * 0.15f);
        left.Recalc();
        right.point1 = transform.InverseTransformPoint(pos2 - vertical * (0.15f + (_horizontal ? _b.size.y : 0)));
        right.point2 = transform.InverseTransformPoint(pos2 + vertical * 0.15f);
        right.Recalc();
        middle.point1 = transform.InverseTransformPoint(pos1);
        middle.point2 = transform.InverseTransformPoint(pos2);
        middle.Recalc();
    }
}
