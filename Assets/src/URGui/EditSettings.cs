/*
 * Holds editing options as static state: whether moves snap, the snap grid step and whether hints
 * are shown.
 */
using UnityEngine;

public static class EditSettings
{
    static bool moveSnapsSave = true;
    public static bool MoveSnaps
    {
        get { return moveSnapsSave; }
        set
        {
            moveSnapsSave = value;
        }
    }

    public static float SnapGridStep = 0.001f;
    public static bool showHInts = true;
}
