/*
 * Holds one node of an advanced contour, made of a curved flag, a control point and two ints ps
 * and pe, and converts it to and from a MainScene.PAdvNode and a Hashtable.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class FSAdvNode
{
    public bool curved;
    public Vector3 curvedPoint;
    public int ps, pe;

    public FSAdvNode() { }


    public FSAdvNode(MainScene.PAdvNode _p)
    {
        curved = _p.curved;
        // Each axis is clamped to -500..500, so (800, 0, -900) becomes (500, 0, -500). The
        // Hashtable constructor below does not clamp.
        curvedPoint = FUtilities.ClampVector(FUtilities.CreateV3(_p.curvedPoint), -500 * Vector3.one, 500 * Vector3.one);
        ps = _p.ps;
        pe = _p.pe;
    }

    public FSAdvNode(Hashtable n)
    {
        curved = CUtility.TryGetBool(n, "curved", false);
        curvedPoint = FUtilities.CreateV3(CUtility.TryGetHash(n, "curvedPoint"));
        ps = CUtility.TryGetInt(n, "ps", 0);
        pe = CUtility.TryGetInt(n, "pe", 0);
    }

    public MainScene.PAdvNode GetPAdvNode()
    {
        MainScene.PAdvNode n = new MainScene.PAdvNode();
        n.curved = curved;
        n.curvedPoint = FUtilities.CreatePVector3(curvedPoint);
        n.ps = ps;
        n.pe = pe;

        return n;
    }

    public Hashtable GetHAdvNode()
    {
        Hashtable n = new Hashtable();
        n.Add("curved", curved);
        n.Add("curvedPoint", FUtilities.CreateHVector3(curvedPoint));
        n.Add("pe", pe);
        n.Add("ps", ps);

        return n;
    }
}
