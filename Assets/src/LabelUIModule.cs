/*
 * Edits text labels. SetObject accepts only a LabelControl, keeps it as lc and copies its text,
 * size, rotation, colour and alignment into the controls. Centering, square meters, alignment,
 * size, colour and rotation go to every selected object through
 * MultiselectManager.ApplyToSelectedPOPObjects with a description. Typed text goes straight into
 * lc.input, and lc.CheckAddUR and ResetCollider run when editing ends. After a bulk change the
 * panel rereads lc, so it reflects the primary label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LabelUIModule : ObjUIModule
{
    public UnityEngine.UI.InputField i_size;
    public UnityEngine.UI.InputField i_rotation;
    public TMP_InputField i_main;

    public CanvasGroup canvasGroup;
    public Image colorImage;
    public Toggle[] aligns;

    private LabelControl lc;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (!(_pobj is LabelControl))
        {
            CloseModule();
        }
        else
        {
            base.SetObject(_pobj, _myParent, enable);
            lc = pobj as LabelControl;
            UpdateUI();
        }
    }

    public void UpdateUI()
    {
        i_main.SetText(lc.input.text);
        i_size.SetText(lc.text.fontSize.ToString("f0"), true);
        i_rotation.SetText(lc.transform.eulerAngles.y.ToString("f0"), true);
        colorImage.color = lc.fontColor;
        i_main.textComponent.alignment = lc.text.alignment;

        // The order of aligns must match GetAlignMentIndex, since SetAlignment sends a toggle's
        // index back as the alignment.
        aligns[LabelControl.GetAlignMentIndex(lc.text.alignment)].isOn = true;
    }

    public void ToCenter()
    {
        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject o)
        {
            o.SendMessage("MSLabelToCenter", SendMessageOptions.DontRequireReceiver);
        }, "Set label to center");
    }

    public void SetupText(string _val)
    {
        lc.input.SetText(_val);
    }

    public void OnEndEditText()
    {
        lc.CheckAddUR();
        lc.ResetCollider();
    }

    public void AddSqaureMeter()
    {
        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject o)
        {
            o.SendMessage("MSAddSqaureMeterToText", SendMessageOptions.DontRequireReceiver);
        }, "Add squaremeters to label");
        // The main field is reloaded from lc.input so it shows the text after the square-meter
        // message changed it.
        i_main.text = lc.input.text;
    }

    public void SetAlignment()
    {
        // The first toggle that is on gives the index, and 0 is sent if none is on.
        int _al = 0;

        for (int i = 0; i < aligns.Length; i++)
        {
            if (aligns[i].isOn)
            {
                _al = i;
                break;
            }
        }

        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject o)
        {
            o.SendMessage("MSSetTextAligment", _al, SendMessageOptions.DontRequireReceiver);
        }, "Set label alignment");
        i_main.textComponent.alignment = lc.text.alignment;
    }

    public void SetSize(string _val)
    {
        // The value is clamped to 8..72, for example "100" becomes 72 and "5" becomes 8, and the
        // field is rewritten with the clamped number.
        int size = Mathf.Clamp(_val.ToInt(20), 8, 72);

        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject o)
        {
            o.SendMessage("MSSetLabelSize", size, SendMessageOptions.DontRequireReceiver);
        }, "Set label size");
        i_size.SetText(size.ToString(), true);
    }

    public void ChangeColor()
    {
        // Mouse watching and panel interaction stay off while the chooser is open, and the last
        // callback restores both.
        MouseControl.watchMouse = false;
        canvasGroup.interactable = false;
        POPColorChooser.CreateColorChooser(colorImage.color, delegate (Color _c)
        {
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject o)
            {
                // Only LabelControl objects get the new fontColor, followed by ChooseColor to
                // apply it.
                if (o is LabelControl)
                {
                    (o as LabelControl).fontColor = _c;
                    (o as LabelControl).ChooseColor();
                }
            }, "Set label color");
            colorImage.color = _c;
        }, delegate
        {
            MouseControl.watchMouse = true;
            canvasGroup.interactable = true;
        }, true);
    }

    public void SetRotation(string _val)
    {
        // Text that doesn't parse as a float is ignored and the field is left as typed. Parsing
        // uses the current culture.
        if (float.TryParse(_val, out var _rot))
        {
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject o)
            {
                if (o is LabelControl)
                {
                    o.SendMessage("SetRotation", _rot, SendMessageOptions.DontRequireReceiver);
                }
            }, "Set label rotation");
        }
    }
}
