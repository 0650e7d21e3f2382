/*
 * Draws width and depth labels for a group the same way the furniture drawer does. Init runs once
 * a group is assigned and creates two screen-space labels, and a SettingsOption child, if one
 * exists, supplies the axes, center and size. LateUpdate projects the object's edges to the screen
 * and places each label outside one edge, turned along that edge's screen direction. OnDestroy
 * removes the labels.
 */
using TMPro;
using UnityEngine;

public class GroupSizeDrawer : SizeDrawerCommon
{
    public GroupControl group;
    Vector3 temp;
    Vector3 size;
    Transform tr;
    TextMeshProUGUI fm;
    TextMeshProUGUI lm;
    RectTransform ft;
    RectTransform lt;
    SettingsOption so;
    Vector3 forw;
    Vector3 right;
    Vector3 center;

    /// <summary>
    /// Set only when group was non-null at Init. Until then LateUpdate calls Init every frame.
    /// </summary>
    bool inited = false;
    void Init()
    {
        if (group == null)
            return;
        tr = group.transform;
        fm = SizeDrawerManager.CreateSizeText();
        lm = SizeDrawerManager.CreateSizeText();
        ft = fm.transform.parent as RectTransform;
        lt = lm.transform.parent as RectTransform;
        so = group.GetComponentInChildren<SettingsOption>();
        inited = true;
    }
    private void LateUpdate()
    {
        if (!inited)
            Init();
        if (tr == null)
            return;
        forw = tr.forward;
        right = tr.right;
        center = tr.position;
        if (so != null)
        {
            forw = so.forward;
            right = so.right;
            center = so.center;
        }
        var centerScrPoint = CCamera.current.WorldToScreenPoint(center);
        // Projecting center+axis and subtracting the projected center gives each axis's on-screen
        // direction; normalizing turns it into a unit vector.
        Vector3 normf = (CCamera.current.WorldToScreenPoint(center + forw) - centerScrPoint).normalized;
        Vector3 normr = (CCamera.current.WorldToScreenPoint(center + right) - centerScrPoint).normalized;
        // The measured transform size is used only when there is no SettingsOption.
        size = ResizeOption.GetRealSize(tr);

        if (so != null)
        {
            size = so.boundsSize;
        }
        fm.text = FUtilities.FloatToString(size.x, "f2", true, "f2");
        lm.text = FUtilities.FloatToString(size.z, "f2", true, "f2");

        // Cross(forw, right).y reduces to forw.z. A negative value means forward faces -z, so the
        // label is mirrored to the other edge with a flipped up vector.
        if (Vector3.Cross(forw, Vector3.right).y < 0)
        {
            ft.rotation = Quaternion.LookRotation(Vector3.forward, -normf);
            // The 13-unit offset times lossyScale.y keeps the gap the same size on screen at any
            // canvas scale.
            ft.position = CCamera.current.WorldToScreenPoint(center - forw * (size.z*0.5f)) - normf *13* ft.lossyScale.y;
        }
        else
        {
            ft.rotation = Quaternion.LookRotation(Vector3.forward, normf);
            ft.position = CCamera.current.WorldToScreenPoint(center + forw * (size.z*0.5f)) + normf *13* ft.lossyScale.y;
        }

        // Same rule for the right axis, whose test reduces to right.z.
        if (Vector3.Cross(right, Vector3.right).y < 0)
        {
            lt.rotation = Quaternion.LookRotation(Vector3.forward, -normr);
            lt.position = CCamera.current.WorldToScreenPoint(center - right * (size.x * 0.5f)) - normr *13* lt.lossyScale.y;
        }
        else
        {
            lt.rotation = Quaternion.LookRotation(Vector3.forward, normr);
            lt.position = CCamera.current.WorldToScreenPoint(center + right * (size.x * 0.5f)) + normr *13* lt.lossyScale.y;
        }

    }
    void OnDestroy()
    {
        if (fm != null)
            Destroy(fm.transform.parent.gameObject);
        if (lm != null)
            Destroy(lm.transform.parent.gameObject);
    }
}
