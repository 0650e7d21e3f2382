/*
 * Shows four world-space distance labels around a hole in a wall, together with the lines drawn by
 * FUtilities.DrawSize. Each label measures from one wall corner (p1 to p4) to the nearest hole
 * corner on the same wall face. RecalcVectors builds half-width and half-thickness offsets from
 * the hole's transform, matched in sign to the wall's axes. LateUpdate destroys the drawer when
 * the hole is gone and hides all labels while the hole is colliding. Otherwise it redraws each
 * distance and orients its text from the wall's normal.
 */
using TMPro;
using UnityEngine;

public class HoleSizeDrawer : SizeDrawerCommon
{
    public UFHole hole;
    Vector3 lRight;
    Vector3 lForw;
    Vector3 temp;
    Vector3 lPos;
    TextMeshPro fl;
    TextMeshPro bl;
    TextMeshPro fr;
    TextMeshPro br;
    UFWallsPlan prevW;
    void Init()
    {
        // Destroy does not take effect right away, so the rest of Init still runs on this frame.
        if (hole == null)
            Destroy(gameObject);
        RecalcVectors();

        fl = SizeDrawerManager.CreateTextmesh(gameObject);
        bl = SizeDrawerManager.CreateTextmesh(gameObject);
        fr = SizeDrawerManager.CreateTextmesh(gameObject);
        br = SizeDrawerManager.CreateTextmesh(gameObject);
        inited = true;
    }
    /// <summary>
    /// lRight is half the hole's realWidth along the hole's right axis, and lForw is half the
    /// wall's thickness along the hole's forward axis. Each is signed to point the same way as the
    /// wall's matching axis, so that lPos±lForw±lRight hit the same wall corners whatever the
    /// hole's rotation. Example: realWidth 1 and wall width 0.2 give lengths 0.5 and 0.1.
    /// </summary>
    void RecalcVectors()
    {
        if (hole == null || hole.myWall == null)
            return;
        // Remembers the wall that the vectors were built from.
        prevW = hole.myWall;
        lRight = hole.thisTransform.right * hole.realWidth * 0.5f * Mathf.Sign(Vector3.Dot(hole.thisTransform.right, hole.myWall.thisTransform.right));
        lForw = hole.thisTransform.forward * 0.5f * prevW.width * Mathf.Sign(Vector3.Dot(hole.thisTransform.forward, hole.myWall.thisTransform.forward));
    }

