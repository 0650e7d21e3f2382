/*
 * Draws and edits a sill as a rectangle of width size.x and height size.y around tTransform, with
 * a four-corner frame outline and a BoxCollider that RecountFrame refreshes together.
 * Left-dragging moves the sill, and right-dragging over it resizes it while holding the opposite
 * edge still; each edit is wrapped between handler.InitURState and handler.CheckAddUR. Sills add
 * themselves to handler.sills on Start and leave it when destroyed. Mouse enter and exit only
 * publish WECommonGUI.hovered, and the private hovered flag that Update tests changes only in
 * Hover and Unhover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WESill : MonoBehaviour {
    /// <summary>
    /// Full width and height in local units; the frame ignores z, and the whole vector is copied
    /// into the collider.
    /// </summary>
    public Vector3 size = new Vector3(1f, 0.1f, 0f);

    public Transform tTransform;

    public UI3DLines frame;

    private bool hovered = false;

    private Color col;

    public BoxCollider boxCollider;
    private RaycastHit hHit;
    private static float snapCoef = 0.05f;

    /// <summary>
    /// Registers with the handler and builds the frame and collider from the initial size.
    /// </summary>
    private void Start()
    {
        WECommonGUI.handler.sills.Add(this);
        RecountFrame();
    }


    private void OnMouseEnter()
    {
        if (WEDragger.handler.dragging)
            return;
        WECommonGUI.hovered = this;
    }

    private void OnMouseExit()
    {
        WECommonGUI.hovered = null;
    }

    private void Hover()
    {
        hovered = true;
        CheckColor();
    }

    private void Unhover()
    {
        hovered = false;
        CheckColor();
    }

    private void Update()
    {
        if (hovered)
        {
            if (InputVCR.handler.GetMouseButtonDown(1))
            {
                StartCoroutine(BeginResize());
            }
        }
    }

    /// <summary>
    /// InputVCR is checked again, so only a left press starts a drag.
    /// </summary>
    private void OnMouseDown()
    {
        if (InputVCR.handler.GetMouseButtonDown(0))
        {
            StartCoroutine(DragThisIE());

        }
    }

    /// <summary>
    /// sign is 1 when the press is right of tTransform on screen, else -1, which picks the edge
    /// that moves. Each frame, the cursor's world x shift moves the centre by half and changes the
    /// width by the shift times sign. With sign 1 and a shift of 0.2, the centre moves 0.1 and the
    /// width grows 0.2, so the left edge stays put. Camera control is off until the button is
    /// released.
    /// </summary>
    IEnumerator BeginResize()
    {
        WECommonGUI.handler.InitURState();
        WECommonGUI.controlCamera = false;
        Vector3 sPos = InputVCR.handler.mousePosition;
        Vector3 delta = Vector3.zero;
        float sign = sPos.x > WECommonGUI.handler.myCam.WorldToScreenPoint(tTransform.position).x ? 1 : -1;
        while(InputVCR.handler.GetMouseButton(1))
        {
            delta = WECommonGUI.handler.myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition)
                - WECommonGUI.handler.myCam.ScreenToWorldPoint(sPos);
            // Only the horizontal change is kept.
            delta.y = delta.z = 0;
            tTransform.position += delta * 0.5f;
            size += delta * sign;
            // Deltas are measured from the previous frame, so they do not accumulate.
            sPos = InputVCR.handler.mousePosition;
            RecountFrame();
            yield return null;
        }

        WECommonGUI.controlCamera = true;
        WECommonGUI.handler.CheckAddUR();
    }

    /// <summary>
    /// Changes width only; height stays.
    /// </summary>
    public void SetupSize(float _s)
    {
        size.x = _s;
        RecountFrame();
    }

    /// <summary>
    /// Corners go bottom-left, top-left, top-right, bottom-right around the origin, so frame must
    /// hold at least four points.
    /// </summary>
    private void RecountFrame()
    {
        frame.points[0] = new Vector3(-size.x * 0.5f, -size.y * 0.5f, 0f);
        frame.points[1] = new Vector3(-size.x * 0.5f, size.y * 0.5f, 0f);
        frame.points[2] = new Vector3(size.x * 0.5f, size.y * 0.5f, 0f);
        frame.points[3] = new Vector3(size.x * 0.5f, -size.y * 0.5f, 0f);
        frame.Recalc();

        boxCollider.size = size;
    }

    private void DestroyThis()
    {
        WECommonGUI.handler.sills.Remove(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Same entry name WESection has, so a DestroyThisMan message removes a sill as well.
    /// </summary>
    void DestroyThisMan()
    {
        DestroyThis();
    }

    /// <summary>
    /// delta keeps the offset between the grab point and tTransform, so the sill does not jump to
    /// the cursor. Nothing moves until the cursor leaves its press position, and releasing before
    /// that ends the drag without CheckAddUR. After that the sill follows the cursor in x and y, at
    /// its own z, while the left button is held.
    /// </summary>
    IEnumerator DragThisIE()
    {
        WECommonGUI.handler.InitURState();
        
        Vector3 sPos = InputVCR.handler.mousePosition;

        Vector3 delta = WECommonGUI.handler.myCam.ScreenToWorldPoint(sPos);
        delta.z = tTransform.position.z;
        delta = tTransform.position - delta;
        while(sPos == InputVCR.handler.mousePosition)
        {
            if (InputVCR.handler.GetMouseButtonUp(0))
                yield break;
            yield return null;
        }

        while (InputVCR.handler.GetMouseButton(0))
        {
            sPos = WECommonGUI.handler.myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
            sPos.z = tTransform.position.z;
            tTransform.position = sPos+delta;
            yield return null;
        }

        WECommonGUI.handler.CheckAddUR();
    }

    Vector3 GetSnapPoint(Vector3 _pos, Vector3 size)
    {
        Vector3 result = _pos;
        bool hit = false, hit2 = false;
        int msk = FUtilities.GetMaskForLayers( LayerMask.NameToLayer("2DWalls") );

        if (Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f, -Vector3.right), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit = true;
            result.x = hHit.point.x + size.x * 0.5f;
        }

        if (!hit && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f, Vector3.right), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit = true;
            result.x = hHit.point.x - size.x * 0.5f;
        }
        if (!hit && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, Vector3.right), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit = true;
            result.x = hHit.point.x - size.x * 0.5f;
        }
        if (!hit && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, -Vector3.right), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit = true;
            result.x = hHit.point.x + size.x * 0.5f;
        }
        if (!hit && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, Vector3.right), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit = true;
            result.x = hHit.point.x - size.x * 0.5f;
        }
        if (!hit && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, -Vector3.right), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit = true;
            result.x = hHit.point.x + size.x * 0.5f;
        }

        //up/down
        if (Physics.Raycast(new Ray(_pos + Vector3.up * size.y * 0.5f, Vector3.up), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit2 = true;
            result.y = hHit.point.y - size.y * 0.5f;
        }

        if (!hit2 && Physics.Raycast(new Ray(_pos - Vector3.up * size.y * 0.5f, -Vector3.up), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit2 = true;
            result.y = hHit.point.y + size.y * 0.5f;
        }
        if (!hit2 && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, Vector3.up), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit2 = true;
            result.y = hHit.point.y - size.y * 0.5f;
        }
        if (!hit2 && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, Vector3.up), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit2 = true;
            result.y = hHit.point.y - size.y * 0.5f;
        }

        if (!hit2 && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, -Vector3.up), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit2 = true;
            result.y = hHit.point.y + size.y * 0.5f;
        }
        if (!hit2 && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, -Vector3.up), out hHit, snapCoef, msk)
            && hHit.transform != tTransform)
        {
            hit2 = true;
            result.y = hHit.point.y + size.y * 0.5f;
        }
        return result;
    }

    /// <summary>
    /// The frame is drawn in the hover color while hovered, else in maldingColor.
    /// </summary>
    void CheckColor()
    {
        if (hovered)
            col = WECommonGUI.handler.hoverColor;
        else
            col = WECommonGUI.handler.maldingColor;
        frame.color = col;
    }
}
