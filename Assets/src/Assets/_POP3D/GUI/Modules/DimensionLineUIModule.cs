/*
 * Fills and handles the dimension-line panel. SetObject accepts only a DimensionLine, keeps it in
 * line and copies its properties into the controls through UpdateData. Font size, length and both
 * colours apply to every selected DimensionLine through MultiselectManager, while units, arrows,
 * flip and alternative text change only the shown line. Each single-line change is wrapped in
 * InitURState and CheckAddUR so it becomes an undo step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DimensionLineUIModule : ObjUIModule
{
    public Image lineColor = null;
    public Image fontColor = null;
    public TMP_Dropdown leftArrow = null;
    public TMP_Dropdown rightArrow = null;
    public InputField fontSize = null;
    public InputField lengthInput = null;
    public Toggle showUnits = null;

    public Toggle useAltText = null;
    public TMP_InputField altInput = null;

    /// <summary>
    /// The line being edited. It is null after CloseModule, and UpdateData then does nothing.
    /// </summary>
    DimensionLine line = null;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Any other object type closes the panel instead of showing it.
        if (!(_pobj is DimensionLine))
        {
            CloseModule();
            return;
        }
        base.SetObject(_pobj, _myParent, enable);
        line = _pobj as DimensionLine;
        UpdateData();
    }

    public override void CloseModule()
    {
        base.CloseModule();
        line = null;
    }

    public void UpdateData()
    {
        if (line == null) return;
        lineColor.color = line.lineColor;
        fontColor.color = line.fontColor;
        fontSize.SetText(line.fontSize.ToString(), true);
        showUnits.SetValue(line.showUnits);
        leftArrow.SetValue(line.P1TypeUIIndex);
        rightArrow.SetValue(line.P2TypeUIIndex);
        lengthInput.SetText(FUtilities.FloatToString(line.length, ""), true);

        useAltText.SetValue(line.useAltText);
        // Only one of the alternative-text field and the length field is shown, depending on
        // useAltText.
        altInput.transform.parent.gameObject.SetActive(line.useAltText);
        lengthInput.transform.parent.parent.gameObject.SetActive(!line.useAltText);
        altInput.SetText(line.altText);
    }

    public void ChangeFontSize(string _val)
    {
        // Clamped to 8 through 72, so "100" becomes 72 and "4" becomes 8; the panel is then
        // refreshed from the shown line.
        int size = Mathf.Clamp(CUtility.ToInt(_val, 20), 8, 72);
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {
            if (!(go is DimensionLine)) return;
            DimensionLine dl = go as DimensionLine;
            if (dl == null) return;
            dl.fontSize = size;
            dl.UpdateParams();
        }, "Change dim line font size");
        UpdateData();
    }

    public void ChangeFontColor()
    {
        // The undo snapshot is taken from the shown line only. The first callback applies each
        // picked colour to all selected dimension lines, and the second records the shown line's
        // undo step.
        line.InitURState();
        POPColorChooser.CreateColorChooser(fontColor.color, (Color _c) =>
        {
            fontColor.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) => {
                if ((o as DimensionLine) == null) return;
                (o as DimensionLine).fontColor = _c;
                (o as DimensionLine).UpdateParams();
            });
        }, () =>
        {
            line.CheckAddUR();
        });
    }

    public void ChangeLength(string _l)
    {
        float newLength = FUtilities.StringToFloat(_l);
        // Length is limited to 0 through 100000. The field is then refilled from line.length
        // rather than from the typed text.
        newLength = Mathf.Clamp(newLength, 0.0f, 100000);

        MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) => {
            if (!(go is DimensionLine)) return;
            (go as DimensionLine).length = newLength;
        }, "Change Dimension line length");
        lengthInput.SetText(FUtilities.FloatToString(line.length, ""), true);
    }

    public void OnShowUnits(bool _val)
    {
        line.InitURState();
        line.showUnits = _val;
        line.UpdateParams();
        line.CheckAddUR();
    }

    public void ChangeLineColor()
    {
        line.InitURState();
        POPColorChooser.CreateColorChooser(lineColor.color, (Color _c) =>
        {
            lineColor.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects((POPObject o) => {
                if ((o as DimensionLine) == null) return;
                (o as DimensionLine).lineColor = _c;
                (o as DimensionLine).UpdateParams();
            });
        }, () =>
        {
            line.CheckAddUR();
        });
    }

    public void OnSetLeftArrow(int _type)
    {
        line.InitURState();
        line.p1Type = _type;
        line.UpdateParams();
        line.CheckAddUR();
    }

    public void OnSetRightArrow(int _type)
    {
        line.InitURState();
        line.p2Type = _type;
        line.UpdateParams();
        line.CheckAddUR();
    }

    public void OnFlipText()
    {
        line.InitURState();
        line.flipText = !line.flipText;
        line.UpdateParams();
        line.CheckAddUR();
    }

    public void OnUseAltText(bool _val)
    {
        line.InitURState();
        line.useAltText = _val;
        altInput.transform.parent.gameObject.SetActive(_val);
        lengthInput.transform.parent.parent.gameObject.SetActive(!_val);
        altInput.gameObject.SetActive(_val);
        line.UpdateText();
        line.CheckAddUR();
        // UpdateText runs at once, while UpdateParams is deferred through
        // CommonHelper.WaitForFrame.
        CommonHelper.WaitForFrame(line.UpdateParams);
    }
    /// <summary>
    /// Start, change and end of the alt-text edit must be called in that order: the snapshot is
    /// taken once, each change only stores the text, and the end records a single undo step.
    /// </summary>
    public void OnStartChangeAltText()
    {
        line.InitURState();
    }
    public void OncChangeAltText(string _text)
    {
        line.altText = _text;
    }
    public void OnEndChangeAltText()
    {
        line.CheckAddUR();
    }
}
