/*
 * Constrains a screen-space drag to whichever axis moved more, and can draw a hint line through
 * point c along that axis.
 */
using UnityEngine;


public static class DragHelper
{
    /// <summary>
    /// 在屏幕空间中拖拽时变换方式
    /// </summary>
    public static Vector3 ProjectByScreenAxis(Vector3 startPos, Vector3 currPos, Vector3 c, bool drawLine = true)
    {
        Vector3 deltaPos = currPos - startPos;
        //高亮
        Vector3 dir = Vector3.forward * 100;
        // Ties go to horizontal: a delta of (5, -5) keeps only x, while (2, 7) keeps only y.
        if (Mathf.Abs(deltaPos.x) >= Mathf.Abs(deltaPos.y))
        {
            deltaPos.y = 0;
            dir = Vector3.right * 100;
        }
        else
        {
            deltaPos.x = 0f;
        }

        Vector3 newAxis = startPos + deltaPos;

        if (drawLine)
        {
            // The hint runs 100 units to either side of c, along Vector3.right for a horizontal
            // drag and Vector3.forward otherwise.
            GLDrawer.DrawLineInScreen(c - dir, c + dir, UGlobalParameters.handler.dragHintColor, true);
        }

        return newAxis;
    }

    static void DrawLine()
    {

    }
}