    bool allEnabled = true;
    /// <summary>
    /// Touches the four renderers only when the requested state differs from allEnabled. allEnabled
    /// starts true, so the first call to enable does nothing.
    /// </summary>
    void EnableAll(bool _enable)
    {
        if (_enable == allEnabled)
            return;
        allEnabled = _enable;
        fl.GetComponent<Renderer>().enabled = _enable;
        fr.GetComponent<Renderer>().enabled = _enable;
        br.GetComponent<Renderer>().enabled = _enable;
        bl.GetComponent<Renderer>().enabled = _enable;
    }
    bool inited = false;
    private void LateUpdate()
    {
        if (!inited)
            Init();
        if (hole == null)
        {
            Destroy(gameObject);
            return;
        }
        // A colliding hole shows no measurements, and its vectors are not recomputed that frame.
        if (hole.collided)
        {
            EnableAll(false);
            return;
        }
        else
        {
            EnableAll(true);
        }
        if (hole == null || hole.thisTransform == null || hole.myWall == null)
            return;
        // Recomputed every frame, so the corners follow hole moves, resizing and changes of wall.
        RecalcVectors();
        lPos = hole.transform.position;
        temp = hole.myWall.p2;
        // fl measures from wall corner p2 to the hole corner at +lForw−lRight.
        FUtilities.DrawSize(temp, lPos + lForw - lRight);
        fl.text = FUtilities.FloatToString(Vector3.Distance(temp, lPos +lForw - lRight), "f2", true, "#0.###");
        // Cross(normal, right).y equals normal.z. The branch flips the text's up axis so the label
        // reads the right way on either wall orientation. The text's forward is −up, so it lies
        // flat in the floor plane.
        if (Vector3.Cross(hole.myWall.GetNormal(0.5f), Vector3.right).y<0)
        {
            fl.transform.rotation = Quaternion.LookRotation(-Vector3.up, -hole.myWall.GetNormal(0.5f));
            // The label is placed at the segment's midpoint, pushed off along the wall's thickness
            // direction. The size of the push (0.1 or 0.25) depends on the branch.
            fl.transform.position = Vector3.Lerp(temp, lPos +lForw - lRight, 0.5f) + lForw.normalized * 0.1f;
        }
        else
        {
            fl.transform.rotation = Quaternion.LookRotation(-Vector3.up, hole.myWall.GetNormal(0.5f));
            fl.transform.position = Vector3.Lerp(temp, lPos +lForw - lRight, 0.5f) + lForw.normalized * 0.25f;
        }

        // bl measures from wall corner p1 to the hole corner at −lForw−lRight, on the opposite
        // face from fl.
        temp = hole.myWall.p1;
        FUtilities.DrawSize(lPos - lForw - lRight, temp);
        bl.text = FUtilities.FloatToString(Vector3.Distance(temp, lPos - lForw - lRight), "f2", true, "#0.###");
        if (Vector3.Cross(hole.myWall.GetNormal(0.5f), Vector3.right).y < 0)
        {
            bl.transform.rotation = Quaternion.LookRotation(-Vector3.up, -hole.myWall.GetNormal(0.5f));
            bl.transform.position = Vector3.Lerp(temp, lPos - lForw - lRight, 0.5f) - lForw.normalized * 0.25f;
        }
        else
        {
            bl.transform.rotation = Quaternion.LookRotation(-Vector3.up, hole.myWall.GetNormal(0.5f));
            bl.transform.position = Vector3.Lerp(temp, lPos - lForw - lRight, 0.5f) - lForw.normalized * 0.1f;
        }

        // fr measures from wall corner p3 to the hole corner at +lForw+lRight.
        temp = hole.myWall.p3;
        FUtilities.DrawSize(lPos + lForw + lRight, temp);
        fr.text = FUtilities.FloatToString(Vector3.Distance(temp, lPos + lForw + lRight), "f2", true, "#0.###");
        if (Vector3.Cross(hole.myWall.GetNormal(0.5f), Vector3.right).y < 0)
        {
            fr.transform.rotation = Quaternion.LookRotation(-Vector3.up, -hole.myWall.GetNormal(0.5f));
            fr.transform.position = Vector3.Lerp(temp, lPos + lForw + lRight, 0.5f) + lForw.normalized * 0.1f;
        }
        else
        {
            fr.transform.rotation = Quaternion.LookRotation(-Vector3.up, hole.myWall.GetNormal(0.5f));
            fr.transform.position = Vector3.Lerp(temp, lPos + lForw + lRight, 0.5f) + lForw.normalized * 0.25f;
        }

        // br measures from wall corner p4 to the hole corner at −lForw+lRight.
        temp = hole.myWall.p4;
        FUtilities.DrawSize(temp, lPos - lForw + lRight);
        br.text = FUtilities.FloatToString(Vector3.Distance(temp, lPos - lForw + lRight), "f2", true, "#0.###");
        if (Vector3.Cross(hole.myWall.GetNormal(0.5f), Vector3.right).y < 0)
        {
            br.transform.rotation = Quaternion.LookRotation(-Vector3.up, -hole.myWall.GetNormal(0.5f));
            br.transform.position = Vector3.Lerp(temp, lPos - lForw + lRight, 0.5f) - lForw.normalized * 0.25f;
        }
        else
        {
            br.transform.rotation = Quaternion.LookRotation(-Vector3.up, hole.myWall.GetNormal(0.5f));
            br.transform.position = Vector3.Lerp(temp, lPos - lForw + lRight, 0.5f) - lForw.normalized * 0.1f;
        }
    }
}
