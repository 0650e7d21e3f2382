/*
 * Edits the rise (tilt angle) of a selected roof. SetObject locks both controls for model roofs;
 * for other roofs the rise input is editable only while fixTiltAngle is set. A typed rise is
 * clamped and sent to every selected object. Changing the fix flag records undo state and tells
 * sibling modules under myParent to flip the height input.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoofRiseUIModule : ObjUIModule
{
    public Toggle fixRiseAngle;
    public InputField riseInput;
    private RoofObject roof;
    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if(!(_pobj is RoofObject) || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }


        base.SetObject(_pobj, _myParent, enable);
        roof = pobj as RoofObject;
        fixRiseAngle.interactable = true;
        if (roof.type == RoofObject.RoofType.model)
        {
            fixRiseAngle.interactable = false;
            CUtility.SetMyCanvasGroupInteractable(riseInput, false);
        }
        else
        {
            CUtility.SetMyCanvasGroupInteractable(riseInput, roof.fixTiltAngle);
        }
        fixRiseAngle.SetValue(roof.fixTiltAngle);
        riseInput.SetText(roof.tilt_angle.ToString("0.##"));
    }

    /// <summary>
    /// Invoked from inspector
    /// </summary>
    /// <param name="val"></param>
    public void SetupRise(string val)
    {
        float f;
        if (roof != null && float.TryParse(val, out f))
        {
            // Values are clamped to 5–70 degrees, so "80" becomes 70 and "3" becomes 5; text that
            // does not parse leaves the input unchanged.
            f = Mathf.Clamp(f, 5f, 70f);
            riseInput.SetText(f.ToString("0.##"));
            SetupRise(f);
        }
    }

    private void SetupRise(float val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) =>
        {
            // DontRequireReceiver lets selected objects without a SetupTilAngle handler be skipped
            // silently.
            go.SendMessage("SetupTilAngle", val, SendMessageOptions.DontRequireReceiver);
        },
            "Change roof rise");
    }

    public void SetupFixRiseAngle(bool val)
    {
        if (roof != null)
        {
            // InitURState before the change and CheckAddUR after it let the change be recorded as
            // an undo step.
            roof.InitURState();
            roof.fixTiltAngle = val;
            roof.CheckAddUR();
            if(myParent != null)
            {
                // The height input is interactable only when the angle is not fixed, which is the
                // opposite of the rise input.
                myParent.BroadcastMessage("SetHeightInputInteractable", !roof.fixTiltAngle, SendMessageOptions.DontRequireReceiver);
            }
            CUtility.SetMyCanvasGroupInteractable(riseInput, roof.fixTiltAngle);


        }
    }

}
