/*
 * Holds a point as two expression strings plus the floats evaluated from them; only the strings
 * are serialized, so fX and fY need recomputing after load.
 */
using UnityEngine;

[System.Serializable]
public class OPPoint
{
    public string x;
    public string y;
    [System.NonSerialized]
    public float fX;
    [System.NonSerialized]
    public float fY;
    public OPPoint()
    {
        x = string.Empty;
        y = string.Empty;
        fX = 0;
        fY = 0;
    }
    public OPPoint Clone()
    {
        return new OPPoint() { x = x, y = y, fX = fX, fY = fY };
    }

    public bool IsEmprty
    {
        get
        {
            return string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y);
        }
    }
}
