/*
 * Models a molding: a strip stretched between two handle objects, start and end, that must lie
 * inside a WESection. Awake takes the default width and depth from the editor fields.
 * CountStartPosFromPos finds the section under a point, then casts both ways along the strip onto
 * WELine walls to place each handle inset by the profile depth. Recount then positions, orients
 * and scales the transform to span the handles. Dragging runs as a coroutine that snaps the moved
 * handle, records undo state around the move, and reverts when the result leaves every section.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// модель молдинга кусок стены который добавляется на сечение по отношению к которому можно устанавливать позицию и размер
/// </summary>
public class WEMalding : MonoBehaviour
{
    /// <summary>
    /// x becomes the strip's width in Recount; y is the depth.
    /// </summary>
    public Vector2 size = new Vector2(0.02f, 0.02f);

    public Transform tTransform;
    public GameObject start, end;

    public GameObject uiObject;

    public UI3DLine line;
    public InputField wInput;

    public WESection mySection;
    public bool hovered = false, dragging = false, dragable = true;

    private Color col = Color.green;

    void Awake()
    {
        tTransform = transform;

        float f = 0;
        // Unparsable values or values outside (0, 0.5) keep the defaults.
        if(FUtilities.TryStringToFloat(WECommonGUI.handler.weditorUI.newMaldingWidth.text, out f) && f > 0 && f < 0.5f)
        {
            size.x = f;
        }
        f = 0;
        if (FUtilities.TryStringToFloat(WECommonGUI.handler.weditorUI.newMaldingDepth.text, out f) && f > 0 && f < 0.5f)
        {
            size.y = f;
        }
        CheckColor();
    }

    void CountStartPos()
    {
        CountStartPosFromPos(WECommonGUI.handler.myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition));
    }

    void CountStartPosFromPos(Vector3 _pos)
    {
        RaycastHit hit;
        // The ray starts one unit behind the point so it meets the section surface; with no
        // section hit, nothing moves.
        if (Physics.Raycast(new Ray(_pos - Vector3.forward, Vector3.forward), out hit, 10000, 1 << LayerMask.NameToLayer("Additional")))
        {
            mySection = hit.transform.GetComponent<WESection>();
        }
        else return;
        Vector3 cPos = hit.point;
        tTransform.parent.position = new Vector3(cPos.x, cPos.y, tTransform.position.z);
        Vector3 dir = (start.transform.position - end.transform.position).normalized;
        if (Physics.Raycast(new Ray(cPos, dir), out hit, 10000, 1 << LayerMask.NameToLayer("2DWalls")))
        {
            if (hit.transform.GetComponent<WELine>() != null)
            {
                Vector3 stPos = hit.point;
                // Inset from the wall by the profile depth minus 0.015, plus the open-profile
                // depth unless the section is closed.
                stPos -= dir * (WECommonGUI.handler.currentProfSize.y - 0.015f + (mySection.opentType == WESection.openType.closed ? 0 : WECommonGUI.handler.currentOpenProfileSize.y));
                start.transform.position = new Vector3(stPos.x, stPos.y, start.transform.position.z);
            }

        }

        if (Physics.Raycast(new Ray(cPos, -dir), out hit, 10000, 1 << LayerMask.NameToLayer("2DWalls")))
        {
            if (hit.transform.GetComponent<WELine>() != null)
            {
                Vector3 enPos = hit.point;
                enPos += dir * (WECommonGUI.handler.currentProfSize.y - 0.015f + (mySection.opentType == WESection.openType.closed ? 0 : WECommonGUI.handler.currentOpenProfileSize.y));
                end.transform.position = new Vector3(enPos.x, enPos.y, end.transform.position.z);
            }

        }

        Recount();

    }

    void Recount()
    {
        tTransform.position = Vector3.Lerp(start.transform.position, end.transform.position, 0.5f);
        // The up axis runs from end to start and the y scale equals their distance, so a
        // unit-length model spans the handles exactly.
        tTransform.up = (start.transform.position - end.transform.position).normalized;
        tTransform.localScale = new Vector3(size.x, (start.transform.position - end.transform.position).magnitude, tTransform.localScale.z);
    }

    public void OnBeginDrag(Transform _t)
    {
        StartCoroutine(DragThisIE(_t));
    }
    /// <summary>
    /// delta keeps the grab offset so the object does not jump to the cursor. Only handle drags
    /// snap, not drags of the parent, and p is the opposite handle. Releasing before the mouse
    /// moves ends without recording undo state.
    /// </summary>
    IEnumerator DragThisIE(Transform t)
    {
        Vector3 startPos = t.position;
        Vector3 sPos = InputVCR.handler.mousePosition, delta;
        delta = WECommonGUI.handler.myCam.ScreenToWorldPoint(sPos);
        delta.z = t.position.z;
        delta = t.position - delta;
        bool shouldSnap = t != tTransform.parent;
        Transform p = start.transform == t ? end.transform : start.transform;
        while (sPos == InputVCR.handler.mousePosition)
        {
            if (InputVCR.handler.GetMouseButtonUp(0))
                yield break;
            yield return null;
        }
        WECommonGUI.handler.InitURState();
        RaycastHit hit;
        dragging = true;
        while (InputVCR.handler.GetMouseButton(0))
        {
            sPos = WECommonGUI.handler.myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
            sPos.z = t.position.z;
            sPos += delta;

            if (shouldSnap && !HotKeysManager.ControlDown)
            {
                // The ray from the fixed handle toward the cursor stops at the first wall; the
                // cursor is replaced by the nearest wall point pushed out along the hit normal by
                // the profile depth. Holding Control skips all snapping.
                if (Physics.Raycast(new Ray(p.transform.position, sPos - p.transform.position), out hit, (p.transform.position - sPos).magnitude, 1 << LayerMask.NameToLayer("2DWalls")))
                {
                    var l = hit.transform.GetComponent<WELine>();
                    if (l != null)
                    {
                        sPos = l.transform.parent.TransformPoint(l.PointOnThis(hit.point)) + hit.normal * (WECommonGUI.handler.currentProfSize.y + (mySection.opentType == WESection.openType.closed ? 0 : WECommonGUI.handler.currentOpenProfileSize.y));
                    }
                }
                // Within 0.025 of the fixed handle on an axis, the moved handle aligns with it.
                if (Mathf.Abs(sPos.x - p.transform.position.x) < 0.025f)
                    sPos.x = p.transform.position.x;
                if (Mathf.Abs(sPos.y - p.transform.position.y) < 0.025f)
                    sPos.y = p.transform.position.y;
            }
            sPos.z = t.position.z;
            t.position = sPos;
            Recount();
            yield return null;
        }

        // A center outside every section restores the handle's start position and shows a hint.
        if (Physics.Raycast(new Ray(tTransform.position, Vector3.forward), out hit, 10000, 1 << LayerMask.NameToLayer("Additional")))
        {
            mySection = hit.transform.GetComponent<WESection>();
        }
        else
        {
            t.position = startPos;
            UITHintManager.ShowHint("Молдинг должен лежать внутри секции");
            Recount();
        }
        yield return null;
        dragging = false;
        WECommonGUI.handler.CheckAddUR();
    }

    public void UpdateSection()
    {
        RaycastHit hit;

        // With no hit, the previous mySection is kept.
        if (Physics.Raycast(new Ray(tTransform.position, Vector3.forward), out hit, 10000, 1 << LayerMask.NameToLayer("Additional")))
        {
            mySection = hit.transform.GetComponent<WESection>();
        }
    }

    public void OnPointerEnter()
    {
        WECommonGUI.hovered = this;
    }
    public void OnPointerExit()
    {
        WECommonGUI.hovered = null;
    }


    void Hover()
    {
        hovered = true;
    }
    void Unhover()
    {
        hovered = false;
    }

    void CheckColor()
    {
        if (hovered)
            col = WECommonGUI.handler.hoverColor;
        else
        {
            col = WECommonGUI.handler.maldingColor;
        }
    }

    public Vector3 getNormal
    {
        get
        {
            if (start == null || end == null)
                return Vector3.one;
            return Vector3.Cross(Vector3.forward, start.transform.position - end.transform.position).normalized;
        }
        set { }
    }

    /// <summary>
    /// _p is used as given, so it must be in the handles' local space.
    /// </summary>
    public Vector3 PointOnThis(Vector3 _p)
    {
        return FUtilities.MinDistToLinePosXY(start.transform.localPosition, end.transform.localPosition, _p);
    }
    void DestroyThis()
    {
        // Acts only while the pointer is over this molding.
        if (hovered)
            DestroyThisMan();
    }
    public void DestroyThisMan()
    {
        // Destroying the parent removes it with all its children, this object included.
        Destroy(transform.parent.gameObject);
    }

    public void ShowUI()
    {
        if (dragging)
            return;
        WEditorUI.handler.StartEditMalding(this);
    }

    public void SetSize(Vector2 _s)
    {
        size = _s;
        Recount();
    }

    /// <summary>
    /// Restores the handles' local positions and size, then finds the section again from the new
    /// center.
    /// </summary>
    public void DeSerialize(FSParametricHole.PHMalding _m)
    {
        start.transform.localPosition = _m.p1;
        end.transform.localPosition = _m.p2;
        SetSize(_m.size);
        UpdateSection();
    }
}
