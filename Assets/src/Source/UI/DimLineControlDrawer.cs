/*
 * Shows one shared set of screen-space handles for either a dimension line or a note object. Each
 * frame it projects the target's world points through the current camera onto the handles. It
 * deactivates itself once neither target is set. Dragging a handle hides it, runs the target's
 * drag coroutine between InitURState and CheckAddUR, and then restores its earlier visibility.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DimLineControlDrawer : MonoBehaviour
{
    public RectTransform p1, p2, indentPoint;

    private DimensionLine line;
    private NoteObject note;
    public void ShowLineControls(DimensionLine _l)
    {
        line = _l;
        gameObject.SetActive(true);
        indentPoint.gameObject.SetActive(true);
    }
    public void HideLineControls(DimensionLine _l)
    {
        // Only the currently shown line clears, so a hide call for a target that was already
        // replaced does nothing.
        if (_l == line)
        {
            line = null;
            gameObject.SetActive(false);
        }
    }
    public void ShowNoteControls(NoteObject _n)
    {
        note = _n;
        gameObject.SetActive(true);
        // Notes have no indent handle.
        indentPoint.gameObject.SetActive(false);
    }
    public void HideNoteControls(NoteObject _n)
    {
        if (note == _n)
        {
            note = null;
            gameObject.SetActive(false);
            // Restores the indent handle hidden by ShowNoteControls.
            indentPoint.gameObject.SetActive(true);
        }
    }
    private void Update()
    {
        if(line == null && note == null)
        {
            gameObject.SetActive(false);
            return;
        }
        if(line != null)
        {
            p1.transform.position = CCamera.current.WorldToScreenPoint(line.p1.pos);
            p2.transform.position = CCamera.current.WorldToScreenPoint(line.p2.pos);
            indentPoint.transform.position = CCamera.current.WorldToScreenPoint(line.indentPointPos);
        }
        if(note != null)
        {
            // When both targets are set, the note's points win because they are written last.
            p1.transform.position = CCamera.current.WorldToScreenPoint(note.p1.pos);
            p2.transform.position = CCamera.current.WorldToScreenPoint(note.p2.pos);
        }
    }
    public void OnBeginDrag(RectTransform _r)
    {
        bool wasActive = _r.gameObject.activeSelf;
        // The dragged handle stays hidden while its coroutine runs; the completion callback
        // restores its earlier active state.
        _r.gameObject.SetActive(false);
        if (line != null)
        {
            CommonHelper.RunCoroutine(DragLineControl(_r), () => {
                _r.gameObject.SetActive(wasActive);
            });
            return;
        }
        if (note != null)
        {
            CommonHelper.RunCoroutine(DragNoteControl(_r), () => {
                _r.gameObject.SetActive(wasActive);
            });
            return;
        }
        // With no target, the handle is restored at once.
        _r.gameObject.SetActive(wasActive);
    }
    IEnumerator DragLineControl(RectTransform _r)
    {
        line.InitURState();
        if (_r == p1)
        {
            yield return line.OnDrag(line.p1);
        }
        else if (_r == p2)
        {
            yield return line.OnDrag(line.p2);
        }
        else if (_r == indentPoint)
        {
            yield return line.OnDragIndent();
        }
        line.CheckAddUR(null);
    }
    IEnumerator DragNoteControl(RectTransform _r)
    {
        note.InitURState();
        if (_r == p1)
        {
            yield return note.OnDrag(note.p1);
        }
        else if (_r == p2)
        {
            yield return note.OnDrag(note.p2);
        }
        note.CheckAddUR(null);
    }
}
