/*
 * Watches for a left click that is released at the same screen spot where it was pressed, while in
 * 3D mode and off the interface. When the current flat is view-only, the component then disables
 * itself.
 */
using UnityEngine;

public class MoveIn3DControl : MonoBehaviour
{
    Vector3 saveMouseDownPosition = Vector3.zero;
    void Update()
    {
        if (InputVCR.handler.GetMouseButtonDown(0))
        {
            if (FUtilities.IsPointOnInterface())
            {
                // A press on the interface stores zero, so a release anywhere other than zero
                // returns early.
                saveMouseDownPosition = Vector3.zero;
                return;
            }
            else
                saveMouseDownPosition = InputVCR.handler.mousePosition;
        }
        if (InputVCR.handler.GetMouseButtonUp(0))
        {
            // Any mouse movement between press and release counts as a drag and is ignored.
            if (InputVCR.handler.mousePosition != saveMouseDownPosition)
                return;
            if (!URGui.in3D)
                return;
            if (FUtilities.IsPointOnInterface())
                return;
            if (ProjectsManager.CurrentFlat != null && ProjectsManager.CurrentFlat.ViewOnly)
            {
                enabled = false;
                return;
            }
        }
    }
}
