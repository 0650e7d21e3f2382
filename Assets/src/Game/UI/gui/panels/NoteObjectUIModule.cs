/*
 * Edits the note object the user has selected: SetObject accepts only a NoteObject, and UpdateData
 * copies its colours, font size, arrow type, alignment and text into the controls. Most edits are
 * sent through SendMessage to every selected object via MultiselectManager with an undo entry, so
 * objects without the handler are skipped silently. Colour changes instead set fields directly on
 * each selected NoteObject and call UpdateParams.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NoteObjectUIModule : ObjUIModule
{
    public Image lineColor;
    public Image fontColor;
    public TMP_Dropdown leftArrow;
    public TMP_InputField i_main;
    public CanvasGroup canvasGroup;
    public InputField fontSize;
    public Toggle[] aligns;


    /// <summary>
    /// Cleared by CloseModule, after which UpdateData does nothing.
    /// </summary>
    NoteObject note;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (!(_pobj is NoteObject))
        {
            CloseModule();
            return;
        }
        base.SetObject(_pobj, _myParent, enable);
        note = _pobj as NoteObject;

        UpdateData();
    }

    /// <summary>
    /// Close BaloonModule and clean them
    /// </summary>
    public override void CloseModule()
    {
        base.CloseModule();
        note = null;
    }

    void UpdateData()
    {
        if (note == null)
        {
            return;
        }
        lineColor.color = note.lineColor;
        fontColor.color = note.fontColor;
        fontSize.SetText(note.fontSize.ToString());
        leftArrow.SetValue(note.P1TypeUIIndex);
        // Turns on the toggle at the index LabelControl maps the note's text alignment to.
        aligns[LabelControl.GetAlignMentIndex(note.text.alignment)].isOn = true;
        i_main.SetText(note.text.text);
        i_main.textComponent.alignment = note.text.alignment;
    }

    public void SetupText(string _val)
    {
        // Unlike the other setters, this changes only the bound note, not the whole selection.
        note.MSSetNoteText(_val);
    }

    public void EndSetupText()
    {

    }

    public void AddSqaureMeter()
    {
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
        {
            o.SendMessage("MSAddSqaureMeterToText", SendMessageOptions.DontRequireReceiver);
        }, "Add squaremeters to label", insertUndo: true);
        // The input field is refreshed from the note's text after the message is sent.
        i_main.text = note.text.text;
    }

    public void SetAlignment()
    {
        // Uses the first toggle that is on, or 0 when none is.
        int al = 0;
        for(int i = 0; i < aligns.Length; i++)
        {
            if (aligns[i].isOn)
            {
                al = i;
                break;
            }
        }
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
        {
            o.SendMessage("MSSetTextAligment", al, SendMessageOptions.DontRequireReceiver);
        }, "Set label alignment", insertUndo: true);
        i_main.textComponent.alignment = note.text.alignment;
    }

    public void SetSize(string _val)
    {
        // The value is clamped to 8..72, so "100" gives 72 and "4" gives 8, and the field is
        // rewritten with the clamped value.
        int size = Mathf.Clamp(_val.ToInt(20), 8, 72);
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
        {
            o.SendMessage("MSSetLabelSize", size, SendMessageOptions.DontRequireReceiver);
        }, "Set label size", insertUndo: true);
        fontSize.SetText(size.ToString());
    }

    public void ChangeFontColor()
    {
        // InitURState before the chooser opens and CheckAddUR in its close callback.
        note.InitURState();
        POPColorChooser.CreateColorChooser(fontColor.color, (_c) =>
        {
            fontColor.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
            {
                // Selected objects that are not notes are skipped.
                if(o as NoteObject == null)
                {
                    return;
                }
                (o as NoteObject).fontColor = _c;
                (o as NoteObject).UpdateParams();
            }, "", insertUndo: true);

        }, () =>
        {
            note.CheckAddUR();
        });
    }

    public void ChangeLineColor()
    {
        note.InitURState();
        POPColorChooser.CreateColorChooser(lineColor.color, (_c) =>
        {
            lineColor.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
            {
                if (o as NoteObject == null)
                {
                    return;
                }
                (o as NoteObject).lineColor = _c;
                (o as NoteObject).UpdateParams();
            }, "", insertUndo: true);

        }, () =>
        {
            note.CheckAddUR();
        });
    }

    public void OnSetLeftArrow(int typeListIndex)
    {
        // The dropdown index is passed on unchanged as the arrow type.
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
        {
            o.SendMessage("MSSetLeftArrowType", typeListIndex, SendMessageOptions.DontRequireReceiver);
        }, "Set left arrow type", insertUndo: true);
    }

    public void OnFlipText()
    {
        // The new flip state comes from this note alone and is sent to every selected object, so
        // all end up with the same state.
        bool flip = !note.flipText;
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) =>
        {
            o.SendMessage("MSFlipNoteText", flip, SendMessageOptions.DontRequireReceiver);
        }, "Set left arrow type", insertUndo: true);
    }
}
